#!/usr/bin/env python3
"""Stand-in for SQL Server, for PEMSCommon's tests: it speaks enough TDS 7.4 for SqlClient (PRELOGIN
without encryption, LOGIN7, SQL batches and RPC requests) and runs the statements that PEMSCommon sends
on SQLite, one SQLite file a database, kept at the data file path the database was created with.

Windows paths (C:\\data\\x.mdf) are kept under the folder given on the command line, one folder a drive
(<folder>/C/data/x.mdf), and reported back in Windows form. It listens on 127.0.0.1 only.

    sqlserver.py --port PORT --folder FOLDER --password SA-PASSWORD
"""
import argparse
import os
import re
import socketserver
import sqlite3
import struct
import subprocess
import threading

BATCH, RPC, REPLY, ATTENTION, LOGIN7, PRELOGIN = 1, 3, 4, 6, 16, 18
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
PACKET_SIZE = 4096
KEYWORDS = r'\s*(select|insert|update|delete|create|alter|drop|use|if|exec|execute|backup|restore|reconfigure)\b'
NAME = r'(\[(?:[^\]]|\]\])*\]|[^\s,()\[\];=]+)'
LITERAL = r"N?'((?:[^']|'')*)'"

ROOT = PASSWORD = None
CONFIG = {'show advanced options': 0, 'xp_cmdshell': 0}
PENDING = {}
LOCK = threading.Lock()


class SqlError(Exception):
    def __init__(self, number, message, cls=16):
        Exception.__init__(self, message)
        self.number, self.message, self.cls = number, message, cls


# ---------------------------------------------------------------- paths and databases

def path_parts(win):
    m = re.match(r'^([A-Za-z]):(?:[\\/](.*))?$', win.strip())
    if not m:
        raise SqlError(5105, "A file activation error occurred. The physical file name '%s' may be incorrect." % win)
    return m.group(1).upper(), [p for p in re.split(r'[\\/]', m.group(2) or '') if p]


def local_path(win):
    drive, parts = path_parts(win)
    return os.path.join(ROOT, drive, *parts)


def win_path(win):
    drive, parts = path_parts(win)
    return drive + ':\\' + '\\'.join(parts)


def unquote(name):
    name = name.strip()
    if name.startswith('['):
        return name[1:-1].replace(']]', ']')
    return name


def unliteral(text):
    return text.replace("''", "'")


def master():
    return sqlite3.connect(local_path(r'C:\data\master.mdf'), isolation_level=None, timeout=30)


def create_master():
    os.makedirs(os.path.join(ROOT, 'C', 'data'), exist_ok=True)
    if os.path.exists(local_path(r'C:\data\master.mdf')):
        return
    new_files([('master', r'C:\data\master.mdf', 'D'), ('mastlog', r'C:\data\mastlog.ldf', 'L')])
    m = master()
    m.execute('create table sysdatabases (name text primary key collate nocase, filename text)')
    m.execute('create table sysobjects (id integer primary key, name text collate nocase, type text)')
    m.close()
    register('master', r'C:\data\master.mdf')


def database_file(name):
    m = master()
    row = m.execute('select name, filename from sysdatabases where name = ?', (name,)).fetchone()
    m.close()
    return row


def register(name, data_file):
    m = master()
    m.execute('insert into sysdatabases (name, filename) values (?, ?)', (name, win_path(data_file)))
    m.close()


def new_files(files):
    """Writes the log file empty and the data file (a SQLite file) with its sysfiles."""
    for logical, path, kind in files:
        if os.path.exists(local_path(path)):
            raise SqlError(5170, "Cannot create file '%s' because it already exists." % win_path(path))
    for logical, path, kind in files:
        os.makedirs(os.path.dirname(local_path(path)), exist_ok=True)
        if kind == 'L':
            open(local_path(path), 'wb').close()
    set_files(files)


def set_files(files):
    db = sqlite3.connect(local_path(files[0][1]), isolation_level=None)
    db.execute('create table if not exists sysfiles (fileid integer, name text, filename text, type text)')
    db.execute('delete from sysfiles')
    for fileid, (logical, path, kind) in enumerate(files, 1):
        db.execute('insert into sysfiles values (?, ?, ?, ?)', (fileid, logical, win_path(path), kind))
    db.close()


def files_of(data_file):
    db = sqlite3.connect(local_path(data_file))
    try:
        return db.execute('select name, filename, type from sysfiles order by fileid').fetchall()
    finally:
        db.close()


