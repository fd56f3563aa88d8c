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

work=$(mktemp -d)
cleanup() { rm -rf "$work"; }
trap cleanup EXIT

# Stand-ins on PATH, a throwaway machine registry, and a zone with an offset for the time tests.
export PATH="$root/stubs:$PATH"
export MONO_REGISTRY_PATH="$work/registry"
export TZ=Asia/Shanghai

dotnet test tests/PEMSCommon.Tests
