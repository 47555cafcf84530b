#!/usr/bin/env bash
# Starts the database the programs use (run as root; safe to run again): Debian's PostgreSQL 15 cluster,
# and in front of it the SQL Server stand-in (stubs/sqlserver) on 127.0.0.1:1433, which recreates the
# database "mart" from 001_MARTPDASERVER/sql/schema.sql each time it starts. When the stand-in already
# listens it is left alone, unless the schema or the stand-in's code changed since it started.
# Log: /tmp/sqlserver-standin.log
set -euo pipefail
cd "$(dirname "$0")/.."
schema=$PWD/001_MARTPDASERVER/sql/schema.sql
log=/tmp/sqlserver-standin.log
stamp=/tmp/sqlserver-standin.stamp
dll=stubs/sqlserver/bin/Release/net10.0/SqlServerStandIn.dll

pg_lsclusters -h | grep -q '^15 \+main ' || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
for _ in $(seq 50); do pg_isready -q && break; sleep 0.2; done
# PostgreSQL lets an OS user in over its socket as the role of the same name (peer authentication).
runuser -u postgres -- psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname = '$(id -un)'" | grep -q 1 ||
    runuser -u postgres -- createuser -s "$(id -un)"

listening() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
sum=$({ cat "$schema" 2>/dev/null || true; cat stubs/sqlserver/*.cs stubs/sqlserver/*.csproj; } | md5sum | cut -d' ' -f1)
if listening; then
    # Something else listens there (or ours with the same inputs): keep it.
    [ -f "$stamp" ] && [ "$(cat "$stamp")" != "$sum" ] || exit 0
    pid=$(ss -ltnpH 'sport = :1433' | grep -o 'pid=[0-9]*' | head -1 | cut -d= -f2)
    [ -n "$pid" ] && kill "$pid"
    for _ in $(seq 50); do listening || break; sleep 0.2; done
fi

dotnet build stubs/sqlserver/SqlServerStandIn.csproj -c Release -v:q -nologo >/dev/null
args=(--listen 127.0.0.1:1433 --pg "Host=/var/run/postgresql;Username=$(id -un);Database=mart")
[ -f "$schema" ] && args+=(--schema "$schema")
nohup dotnet "$dll" "${args[@]}" >"$log" 2>&1 &
standin=$!
echo "$sum" >"$stamp"
for _ in $(seq 300); do
    listening && exit 0
    kill -0 "$standin" 2>/dev/null || { rm -f "$stamp"; cat "$log" >&2; exit 1; }
    sleep 0.2
done
echo "SQL Server stand-in did not start listening on 127.0.0.1:1433; see $log" >&2
exit 1
