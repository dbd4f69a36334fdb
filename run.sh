#!/usr/bin/env bash
# Starts DiscardLayers as a user runs it: bash run.sh <FileVersionId>
# PostgreSQL comes up with the schemas, the content web service stand-in listens on 127.0.0.1 for
# the run, and the program runs from its output folder so that DiscardLayers.dll.config is read.
set -e
cd "$(dirname "$0")"
bash stubs/pg-up.sh
log=$(mktemp)
dotnet build DiscardLayers.slnx -nologo -v q >"$log" || { cat "$log"; exit 1; }
out=$PWD/src/DiscardLayers/bin/Debug/net10.0
dotnet stubs/DmsService/bin/Debug/net10.0/DmsService.dll "$out" >/dev/null &
server=$!
trap 'kill $server' EXIT
port=$(sed -n 's#.*<dmsserviceurl>http://127.0.0.1:\([0-9]*\)/.*#\1#p' "$out/serverconfig.xml")
for _ in $(seq 100); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
cd "$out" && dotnet DiscardLayers.dll "$@"
