#!/bin/bash
# Starts Debian's prosody (apt-get install prosody) as GEM's chat server on 127.0.0.1:5222, with its
# config, data and log in the folder given (created if missing). Stop it with stop.sh and the same folder.
set -e
DIR=$(mkdir -p "$1" && cd "$1" && pwd)
HERE=$(cd "$(dirname "$0")" && pwd)
if (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; then echo "127.0.0.1:5222 is already taken (another XMPP server?)" >&2; exit 1; fi
mkdir -p "$DIR/data" "$DIR/certs"
sed -e "s|@DIR@|$DIR|g" -e "s|@MODULES@|$HERE|g" "$HERE/prosody.cfg.lua" > "$DIR/prosody.cfg.lua"
prosody -F --config "$DIR/prosody.cfg.lua" > "$DIR/stdout.log" 2>&1 &
echo $! > "$DIR/launcher.pid"
for i in $(seq 50); do
	if (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; then echo "prosody started (pid $(cat "$DIR/launcher.pid"))"; exit 0; fi
	kill -0 "$(cat "$DIR/launcher.pid")" 2>/dev/null || break
	sleep 0.2
done
echo "prosody did not start; see $DIR/stdout.log and $DIR/prosody.log" >&2
cat "$DIR/stdout.log" >&2
exit 1
