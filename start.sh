#!/bin/bash
# Starts GEM on one phone whose data is kept in DIR (created if missing; another DIR is another phone):
# builds the app, starts the chat server (Prosody, stubs/prosody) and the REST server (GemServer, its log with the
# SMS codes in stubs/GemServer/bin/server.log) on 127.0.0.1 unless they already answer, then the launcher with this
# terminal as its input and output (launcher commands as in the README; `quit` ends it). On exit it stops, by
# process id, what it started.
#   bash start.sh DIR
set -e
[ -n "$1" ] || { echo "usage: bash start.sh DIR" >&2; exit 2; }
DATA=$(mkdir -p "$1" && cd "$1" && pwd)
cd "$(dirname "$0")"
up() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }

for project in stubs/GemServer/GemServer.csproj stubs/Android.Launcher/Android.Launcher.csproj; do
	out=$(dotnet build "$project" -v q -nologo) || { echo "$out"; exit 1; }
done

trap '[ -z "$SERVER_PID" ] || kill $SERVER_PID; [ -z "$PROSODY_DIR" ] || { bash stubs/prosody/stop.sh "$PROSODY_DIR"; rm -rf "$PROSODY_DIR"; }' EXIT
if ! up 5080; then
	dotnet stubs/GemServer/bin/Debug/net10.0/GemServer.dll --urls http://127.0.0.1:5080 > stubs/GemServer/bin/server.log 2>&1 &
	SERVER_PID=$!
	for i in $(seq 100); do up 5080 && break; sleep 0.2; done
	echo "GemServer started (pid $SERVER_PID; SMS codes in stubs/GemServer/bin/server.log)"
fi
if ! up 5222; then
	PROSODY_DIR=$(mktemp -d)
	bash stubs/prosody/start.sh "$PROSODY_DIR"
fi

# The app trusts Prosody's certificate through its local CA (made by stubs/prosody/start.sh).
export GEM_API_URL=http://127.0.0.1:5080/ GEM_CHAT_HOST=127.0.0.1 SSL_CERT_FILE="$PWD/stubs/prosody/bin/certs/ca-bundle.crt"
dotnet stubs/Android.Launcher/bin/Debug/net10.0/Android.Launcher.dll --data "$DATA"
