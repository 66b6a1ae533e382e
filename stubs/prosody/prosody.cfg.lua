-- Prosody 0.12 config for GEM's chat server on this machine (stands in for the production XMPP server).
-- start.sh copies it into the data folder with @DIR@ (that folder), @MODULES@ (this folder) and @CERTS@ (bin/certs
-- here) filled in.
certificates = "@CERTS@"           -- chat-server.example.crt/.key, made by start.sh with its local CA
plugin_paths = { "@MODULES@" }     -- mod_server_receipts.lua
run_as_root = true                 -- CI runs as root; otherwise prosody switches to the user 'prosody'
pidfile = "@DIR@/prosody.pid"
data_path = "@DIR@/data"
admin_socket = "@DIR@/data/prosody.sock"
log = { info = "@DIR@/prosody.log" }

-- 127.0.0.1:5222 only, c2s with STARTTLS; no s2s, http or components ports
interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
c2s_direct_tls_ports = { }
s2s_ports = { }
s2s_direct_tls_ports = { }
http_ports = { }
https_ports = { }
component_ports = { }

modules_enabled = {
	"roster"; "saslauth"; "disco"; "register"; "vcard_legacy"; "ping";
	"tls";             -- STARTTLS, with the chat-server.example certificate from certificates
	"smacks";          -- XEP-0198 stream management
	"offline";         -- offline messages, delivered with a XEP-0203 delay
	"posix";
	"server_receipts"; -- the server's receipt that makes JabberWrapper raise MessageSent
}
modules_disabled = { "s2s"; }

allow_registration = true            -- XEP-0077 in-band registration
c2s_require_encryption = true        -- STARTTLS before authentication or registration
allow_unencrypted_plain_auth = false -- SASL PLAIN only over TLS
authentication = "internal_plain"
storage = "internal"
smacks_hibernation_time = 600

VirtualHost "chat-server.example"

Component "conference.chat-server.example" "muc"
	muc_room_locking = false
	muc_room_default_persistent = true
	muc_room_default_change_subject = true -- every participant may rename the group, as the app lets them
	muc_room_default_history_length = 50
	max_history_messages = 50
