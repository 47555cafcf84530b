#!/usr/bin/env bash
# Builds both programs and the tests, then runs every test under Mono on the X display $DISPLAY
# (default :99, started here with Xvfb when nothing answers there).
set -euo pipefail
cd "$(dirname "$0")/.."
export DISPLAY=${DISPLAY:-:99} MONO_IOMAP=all MONO_WINFORMS_XIM_STYLE=disabled
xdpyinfo >/dev/null 2>&1 || { Xvfb "$DISPLAY" -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 2; }
tools/start-ftp.sh
[ -x tools/start-db.sh ] && tools/start-db.sh
dotnet build 002_UPDATERSERVER/UPDATER_SERVER.csproj -nologo -v:q
dotnet build tests/MartPdaServer.Tests/MartPdaServer.Tests.csproj -nologo -v:q
log=$(mktemp)
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/tests/MartPdaServer.Tests.dll -noshadow "$@" | tee "$log"
read -r total errors failed skipped <<<"$(grep -a "Total:" "$log" | tail -n 1 | grep -o '[0-9]\+' | head -n 4 | tr '\n' ' ')"
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
