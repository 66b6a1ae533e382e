// Stands in for GEM's REST backend, the server that Gem.Rest.RestApiHelper and the static Gem.Rest.RestApi
// call (api/Auth, Profiles, Contacts, Chats, Blobs, Emoticons, Sticker, Referals, PushNotifications,
// ScanResults). State is kept in memory; the "SMS" with a phone's code is written to standard output, the
// server's log, as an SMS gateway would send it. Every reply is HTTP 200 with a JSON body; errors travel in it
// as isSuccess false with errorMessage (code 2: phone not registered), or isTokenExpired for an ended token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Gem.Server
{
	public class Account
	{
		public int Id;
		public string Phone, Nickname, BigAvatar, SmallAvatar;
		public List<string> Emoticons = new List<string>();
	}

	public class GroupChat
	{
		public string Id, Name, CreatedAt;
		public List<string> Phones = new List<string>();
	}

	public class Upload
	{
		public string FileId;
		public List<byte[]> Chunks = new List<byte[]>();
	}

	public class Referal
	{
		public string Owner, Phone;
		public DateTime CreatedAt;
	}

	public class Wifi
	{
		public JsonObject Data;
		public Account Owner;
		public string Status = "default";
	}

	public class Sticker
	{
		public int id, index;
		public string fileName, customName;
	}

	public class StickersPack
	{
		public string stickerPackGuid, name, activeTabLink, passiveTabLink;
		public int index, packType;
		public List<Sticker> stickers;
	}

	public static class Program
	{
		static readonly object sync = new object();
		static readonly JsonSerializerOptions json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true };
		static readonly JsonNodeOptions nodes = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
		static readonly string stickerDir = Path.Combine(AppContext.BaseDirectory, "stickers");
		static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		static readonly Dictionary<string, string[]> codes = new Dictionary<string, string[]>();
		static readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
		static readonly Dictionary<string, GroupChat> chats = new Dictionary<string, GroupChat>();
		static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		static readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
		static readonly List<Referal> referals = new List<Referal>();
		static readonly Dictionary<string, string> pushes = new Dictionary<string, string>();
		static readonly List<Wifi> wifis = new List<Wifi>();
		static List<StickersPack> packs;

		public static void Main(string[] args)
		{
			packs = JsonSerializer.Deserialize<List<StickersPack>>(File.ReadAllText(Path.Combine(stickerDir, "packs.json")), json);
			var app = WebApplication.CreateBuilder(args).Build();
			app.MapGet("/", () => "GemServer");
			app.MapGet("files/{id}", (string id) => { lock (sync) return files.TryGetValue(id, out var f) ? Results.Bytes(f, Mime(id)) : Results.NotFound(); });
			app.MapGet("stickers/{name}", (string name) => File.Exists(Path.Combine(stickerDir, Path.GetFileName(name))) ? Results.Bytes(File.ReadAllBytes(Path.Combine(stickerDir, Path.GetFileName(name))), Mime(name)) : Results.NotFound());

			// Auth: an account is a phone; a code is sent by "SMS" and proven with its guid; tokens open a session.
			Post(app, "api/Auth/SendCode", false, (b, me, host) => IssueCode(Str(b, "phoneNumber")));
			Post(app, "api/Auth/RequestCode", false, (b, me, host) => accounts.ContainsKey(Str(b, "phoneNumber") ?? "") ? IssueCode(Str(b, "phoneNumber")) : NotRegistered());
			Post(app, "api/Auth/SignUp", false, (b, me, host) =>
			{
				var phone = Str(b, "phoneNumber");
				if (!CodeMatches(b, phone))
					return Fail(1, "Wrong code");
				if (!accounts.TryGetValue(phone, out var a))
					accounts[phone] = a = new Account { Id = accounts.Count + 1, Phone = phone, Nickname = Str(b, "nickname") };
				return Ok(new { token = NewToken(a) });
			});
			Post(app, "api/Auth/SingIn", false, (b, me, host) => accounts.TryGetValue(Str(b, "phone") ?? "", out var a) ? Ok(new { token = NewToken(a) }) : NotRegistered());
			Post(app, "api/Auth/SignInWithCode", false, (b, me, host) =>
			{
				if (!accounts.TryGetValue(Str(b, "phoneNumber") ?? "", out var a))
					return NotRegistered();
				return CodeMatches(b, a.Phone) ? Ok(new { token = NewToken(a) }) : Fail(1, "Wrong code");
			});
			Post(app, "api/Auth/SingOut", false, (b, me, host) => tokens.Remove(Str(b, "token") ?? "") ? Ok() : Expired());

			// Profiles and contacts
			Post(app, "api/Profiles/GetProfileInfo", true, (b, me, host) => accounts.TryGetValue(Str(b, "phoneNumber") ?? "", out var a) ? Ok(Profile(a)) : NotRegistered());
			foreach (var path in new[] { "api/Profiles/UpdateProfile", "api/Profiles/UploadAvatar" })
				Post(app, path, true, (b, me, host) =>
				{
					me.Nickname = Str(b, "nickname") ?? me.Nickname;
					var image = Bytes(b, "imageBytes") ?? Bytes(b, "avatarBytes");
					if (image != null && image.Length > 0)
						me.BigAvatar = me.SmallAvatar = Store(host, ".jpg", image);
					return Ok(new { bigavatarurl = me.BigAvatar, smallavatarurl = me.SmallAvatar });
				});
			Post(app, "api/Profiles/UploadPicture", true, (b, me, host) =>
			{
				var url = Store(host, ".jpg", Bytes(b, "pictureBytes"));
				return Ok(new { bigPictureUrl = url, smallPictureUrl = url });
			});
			Post(app, "api/Contacts/SyncContacts", true, (b, me, host) => Ok(new
			{
				contacts = b["contacts"].AsArray().SelectMany(c => (Str(c, "phones") ?? "").Split(';')).Distinct().Where(accounts.ContainsKey).Select(p => Profile(accounts[p]))
			}));

			// Group chats: the creator is the first participant; only participants see or change a chat.
			Post(app, "api/Chats/AddChat", true, (b, me, host) =>
			{
				var id = Str(b, "chatId") ?? Str(b, "id");
				if (string.IsNullOrEmpty(id) || chats.ContainsKey(id))
					return Fail(1, "Chat id is empty or taken");
				chats[id] = new GroupChat { Id = id, Name = Str(b, "name"), CreatedAt = DateTime.UtcNow.ToString("o"), Phones = { me.Phone } };
				return Ok();
			});
			Chat(app, "AddParticipant", (b, me, c) =>
			{
				var phones = b["phones"].AsArray().Select(p => p.ToString()).ToList();
				if (!phones.All(accounts.ContainsKey))
					return NotRegistered();
				c.Phones.AddRange(phones.Except(c.Phones).ToList());
				return Ok();
			});
			Chat(app, "DeleteParticipant", (b, me, c) => c.Phones.Remove(Str(b, "phone") ?? "") ? Ok() : Fail(1, "Not a participant"));
			Chat(app, "GetChatsParticipants", (b, me, c) => Ok(new { participants = Participants(c) }));
			Chat(app, "ChangeChatName", (b, me, c) => { c.Name = Str(b, "name"); return Ok(); });
			Chat(app, "GetChatName", (b, me, c) => Ok(new { name = c.Name }));
			Post(app, "api/Chats/GetMyGroupChats", true, (b, me, host) => Ok(new
			{
				chats = chats.Values.Where(c => c.Phones.Contains(me.Phone)).Select(c => new { id = c.Id, name = c.Name, createdAt = c.CreatedAt, participants = Participants(c) })
			}));

			// Blobs: chunks of one file (same token, name, container, storage) in order from index 0; the file is served
			// once the chunk marked isComplete has come.
			Post(app, "api/Blobs/UploadFileChunks", true, (b, me, host) =>
			{
				var key = string.Join("|", Str(b, "token"), Str(b, "fileName"), Str(b, "containerName"), Str(b, "storageName"));
				var index = int.TryParse(Str(b, "chunkIndex"), out var i) ? i : -1;
				if (index == 0)
					uploads[key] = new Upload { FileId = Guid.NewGuid().ToString("N") + Path.GetExtension(Str(b, "fileName")) };
				if (!uploads.TryGetValue(key, out var u) || index != u.Chunks.Count)
					return Fail(1, "Chunk out of order");
				var chunk = Bytes(b, "chunkFile");
				u.Chunks.Add(int.TryParse(Str(b, "chunkSize"), out var size) && size < chunk.Length ? chunk[..size] : chunk);
				if (Str(b, "isComplete") == "True")
				{
					files[u.FileId] = u.Chunks.SelectMany(c => c).ToArray();
					uploads.Remove(key);
				}
				return Ok(new { blobUrl = host + "files/" + u.FileId, mimeType = Mime(u.FileId), fileGuid = u.FileId });
			});

			// Emoticons: each user's own images, named by their URL.
			Post(app, "api/Emoticons/AddEmoticon", true, (b, me, host) =>
			{
				var url = Store(host, ".png", Bytes(b, "imageBytes"));
				me.Emoticons.Add(url);
				return Ok(new { emoticonPath = url });
			});
			Post(app, "api/Emoticons/ListEmoticons", true, (b, me, host) => Ok(new { emoticonPathes = me.Emoticons }));
			Post(app, "api/Emoticons/DeleteEmoticon", true, (b, me, host) => me.Emoticons.Remove(Str(b, "emoticonName") ?? "") ? Ok() : Fail(1, "No such emoticon"));

			Post(app, "api/Sticker/GetAllStickersPacks", true, (b, me, host) => Ok(new
			{
				stickersPacks = packs.OrderBy(p => p.index).Select(p => new
				{
					p.stickerPackGuid, p.name, p.index, p.packType,
					activeTabLink = host + "stickers/" + p.activeTabLink, passiveTabLink = host + "stickers/" + p.passiveTabLink,
					stickers = p.stickers.OrderBy(s => s.index).Select(s => new { s.id, s.index, s.fileName, s.customName, link = host + "stickers/" + s.fileName })
				})
			}));

			// Referals: no token; the owner is the phone sent. Status 0 added, 1 already invited, 2 wrong phone.
			Post(app, "api/Referals/AddReferal", false, (b, me, host) =>
			{
				var owner = Str(b, "phone");
				var phone = Str(b, "invitephone") ?? "";
				if (phone.Length < 7 || phone.Length > 15 || !phone.All(char.IsAsciiDigit) || phone == owner)
					return new { status = 2, message = "Wrong phone" };
				if (referals.Any(r => r.Owner == owner && r.Phone == phone))
					return new { status = 1, message = "Referral exists" };
				referals.Add(new Referal { Owner = owner, Phone = phone, CreatedAt = DateTime.UtcNow });
				return new { status = 0, message = "Added" };
			});
			Post(app, "api/Referals/RemoveReferal", false, (b, me, host) =>
				referals.RemoveAll(r => r.Phone == Str(b, "removePhone")) > 0 ? new { status = 0, message = "Removed" } : new { status = 1, message = "No such referral" });
			app.MapGet("api/Referals/GetReferals/{phone}", (HttpContext ctx, string phone) =>
				Reply(ctx, () => referals.Where(r => r.Owner == phone).Select(r => new { phone = r.Phone, signUp = accounts.ContainsKey(r.Phone), createdAt = r.CreatedAt })));

			// Push registrations: registration id -> the device's push (pns/gcm) id.
			Post(app, "api/PushNotifications/ManualHubRegister", true, (b, me, host) =>
			{
				pushes[Guid.NewGuid().ToString("N")] = Str(b, "gcmId");
				return Ok(new { expirationDate = DateTime.UtcNow.AddDays(90).ToString("o") });
			});
			Post(app, "api/PushNotifications/CreateOrUpdateRegistration", true, (b, me, host) =>
			{
				var id = Str(b, "registrationId");
				if (string.IsNullOrEmpty(id) || !pushes.ContainsKey(id))
					id = Guid.NewGuid().ToString("N");
				pushes[id] = Str(b, "pnsId");
				return Ok(new { expirationDate = DateTime.UtcNow.AddDays(90).ToString("o"), registrationId = id });
			});
			Post(app, "api/PushNotifications/DeleteByGcmId", false, (b, me, host) =>
			{
				foreach (var id in pushes.Where(p => p.Value == Str(b, "gcmId")).Select(p => p.Key).ToList())
					pushes.Remove(id);
				return Ok();
			});

			// Wi-Fi scan results shared by users; gpsCoordinates are "lat,lon", radius in metres.
			Post(app, "api/ScanResults/AddWiFi", true, (b, me, host) =>
			{
				var data = b["scanResult"].DeepClone().AsObject();
				data["id"] = wifis.Count == 0 ? 1 : wifis.Max(w => (int)w.Data["id"]) + 1;
				data["ownerId"] = me.Id;
				wifis.Add(new Wifi { Data = data, Owner = me });
				return Ok();
			});
			Post(app, "api/ScanResults/CheckWiFi", true, (b, me, host) => Ok(new
			{
				checkWifiResponseItems = wifis.Where(w => b["scanResults"].AsArray().Any(s => Str(s, "bssid") == Str(w.Data, "bssid"))).Select(w => new { scanResult = w.Data, status = w.Status })
			}));
			Post(app, "api/ScanResults/GetWiFiForPhone", true, (b, me, host) => Ok(new { scanResults = wifis.Where(w => w.Owner == me).Select(w => new { scanResult = w.Data, status = w.Status }) }));
			Post(app, "api/ScanResults/UpdateWiFi", true, (b, me, host) =>
			{
				var w = wifis.FirstOrDefault(x => Str(x.Data, "id") == Str(b["scanResult"], "id"));
				if (w == null)
					return Fail(1, "No such network");
				if (w.Owner == me)
					w.Data["password"] = Str(b["scanResult"], "password");
				w.Status = Str(b, "wifiStatus") ?? w.Status;
				return Ok();
			});
			Post(app, "api/ScanResults/RemoveWiFi", true, (b, me, host) => wifis.RemoveAll(w => w.Owner == me && Str(w.Data, "id") == Str(b, "id")) > 0 ? Ok() : Fail(1, "No such network"));
			Post(app, "api/ScanResults/MapWiFi", true, (b, me, host) =>
			{
				var at = Gps(Str(b, "gpsCoordinates"));
				var radius = double.Parse(Str(b, "radius"), CultureInfo.InvariantCulture);
				return Ok(new { scanResults = wifis.Select(w => w.Data).Where(d => Metres(at, Gps(Str(d, "gpsCoordinates"))) <= radius) });
			});
			Post(app, "api/ScanResults/MapWiFiSquare", true, (b, me, host) =>
			{
				double[] ne = Gps(Str(b, "northeast")), sw = Gps(Str(b, "southwest"));
				return Ok(new { scanResults = wifis.Select(w => w.Data).Where(d => Gps(Str(d, "gpsCoordinates")) is var p && p[0] <= ne[0] && p[0] >= sw[0] && p[1] <= ne[1] && p[1] >= sw[1]) });
			});
			Post(app, "api/ScanResults/GetWifiStatistics", true, (b, me, host) => Ok(new { total = wifis.Count, mine = wifis.Count(w => w.Owner == me) }));

			app.Run();
		}

		// Maps a POST: reads the form, JSON or multipart body, finds the token's account when one is needed.
		static void Post(WebApplication app, string path, bool auth, Func<JsonNode, Account, string, object> handle)
		{
			app.MapPost(path, async (HttpContext ctx) =>
			{
				JsonNode b = null;
				try
				{
					b = await Body(ctx.Request);
				}
				catch (Exception)
				{
					// an unreadable body leaves every field empty, and the handler answers with an error
				}
				var host = ctx.Request.Scheme + "://" + ctx.Request.Host + "/";
				await Reply(ctx, () => !auth ? handle(b, null, host) : tokens.TryGetValue(Str(b, "token") ?? "", out var me) ? handle(b, me, host) : Expired());
			});
		}

		static void Chat(WebApplication app, string name, Func<JsonNode, Account, GroupChat, object> handle)
		{
			Post(app, "api/Chats/" + name, true, (b, me, host) =>
				chats.TryGetValue(Str(b, "chatId") ?? Str(b, "id") ?? "", out var c) && c.Phones.Contains(me.Phone) ? handle(b, me, c) : Fail(1, "No such chat"));
		}

		static async Task Reply(HttpContext ctx, Func<object> make)
		{
			string text;
			lock (sync)
			{
				try
				{
					text = JsonSerializer.Serialize(make(), json);
				}
				catch (Exception e)
				{
					text = JsonSerializer.Serialize(Fail(1, "Bad request: " + e.Message), json);
				}
			}
			ctx.Response.ContentType = "application/json; charset=utf-8";
			await ctx.Response.WriteAsync(text);
		}

		static async Task<JsonNode> Body(HttpRequest r)
		{
			if (r.HasJsonContentType())
				return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync(), nodes);
			var b = new JsonObject(nodes);
			if (MediaTypeHeaderValue.TryParse(r.ContentType, out var type) && type.MediaType == "multipart/form-data")
			{
				// The chunk arrives as a part without a file name, so it is read raw (Request.Form would take it as text).
				var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value, r.Body);
				for (var part = await reader.ReadNextSectionAsync(); part != null; part = await reader.ReadNextSectionAsync())
				{
					var bytes = new MemoryStream();
					await part.Body.CopyToAsync(bytes);
					var name = ContentDispositionHeaderValue.Parse(part.ContentDisposition).Name.Value.Trim('"');
					b[name] = name == "chunkFile" ? Convert.ToBase64String(bytes.ToArray()) : Encoding.UTF8.GetString(bytes.ToArray());
				}
			}
			else if (r.HasFormContentType)
				foreach (var field in await r.ReadFormAsync())
					b[field.Key] = field.Value.ToString();
			return b;
		}

		static object IssueCode(string phone)
		{
			if (string.IsNullOrEmpty(phone))
				return Fail(1, "No phone number");
			var code = RandomNumberGenerator.GetInt32(10000, 100000).ToString();
			var guid = Guid.NewGuid().ToString();
			codes[phone] = new[] { code, guid };
			Console.WriteLine("SMS to " + phone + ": your GEM code is " + code);
			return Ok(new { phoneRegistered = accounts.ContainsKey(phone), guid });
		}

		// A code is good once, for the phone and guid it was issued with.
		static bool CodeMatches(JsonNode b, string phone)
		{
			return codes.TryGetValue(phone ?? "", out var c) && c[0] == Str(b, "phoneCode") && c[1] == Str(b, "guid") && codes.Remove(phone);
		}

		static string NewToken(Account a)
		{
			var token = Guid.NewGuid().ToString("N");
			tokens[token] = a;
			return token;
		}

		static string Store(string host, string extension, byte[] bytes)
		{
			var id = Guid.NewGuid().ToString("N") + extension;
			files[id] = bytes ?? new byte[0];
			return host + "files/" + id;
		}

		static object Profile(Account a)
		{
			return new { profileid = a.Id, phone = a.Phone, nickname = a.Nickname, bigavatarurl = a.BigAvatar, smallavatarurl = a.SmallAvatar };
		}

		static IEnumerable<object> Participants(GroupChat c)
		{
			return c.Phones.Select(p => accounts[p]).Select(a => new { profileId = a.Id, nickname = a.Nickname, avatarSmall = a.SmallAvatar, avatarBig = a.BigAvatar, phone = a.Phone });
		}

		static string Str(JsonNode b, string name)
		{
			return b?[name] is JsonValue v ? v.ToString() : null;
		}

		static byte[] Bytes(JsonNode b, string name)
		{
			var text = Str(b, name);
			return text == null ? null : Convert.FromBase64String(text);
		}

		static string Mime(string name)
		{
			return new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream";
		}

		static double[] Gps(string text)
		{
			return text.Split(',', ';').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
		}

		static double Metres(double[] a, double[] b)
		{
			var rad = Math.PI / 180;
			var x = (b[1] - a[1]) * rad * Math.Cos((a[0] + b[0]) / 2 * rad);
			var y = (b[0] - a[0]) * rad;
			return Math.Sqrt(x * x + y * y) * 6371000;
		}

		static object Ok(object data = null)
		{
			return new { isSuccess = true, isTokenExpired = false, errorMessage = (object)null, data };
		}

		static object Fail(int code, string description)
		{
			return new { isSuccess = false, isTokenExpired = false, errorMessage = new { code, type = "Error", description }, data = (object)null };
		}

		static object NotRegistered()
		{
			return Fail(2, "Phone is not registered");
		}

		static object Expired()
		{
			return new { isSuccess = false, isTokenExpired = true, errorMessage = new { code = 1, type = "Auth", description = "Token expired" }, data = (object)null };
		}
	}
}