def create_database(name, files):
    with LOCK:
        if database_file(name):
            raise SqlError(1801, "Database '%s' already exists. Choose a different database name." % name)
        if len(set(logical.lower() for logical, path, kind in files)) < len(files):
            raise SqlError(1828, 'The logical file name "%s" is already in use. Choose a different name.' % files[-1][0])
        new_files(files)
        register(name, files[0][1])


def existing(name):
    row = database_file(name)
    if not row:
        raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name)
    return row


def drop_database(name):
    with LOCK:
        row = database_file(name)
        if not row:
            raise SqlError(3701, "Cannot drop the database '%s', because it does not exist or you do not have permission." % name)
        for logical, path, kind in files_of(row[1]):
            if os.path.exists(local_path(path)):
                os.remove(local_path(path))
        m = master()
        m.execute('delete from sysdatabases where name = ?', (name,))
        m.close()


def backup_database(name, disk):
    src = sqlite3.connect(local_path(existing(name)[1]))
    os.makedirs(os.path.dirname(local_path(disk)), exist_ok=True)
    if os.path.exists(local_path(disk)):
        os.remove(local_path(disk))
    dst = sqlite3.connect(local_path(disk))
    src.backup(dst)
    dst.close()
    src.close()


def backup_files(disk):
    if not os.path.isfile(local_path(disk)):
        raise SqlError(3201, "Cannot open backup device '%s'. Operating system error 2(The system cannot find the file specified.)." % win_path(disk))
    return files_of(disk)


def restore_database(name, disk, moves):
    with LOCK:
        if database_file(name):
            raise SqlError(3154, "The backup set holds a backup of a database other than the existing '%s' database." % name)
        files = [(logical, moves.get(logical.lower(), path), kind) for logical, path, kind in backup_files(disk)]
        new_files(files)
        src, dst = sqlite3.connect(local_path(disk)), sqlite3.connect(local_path(files[0][1]))
        src.backup(dst)
        src.close()
        dst.close()
        set_files(files)
        register(name, files[0][1])


# ---------------------------------------------------------------- T-SQL

class Session:
    def __init__(self, database):
        self.conn = None
        self.login_db = database
        self.use(database)

    def use(self, name):
        name, data_file = existing(unquote(name))
        if self.conn:
            self.conn.close()
        self.conn = sqlite3.connect(local_path(data_file), isolation_level=None, timeout=30)
        if name.lower() != 'master':
            self.conn.execute('attach database ? as master', (local_path(r'C:\data\master.mdf'),))
        self.db = name


def split(text):
    """Statements end at ';' and at a line break before a statement keyword, outside quotes and
    brackets. A CREATE PROCEDURE takes the rest of the batch as its body."""
    parts, start, depth, quote, i = [], 0, 0, None, 0
    while i <= len(text):
        if i == start and re.match(r'\s*create\s+proc', text[start:], re.I):
            return parts + [text[start:]]
        c = text[i] if i < len(text) else ';'
        if quote:
            if c == quote and text[i + 1:i + 2] == quote:
                i += 1
            elif c == quote:
                quote = None
        elif c in "'[":
            quote = "'" if c == "'" else ']'
        elif c in '()':
            depth += 1 if c == '(' else -1
        elif depth == 0 and (c == ';' or (c == '\n' and re.match(KEYWORDS, text[i + 1:], re.I))):
            if text[start:i].strip():
                parts.append(text[start:i])
            start = i + 1
        i += 1
    return parts


def closing(text, pos):
    """Index of the parenthesis that closes the one at pos."""
    depth, quote = 0, False
    for i in range(pos, len(text)):
        if text[i] == "'":
            quote = not quote
        elif not quote and text[i] in '()':
            depth += 1 if text[i] == '(' else -1
            if depth == 0:
                return i
    raise SqlError(102, "Incorrect syntax near '('.")


def to_sqlite(sql):
    sql = re.sub(r"(?i)object_id\s*\(\s*" + LITERAL + r"\s*\)", lambda m: "(select id from sysobjects where name = '%s')" % m.group(1), sql)
    return re.sub(r'(?is)^\s*select\s+top\s+(\d+)\s+(.*?)\s*$', r'select \2 limit \1', sql)


def run_batch(s, text, params, res):
    for statement in split(text):
        run(s, statement, params, res)


