#!/usr/bin/env bash
# Builds PEMSCommon and runs all its tests under Mono, installing what it needs.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD

updated=
need() { # need COMMAND PACKAGE: installs PACKAGE from Debian when COMMAND is missing
  if ! command -v "$1" >/dev/null 2>&1; then
    [ -n "$updated" ] || { apt-get update; updated=1; }
    DEBIAN_FRONTEND=noninteractive apt-get install -y "$2"
  fi
}
need mono mono-complete
PATH="$PATH:/usr/sbin" need mysqld mariadb-server

free_port() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
wait_for() { # wait_for SECONDS COMMAND...: retries COMMAND until it succeeds
  local n=$(( $1 * 5 )); shift
  until "$@" >/dev/null 2>&1; do n=$((n - 1)); [ "$n" -gt 0 ] || return 1; sleep 0.2; done
}

work=$(mktemp -d)
pids=()
cleanup() {
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  for pid in "${pids[@]}"; do wait "$pid" 2>/dev/null || true; done
  rm -rf "$work"
}
trap cleanup EXIT

# MariaDB in a throwaway folder. Mono names a process after its executable file, not the link
# /usr/sbin/mysqld, so a copy of the server named mysqld runs (the name ComHelper.IsExistMYSQL
# looks for), with /usr as its base folder (where DBHelper.GetMysqlPath finds the client programs).
export PEMS_MYSQL_HOST=127.0.0.1 PEMS_MYSQL_PORT=$(free_port) PEMS_MYSQL_USER=root PEMS_MYSQL_PWD=pems-test
mariadb-install-db --no-defaults --user=root --datadir="$work/mysql" --auth-root-authentication-method=normal >/dev/null
cp /usr/sbin/mariadbd "$work/mysqld"
"$work/mysqld" --no-defaults --basedir=/usr --user=root --datadir="$work/mysql" --socket="$work/mysql.sock" \
  --bind-address=127.0.0.1 --port="$PEMS_MYSQL_PORT" --log-error="$work/mysql.err" &
pids+=($!)
wait_for 60 mysql --no-defaults -uroot --socket="$work/mysql.sock" -e "select 1"
mysql --no-defaults -uroot --socket="$work/mysql.sock" -e "
  alter user root@localhost identified by '$PEMS_MYSQL_PWD';
  create or replace user root@'127.0.0.1' identified by '$PEMS_MYSQL_PWD';
  grant all on *.* to root@'127.0.0.1' with grant option;"

# The SQL Server stand-in (stubs/sqlserver) in a throwaway folder.
export PEMS_SQLSERVER_PORT=$(free_port) PEMS_SQLSERVER_PWD=Pems-Test-1 PEMS_SQLSERVER_DIR="$work/sqlserver"
python3 stubs/sqlserver/sqlserver.py --port "$PEMS_SQLSERVER_PORT" --folder "$PEMS_SQLSERVER_DIR" --password "$PEMS_SQLSERVER_PWD" &
pids+=($!)
wait_for 30 bash -c "echo > /dev/tcp/127.0.0.1/$PEMS_SQLSERVER_PORT"

# Stand-ins on PATH, a throwaway machine registry, and a zone with an offset for the time tests.
export PATH="$root/stubs:$PATH"
export MONO_REGISTRY_PATH="$work/registry"
export TZ=Asia/Shanghai

dotnet test tests/PEMSCommon.Tests "$@"
