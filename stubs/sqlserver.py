#!/usr/bin/env python3
# Stand-in for Microsoft SQL Server, which can't be had here: speaks as much TDS 7.4 on 127.0.0.1:1433 as
# System.Data.SqlClient needs to call stored procedures, and runs them in an in-memory SQLite database.
# Usage: python3 stubs/sqlserver.py db/schema.sql [more SQL files]. Batches are split by GO lines; a
# CREATE PROCEDURE batch is kept as its statements, every other batch runs in SQLite.
import re, socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(":memory:", check_same_thread=False)
lock = threading.Lock()
procs = {}
COLLATION = b"\x09\x04\xd0\x00\x34"


def bvarchar(s):
    return bytes([len(s)]) + s.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(kind, status, count=0):
    return struct.pack("<BHHQ", kind, status, 0, count)


def prelogin():
    opts = [(0, b"\x10\x00\x07\xd0\x00\x00"), (1, b"\x02"), (2, b"\x00"), (3, b"\x00" * 4), (4, b"\x00")]
    head, data = b"", b""
    for opt, value in opts:
        head += struct.pack(">BHH", opt, 5 * len(opts) + 1 + len(data), len(value))
        data += value
    return head + b"\xff" + data


def login():
    ack = token(0xAD, b"\x01\x74\x00\x00\x04" + bvarchar("sqlserver.py") + b"\x10\x00\x00\x00")
    envs = token(0xE3, b"\x01" + bvarchar("master") + bvarchar("master"))
    envs += token(0xE3, b"\x07\x05" + COLLATION + b"\x00")
    envs += token(0xE3, b"\x04" + bvarchar("4096") + bvarchar("4096"))
    return ack + envs + done(0xFD, 0)


def error(number, message, proc):
    body = struct.pack("<IBB", number, 1, 16) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
    return token(0xAA, body + bvarchar("sqlserver.py") + bvarchar(proc) + struct.pack("<I", 1))


def result(cursor):
    rows = cursor.fetchall()
    out = b"\x81" + struct.pack("<H", len(cursor.description))
    kinds = []
    for i, col in enumerate(cursor.description):
        values = [r[i] for r in rows if r[i] is not None]
        if values and all(type(v) is int for v in values):
            kinds.append("<q"); out += b"\x00" * 4 + b"\x01\x00\x26\x08"
        elif values and all(type(v) in (int, float) for v in values):
            kinds.append("<d"); out += b"\x00" * 4 + b"\x01\x00\x6d\x08"
        else:
            kinds.append(None); out += b"\x00" * 4 + b"\x01\x00\xe7" + struct.pack("<H", 8000) + COLLATION
        out += bvarchar(col[0])
    for row in rows:
        out += b"\xd1"
        for kind, value in zip(kinds, row):
            if value is None:
                out += b"\xff\xff" if kind is None else b"\x00"
            elif kind is None:
                data = str(value).encode("utf-16-le")
                out += struct.pack("<H", len(data)) + data
            else:
                out += b"\x08" + struct.pack(kind, value)
    return out + done(0xFF, 0x11, len(rows))


def rpc(data):
    pos = struct.unpack_from("<I", data)[0]
    length = struct.unpack_from("<H", data, pos)[0]
    name = data[pos + 2:pos + 2 + 2 * length].decode("utf-16-le")
    pos += 2 + 2 * length + 2
    params = {}
    while pos < len(data):
        key = data[pos + 1:pos + 1 + 2 * data[pos]].decode("utf-16-le").lstrip("@")
        pos += 1 + 2 * data[pos] + 1
        if data[pos] != 0xE7:
            raise ValueError("parameter type 0x%02x is not served" % data[pos])
        size = struct.unpack_from("<H", data, pos + 8)[0]
        params[key] = None if size == 0xFFFF else data[pos + 10:pos + 10 + size].decode("utf-16-le")
        pos += 10 + (0 if size == 0xFFFF else size)
    return name, params


def call(name, params):
    if name.lower() not in procs:
        return error(2812, "Could not find stored procedure '%s'." % name, name) + done(0xFE, 2)
    out = b""
    with lock:
        try:
            for statement in procs[name.lower()]:
                cursor = db.execute(statement, params)
                if cursor.description:
                    out += result(cursor)
            db.commit()
        except sqlite3.Error as e:
            db.rollback()
            return out + error(50000, str(e), name) + done(0xFE, 2)
    return out + b"\x79" + struct.pack("<i", 0) + done(0xFE, 0)


class Handler(socketserver.BaseRequestHandler):
    def read(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def handle(self):
        try:
            while True:
                message, status = b"", 0
                while not status & 1:
                    kind, status, length = struct.unpack(">BBH", self.read(8)[:4])
                    message += self.read(length - 8)
                if kind == 0x12:
                    reply = prelogin()
                elif kind == 0x10:
                    reply = login()
                elif kind == 0x03:
                    reply = call(*rpc(message))
                else:
                    reply = done(0xFD, 0)
                for i in range(0, max(len(reply), 1), 4088):
                    part = reply[i:i + 4088]
                    last = 1 if i + 4088 >= len(reply) else 0
                    self.request.sendall(struct.pack(">BBHHBB", 4, last, len(part) + 8, 0, (i // 4088 + 1) % 256, 0) + part)
        except EOFError:
            pass


def load(path):
    for batch in re.split(r"^\s*GO\s*$", open(path, encoding="utf-8").read(), flags=re.M | re.I):
        proc = re.search(r"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\b(.*)", batch, re.S | re.I | re.M)
        if proc:
            procs[proc.group(1).lower()] = [s for s in proc.group(3).split(";") if s.strip()]
        else:
            db.executescript(batch)


if __name__ == "__main__":
    for path in sys.argv[1:]:
        load(path)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer(("127.0.0.1", 1433), Handler).serve_forever()
