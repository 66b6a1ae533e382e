#!/bin/bash
# Builds Gem.sln and runs every test.
set -e
cd "$(dirname "$0")/.."
dotnet build Gem.sln

# GemServer (stubs/GemServer), the REST backend's stand-in, on 127.0.0.1:5080; the tests read the SMS codes
# it sends from its log. XMPP: Prosody (stubs/prosody) on 127.0.0.1:5222, with STARTTLS; the clients trust its local CA
# through SSL_CERT_FILE. Both stopped by process id on exit.
export GEM_API_URL=http://127.0.0.1:5080/ GEM_SERVER_LOG="$PWD/stubs/GemServer/bin/server.log"
PROSODY_DIR=$(mktemp -d)
trap 'kill $GEM_SERVER_PID; bash stubs/prosody/stop.sh "$PROSODY_DIR"; rm -rf "$PROSODY_DIR"' EXIT
dotnet stubs/GemServer/bin/Debug/net10.0/GemServer.dll --urls http://127.0.0.1:5080 > "$GEM_SERVER_LOG" 2>&1 &
GEM_SERVER_PID=$!
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/5080) 2> /dev/null && break; sleep 0.2; done
bash stubs/prosody/start.sh "$PROSODY_DIR"
export GEM_CHAT_HOST=127.0.0.1 SSL_CERT_FILE="$PWD/stubs/prosody/bin/certs/ca-bundle.crt"

dotnet test Gem.sln --no-build
