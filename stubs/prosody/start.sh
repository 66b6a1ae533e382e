#!/bin/bash
# Starts Debian's prosody (apt-get install prosody) as GEM's chat server on 127.0.0.1:5222, with its
# config, data and log in the folder given (created if missing). Stop it with stop.sh and the same folder.
# Its TLS certificate for chat-server.example is made once, with a local CA of its own, in this folder's bin/certs,
# which every run shares: clients trust that CA through SSL_CERT_FILE=bin/certs/ca-bundle.crt (the system CAs and it).
set -e
DIR=$(mkdir -p "$1" && cd "$1" && pwd)
HERE=$(cd "$(dirname "$0")" && pwd)
if (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; then echo "127.0.0.1:5222 is already taken (another XMPP server?)" >&2; exit 1; fi
mkdir -p "$DIR/data"
CERTS="$HERE/bin/certs"
if [ ! -f "$CERTS/ca-bundle.crt" ]; then
	mkdir -p "$CERTS"
	KEY="-newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes"
	openssl req -x509 $KEY -days 3650 -subj "/CN=GEM local CA" -keyout "$CERTS/ca.key" -out "$CERTS/ca.crt"
	openssl req $KEY -subj "/CN=chat-server.example" -keyout "$CERTS/chat-server.example.key" |
		openssl x509 -req -CA "$CERTS/ca.crt" -CAkey "$CERTS/ca.key" -days 3650 -extfile <(echo subjectAltName=DNS:chat-server.example) -out "$CERTS/chat-server.example.crt"
	rm "$CERTS/ca.key"
	cat /etc/ssl/certs/ca-certificates.crt "$CERTS/ca.crt" > "$CERTS/ca-bundle.crt"
fi
sed -e "s|@DIR@|$DIR|g" -e "s|@MODULES@|$HERE|g" -e "s|@CERTS@|$CERTS|g" "$HERE/prosody.cfg.lua" > "$DIR/prosody.cfg.lua"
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
