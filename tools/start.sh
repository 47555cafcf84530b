#!/usr/bin/env bash
# Builds both programs into bin/ and starts one of them the way a user runs it, with what it needs:
#   tools/start.sh MART_PDA_SERVER   (the SQL Server stand-in over PostgreSQL)
#   tools/start.sh UPDATER_SERVER    (the update FTP server on 127.0.0.1)
# DISPLAY defaults to :99, where Xvfb is started when nothing answers.
set -euo pipefail
cd "$(dirname "$0")/.."
program=${1:?MART_PDA_SERVER or UPDATER_SERVER}
export DISPLAY=${DISPLAY:-:99} MONO_IOMAP=all MONO_WINFORMS_XIM_STYLE=disabled
xdpyinfo >/dev/null 2>&1 || { Xvfb "$DISPLAY" -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 2; }
dotnet build 002_UPDATERSERVER/UPDATER_SERVER.csproj -nologo -v:q >/dev/null
dotnet build 001_MARTPDASERVER/MART_PDA_SERVER.csproj -nologo -v:q >/dev/null
[ "$program" = UPDATER_SERVER ] && tools/start-ftp.sh
[ -x tools/start-db.sh ] && tools/start-db.sh
cd bin && exec mono "$program.exe"
