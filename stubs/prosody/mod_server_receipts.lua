-- Stands in for the production server's own receipts: when a client sends a chat message with a body that
-- asks for a XEP-0184 receipt, the server answers it at once with a type-less <received/> from its own JID.
-- JabberWrapper turns that into MessageSent (the peer's type='chat' receipt becomes MessageDelivered).
local st = require "util.stanza";

local function server_receipt(event)
	local origin, stanza = event.origin, event.stanza;
	if origin.type ~= "c2s" or stanza.attr.type ~= "chat" then return end
	local id = stanza.attr.id;
	if not id or not stanza:get_child("body") or not stanza:get_child("request", "urn:xmpp:receipts") then return end
	origin.send(st.message({ from = module.host, to = origin.full_jid, id = "srv-" .. id })
		:tag("received", { xmlns = "urn:xmpp:receipts", id = id }));
end

module:hook("pre-message/bare", server_receipt, 1000);
module:hook("pre-message/full", server_receipt, 1000);
