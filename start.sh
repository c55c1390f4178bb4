#!/usr/bin/env bash
# Starts the SQL Server stand-in (db/schema.sql, then the SQL files given), the ASP.NET host on src/
# and nginx on 127.0.0.1:8080; stops all three on exit, INT or TERM.
cd "$(dirname "$0")"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 0' INT TERM
python3 stubs/sqlserver.py db/schema.sql "$@" &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf -e stderr &
wait
