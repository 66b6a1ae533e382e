#!/bin/bash
# Stops the prosody that start.sh started in the folder given, by its process id.
PID=$(cat "$1/launcher.pid" 2>/dev/null) || exit 0
kill "$PID" 2>/dev/null || exit 0
for i in $(seq 50); do kill -0 "$PID" 2>/dev/null || exit 0; sleep 0.1; done
kill -9 "$PID" 2>/dev/null || true