def run(s, sql, params, res):
    def match(pattern):
        return re.match(r'(?is)\s*' + pattern + r'\s*;?\s*$', sql)

    m = match(r'use\s+' + NAME)
    if m:
        old = s.db
        s.use(m.group(1))
        res.append(('env', s.db, old))
        return
    m = re.match(r'(?is)\s*if\s+(not\s+)?exists\s*(?=\()', sql)
    if m:
        end = closing(sql, m.end())
        found = s.conn.execute('select exists ' + to_sqlite(sql[m.end():end + 1]), params).fetchone()[0]
        if bool(found) != bool(m.group(1)):
            run(s, sql[end + 1:], params, res)
        return
    m = match(r'create\s+database\s+' + NAME + r"(?:\s+on\s*\(\s*name\s*=\s*" + NAME + r"\s*,\s*filename\s*=\s*" + LITERAL +
              r"\s*\)\s*log\s+on\s*\(\s*name\s*=\s*" + NAME + r"\s*,\s*filename\s*=\s*" + LITERAL + r"\s*\))?")
    if m:
        name = unquote(m.group(1))
        if m.group(2):
            files = [(unquote(m.group(2)), unliteral(m.group(3)), 'D'), (unquote(m.group(4)), unliteral(m.group(5)), 'L')]
        else:
            files = [(name, r'C:\data\%s.mdf' % name, 'D'), (name + '_log', r'C:\data\%s_log.ldf' % name, 'L')]
        create_database(name, files)
        return res.append(('done',))
    m = match(r'alter\s+database\s+' + NAME + r'\s+set\s+recovery\s+\w+')
    if m:
        existing(unquote(m.group(1)))
        return res.append(('done',))
    m = match(r'drop\s+database\s+' + NAME)
    if m:
        drop_database(unquote(m.group(1)))
        return res.append(('done',))
    m = re.match(r'(?is)\s*create\s+proc(?:edure)?\s+' + NAME, sql)
    if m:
        db = master()
        try:
            if db.execute('select 1 from sysobjects where name = ?', (unquote(m.group(1)),)).fetchone():
                raise SqlError(2714, "There is already an object named '%s' in the database." % unquote(m.group(1)))
            db.execute("insert into sysobjects (name, type) values (?, 'P')", (unquote(m.group(1)),))
        finally:
            db.close()
        return res.append(('done',))
    m = match(r'exec(?:ute)?\s*\(\s*' + LITERAL + r'\s*\)')
    if m:
        return run_batch(s, unliteral(m.group(1)), params, res)
    m = match(r'exec(?:ute)?\s+' + r'((?:' + NAME + r'\.){0,2}' + NAME + r')(.*)')
    if m:
        return call(s, m.group(1), arguments(m.group(4), params), res)
    m = match(r'backup\s+database\s+' + NAME + r'\s+to\s+disk\s*=\s*' + LITERAL + r'(?:\s+with\s+format)?')
    if m:
        backup_database(unquote(m.group(1)), unliteral(m.group(2)))
        return res.append(('done',))
    m = match(r'restore\s+filelistonly\s+from\s+disk\s*=\s*' + LITERAL)
    if m:
        rows = backup_files(unliteral(m.group(1)))
        return res.append(('rows', ['LogicalName', 'PhysicalName', 'Type'], rows))
    m = match(r'restore\s+database\s+' + NAME + r'\s+from\s+disk\s*=\s*' + LITERAL + r'((?:\s*,?\s*(?:with\s+)?move\s+' + LITERAL + r'\s+to\s+' + LITERAL + r')*)')
    if m:
        moves = dict((unliteral(a).lower(), unliteral(b)) for a, b in re.findall(r"(?i)move\s+" + LITERAL + r"\s+to\s+" + LITERAL, m.group(3)))
        restore_database(unquote(m.group(1)), unliteral(m.group(2)), moves)
        return res.append(('done',))
    if match(r'reconfigure'):
        with LOCK:
            CONFIG.update(PENDING)
        return res.append(('done',))
    cur = s.conn.execute(to_sqlite(sql), params)
    if cur.description is not None:
        res.append(('rows', [d[0] for d in cur.description], cur.fetchall()))
    elif cur.rowcount >= 0:
        res.append(('count', cur.rowcount))
    else:
        res.append(('done',))


