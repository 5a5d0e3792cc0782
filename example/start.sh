#!/usr/bin/env bash
# Starts the launcher as a user does: builds it, starts the stand-in cloud server on a loopback port (STANDIN_PORT, 5080 by
# default) with its accounts kept in a state file (STANDIN_STATE, .standin/cloud.json by default), points WEB_STANDIN at it,
# runs the launcher with the console (arguments such as --dev or --url=...=HASH are passed on) and stops the server when the
# launcher ends.
set -e
cd "$(dirname "$0")/.."
log=$(mktemp)
dotnet build example -nologo -v q >"$log" 2>&1 && dotnet build stubs/CloudServer -nologo -v q >>"$log" 2>&1 || { cat "$log"; exit 1; }
port=${STANDIN_PORT:-5080}
state=${STANDIN_STATE:-.standin/cloud.json}
mkdir -p "$(dirname "$state")"
dotnet stubs/CloudServer/bin/Debug/net10.0/CloudServer.dll --urls "http://127.0.0.1:$port" --state-file "$state" >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
  kill -0 $server 2>/dev/null || { cat "$log"; exit 1; }
  sleep 0.2
done
WEB_STANDIN="http://127.0.0.1:$port" dotnet build/Launcher/Launcher.dll "$@"
