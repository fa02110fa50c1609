#!/bin/bash
# Starts the program: builds the start, points the program at its application folder (data/),
# brings up the online services stand-in when nothing answers on its port, and runs the start
# under Mono with the command line passed on (files to open).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build -nologo -v q "$root/start/Start.csproj" >&2
dotnet build -nologo -v q "$root/stubs/OnlineServices/OnlineServices.csproj" >&2
export STUDIO_APP_DIR="${STUDIO_APP_DIR:-$root/data}"
export MONO_IOMAP=all
# Folders the program's path code takes from the environment (per-user data, shared data).
export XDG_DATA_HOME="${XDG_DATA_HOME:-$STUDIO_APP_DIR/PersistentData/LocalAppData}"
export ALLUSERSPROFILE="${ALLUSERSPROFILE:-$STUDIO_APP_DIR/PersistentData/AllUsers}"
mkdir -p "$XDG_DATA_HOME" "$ALLUSERSPROFILE"
services=
if [ -z "$STUDIO_SERVICE_URL" ] && ! (exec 3<>/dev/tcp/127.0.0.1/6030) 2>/dev/null; then
	mono "$root/stubs/OnlineServices/bin/Debug/net48/OnlineServices.exe" 6030 >/dev/null 2>&1 &
	services=$!
	trap 'kill $services 2>/dev/null' EXIT
	sleep 1
fi
mono "$root/start/bin/Debug/net48/Start.exe" "$@"