def arguments(text, params):
    """The arguments of an EXEC: literals, numbers, words and @variables, each maybe named."""
    args = []
    for _, string, other in re.findall(r"\s*(?:(@\w+)\s*=\s*)?(?:" + LITERAL + r"|([^,\s]+))\s*,?", text):
        if other and other.startswith('@'):
            value = params.get(other[1:])
        elif other:
            value = int(other) if re.match(r'^-?\d+$', other) else other
        else:
            value = unliteral(string)
        args.append(value)
    return args


def call(s, name, values, res):
    proc = re.sub(r'(?i)^\[?master\]?\.(\[?dbo\]?)?\.', '', name)
    proc = unquote(proc).lower()
    if proc in SYSTEM:
        return SYSTEM[proc](s, values, res)
    db = master()
    found = db.execute("select 1 from sysobjects where name = ? and type = 'P'", (unquote(name),)).fetchone()
    db.close()
    if not found:
        raise SqlError(2812, "Could not find stored procedure '%s'." % name)
    res.append(('done',))


def sp_helpfile(s, values, res):
    rows = s.conn.execute('select name, fileid, filename from main.sysfiles order by fileid').fetchall()
    res.append(('rows', ['name', 'fileid', 'filename'], rows))


def xp_dirtree(s, values, res):
    depth = int(values[1]) if len(values) > 1 else 0
    with_files = len(values) > 2 and int(values[2]) != 0
    rows = []

    def walk(folder, level):
        for name in sorted(os.listdir(folder)):
            full = os.path.join(folder, name)
            if os.path.isdir(full) or with_files:
                rows.append((name, level, 0 if os.path.isdir(full) else 1) if with_files else (name, level))
            if os.path.isdir(full) and (depth == 0 or level < depth):
                walk(full, level + 1)
    if os.path.isdir(local_path(values[0])):
        walk(local_path(values[0]), 1)
    res.append(('rows', ['subdirectory', 'depth', 'file'][:3 if with_files else 2], rows))


def drives():
    for drive in sorted(os.listdir(ROOT)):
        if re.match(r'^[A-Z]$', drive):
            st = os.statvfs(os.path.join(ROOT, drive))
            yield drive, st.f_bavail * st.f_frsize


