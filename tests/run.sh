#!/bin/bash
# Builds Gem.sln and runs every test.
set -e
cd "$(dirname "$0")/.."
dotnet build Gem.sln
# XMPP: Prosody (stubs/prosody) on 127.0.0.1:5222 for the JabberWrapper tests, stopped by its pid on exit.
PROSODY_DIR=$(mktemp -d)
trap 'bash stubs/prosody/stop.sh "$PROSODY_DIR"; rm -rf "$PROSODY_DIR"' EXIT
bash stubs/prosody/start.sh "$PROSODY_DIR"
export GEM_CHAT_HOST=127.0.0.1
dotnet test Gem.sln --no-build
