#!/bin/bash
# Builds Gem.sln and runs every test.
set -e
cd "$(dirname "$0")/.."
dotnet build Gem.sln

# GemServer (stubs/GemServer), the REST backend's stand-in, on 127.0.0.1:5080; the tests read the SMS codes
# it sends from its log. Stopped by its process id when this script ends.
export GEM_API_URL=http://127.0.0.1:5080/ GEM_SERVER_LOG="$PWD/stubs/GemServer/bin/server.log"
dotnet stubs/GemServer/bin/Debug/net10.0/GemServer.dll --urls http://127.0.0.1:5080 > "$GEM_SERVER_LOG" 2>&1 &
GEM_SERVER_PID=$!
trap 'kill $GEM_SERVER_PID' EXIT
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/5080) 2> /dev/null && break; sleep 0.2; done

dotnet test Gem.sln --no-build