def xp_fixeddrives(s, values, res):
    res.append(('rows', ['drive', 'MB free'], [(d, free // (1024 * 1024)) for d, free in drives()]))


def xp_availablemedia(s, values, res):
    rows = [(d + ':\\', struct.unpack('<i', struct.pack('<I', free & 0xFFFFFFFF))[0], free >> 32, 2) for d, free in drives()]
    res.append(('rows', ['name', 'low free', 'high free', 'media type'], rows))


def sp_configure(s, values, res):
    option = str(values[0]).lower()
    if option not in CONFIG:
        raise SqlError(15123, "The configuration option '%s' does not exist, or it may be an advanced option." % values[0])
    with LOCK:
        PENDING[option] = int(values[1])
    res.append(('done',))


def xp_cmdshell(s, values, res):
    if CONFIG['xp_cmdshell'] != 1:
        raise SqlError(15281, "SQL Server blocked access to procedure 'sys.xp_cmdshell' of component 'xp_cmdshell' "
                              "because this component is turned off as part of the security configuration for this server.")
    command = str(values[0]).replace('\\', '/')
    command = re.sub(r'(?<![A-Za-z0-9])([A-Za-z]):/', lambda m: os.path.join(ROOT, m.group(1).upper()) + '/', command)
    command = re.sub(r'(?i)^(\s*)(mkdir|md)(?=\s)', r'\1mkdir -p', command)  # cmd's mkdir makes missing parents
    path = os.path.dirname(os.path.abspath(__file__)) + os.pathsep + os.environ.get('PATH', '')  # net beside this file
    out = subprocess.run(['/bin/sh', '-c', command], cwd=ROOT, env=dict(os.environ, PATH=path),
                         stdout=subprocess.PIPE, stderr=subprocess.STDOUT).stdout
    if len(values) > 1 and str(values[1]).lower() == 'no_output':
        return res.append(('done',))
    res.append(('rows', ['output'], [(line,) for line in out.decode('utf-8', 'replace').splitlines()]))


SYSTEM = {'sp_helpfile': sp_helpfile, 'xp_dirtree': xp_dirtree, 'xp_fixeddrives': xp_fixeddrives,
          'xp_availablemedia': xp_availablemedia, 'sp_configure': sp_configure, 'xp_cmdshell': xp_cmdshell}


# ---------------------------------------------------------------- TDS

def ucs2(text):
    return text.encode('utf-16-le')


def b_varchar(text):
    return bytes([len(text)]) + ucs2(text)


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def envchange(kind, new, old):
    return token(0xE3, bytes([kind]) + new + old)


def done(kind, status, count=0):
    return struct.pack('<BHHQ', kind, status, 0, count)


def error(e):
    body = struct.pack('<iBBH', e.number, 1, e.cls, len(e.message)) + ucs2(e.message) + b_varchar('PEMSSQL') + b_varchar('') + struct.pack('<i', 1)
    return token(0xAA, body)


TYPES = {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'float': b'\x6d\x08', 'text': b'\xe7\xff\xff' + COLLATION, 'binary': b'\xa5\xff\xff'}


def column_kind(values):
    values = [v for v in values if v is not None]
    if values and all(isinstance(v, int) for v in values):
        return 'int' if all(-2 ** 31 <= v < 2 ** 31 for v in values) else 'bigint'
    if values and all(isinstance(v, (int, float)) for v in values):
        return 'float'
    if values and all(isinstance(v, bytes) for v in values):
        return 'binary'
    return 'text'


def encode(kind, v):
    if kind in ('int', 'bigint', 'float'):
        if v is None:
            return b'\x00'
        if kind == 'int':
            return b'\x04' + struct.pack('<i', v)
        return b'\x08' + struct.pack('<q' if kind == 'bigint' else '<d', v)
    if v is None:
        return b'\xff' * 8
    data = v if kind == 'binary' else ucs2(str(v))
    return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\x00' * 4


def result_set(columns, rows):
    kinds = [column_kind([r[i] for r in rows]) for i in range(len(columns))]
    out = [b'\x81' + struct.pack('<H', len(columns))]
    out += [struct.pack('<IH', 0, 1) + TYPES[k] + b_varchar(c or '') for c, k in zip(columns, kinds)]
    out += [b'\xd1' + b''.join(encode(k, v) for k, v in zip(kinds, r)) for r in rows]
    return b''.join(out)


def read_value(b, pos):
    """One RPC parameter value, of the types SqlClient sends for int, long, double, bool and string
    values: TYPE_INFO, then the value."""
    t = b[pos]
    if t in (0x26, 0x68, 0x6D):  # INTN, BITN, FLTN: the largest size, then the value's size and bytes
        n = b[pos + 2]
        data = b[pos + 3:pos + 3 + n]
        if t == 0x6D and n:
            return struct.unpack('<d' if n == 8 else '<f', data)[0], pos + 3 + n
        return (int.from_bytes(data, 'little', signed=True) if n else None), pos + 3 + n
    if t == 0xE7:  # NVARCHAR, with its collation
        n = struct.unpack_from('<H', b, pos + 8)[0]
        if n == 0xFFFF:
            return None, pos + 10
        return b[pos + 10:pos + 10 + n].decode('utf-16-le'), pos + 10 + n
    raise SqlError(8016, 'The stand-in does not read parameters of TDS type 0x%02X.' % t)


def parse_rpc(b):
    pos = struct.unpack_from('<I', b, 0)[0]
    n = struct.unpack_from('<H', b, pos)[0]
    if n == 0xFFFF:
        proc, pos = {10: 'sp_executesql'}.get(struct.unpack_from('<H', b, pos + 2)[0], '?'), pos + 4
    else:
        proc, pos = b[pos + 2:pos + 2 + 2 * n].decode('utf-16-le'), pos + 2 + 2 * n
    pos += 2
    params = []
    while pos < len(b) and b[pos] not in (0x80, 0xFF):
        n = b[pos]
        name = b[pos + 1:pos + 1 + 2 * n].decode('utf-16-le')
        value, pos = read_value(b, pos + 2 + 2 * n)
        params.append((name, value))
    return proc, params


def execute(session, kind, data):
    res = []
    final, inner = (DONE, DONE) if kind == BATCH else (DONEPROC, DONEINPROC)
    failure = None
    try:
        if kind == BATCH:
            run_batch(session, data[struct.unpack_from('<I', data, 0)[0]:].decode('utf-16-le'), {}, res)
        else:
            proc, params = parse_rpc(data)
            if proc.lower() == 'sp_executesql':
                bind = dict((n.lstrip('@'), v) for n, v in params[2:])
                run_batch(session, params[0][1], bind, res)
            else:
                call(session, proc, [v for _, v in params], res)
    except SqlError as e:
        failure = e
    except (sqlite3.Error, OSError, ValueError, IndexError) as e:
        failure = SqlError(50000, str(e))
    out = []
    for r in res:
        if r[0] == 'env':
            out.append(envchange(1, b_varchar(r[1]), b_varchar(r[2])))
        elif r[0] == 'rows':
            out += [result_set(r[1], r[2]), done(inner, DONE_MORE | DONE_COUNT, len(r[2]))]
        elif r[0] == 'count':
            out.append(done(inner, DONE_MORE | DONE_COUNT, r[1]))
        else:
            out.append(done(inner, DONE_MORE))
    if failure:
        out.append(error(failure))
    out.append(done(final, DONE_ERROR if failure else 0))
    return b''.join(out)


def prelogin_reply():
    options = [(0, bytes([12, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
    head, body, offset = b'', b'', 5 * len(options) + 1
    for kind, value in options:
        head += struct.pack('>BHH', kind, offset + len(body), len(value))
        body += value
    return head + b'\xff' + body


def login(data):
    def field(pos):
        off, n = struct.unpack_from('<HH', data, pos)
        return data[off:off + 2 * n]
    user = field(40).decode('utf-16-le')
    password = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
    database = field(68).decode('utf-16-le') or 'master'
    if user.lower() != 'sa' or password != PASSWORD:
        return None, error(SqlError(18456, "Login failed for user '%s'." % user, 14)) + done(DONE, DONE_ERROR)
    try:
        session = Session(database)
    except SqlError:
        e = SqlError(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database, 11)
        return None, error(e) + done(DONE, DONE_ERROR)
    ack = token(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('PEMS SQL stand-in') + bytes([12, 0, 0, 0]))
    return session, (envchange(1, b_varchar(session.db), b_varchar('master')) +
                     envchange(7, bytes([len(COLLATION)]) + COLLATION, b'\x00') + ack +
                     envchange(4, b_varchar(str(PACKET_SIZE)), b_varchar(str(PACKET_SIZE))) + done(DONE, 0))


class Handler(socketserver.BaseRequestHandler):
    def receive(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def message(self):
        data, status = b'', 0
        while True:
            kind, last, length = struct.unpack('>BBH', self.receive(4))
            self.receive(4)
            data += self.receive(length - 8)
            status |= last
            if last & 0x01:
                return kind, status, data

    def send(self, payload):
        step = PACKET_SIZE - 8
        for i, n in enumerate(range(0, max(len(payload), 1), step)):
            chunk = payload[n:n + step]
            last = n + step >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', REPLY, 1 if last else 0, len(chunk) + 8, 51, (i + 1) % 256, 0) + chunk)

    def handle(self):
        session = None
        try:
            while True:
                kind, status, data = self.message()
                if kind == PRELOGIN:
                    self.send(prelogin_reply())
                elif kind == LOGIN7:
                    session, reply = login(data)
                    self.send(reply)
                    if session is None:
                        return
                elif kind in (BATCH, RPC) and session:
                    reset = b''
                    if status & 0x18:
                        session.use(session.login_db)
                        reset = envchange(18, b'\x00', b'\x00')
                    self.send(reset + execute(session, kind, data))
                elif kind == ATTENTION:
                    self.send(done(DONE, DONE_ATTN))
                else:
                    self.send(error(SqlError(50000, 'The stand-in does not handle TDS packets of type %d.' % kind)) + done(DONE, DONE_ERROR))
        except (EOFError, ConnectionError):
            pass
        finally:
            if session and session.conn:
                session.conn.close()


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    global ROOT, PASSWORD
    parser = argparse.ArgumentParser(description='A stand-in for SQL Server over SQLite, on 127.0.0.1.')
    parser.add_argument('--port', type=int, required=True)
    parser.add_argument('--folder', required=True, help='where the drives and their databases are kept')
    parser.add_argument('--password', required=True, help="the sa login's password")
    args = parser.parse_args()
    ROOT, PASSWORD = os.path.abspath(args.folder), args.password
    create_master()
    with Server(('127.0.0.1', args.port), Handler) as server:
        server.serve_forever()


if __name__ == '__main__':
    main()
