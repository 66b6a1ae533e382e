/*
 * Each test drives the REST client against a running server and checks what it answers for
 * sign-up, sign-in and sign-out, profiles, contact sync, group chats, chunked uploads, emoticons,
 * sticker packs, referals, push registrations and wifi checks. Most tests go through the
 * RestApiHelper singleton; the last two call RestApi directly to see how it recovers once its
 * token has been signed out. The shared counter gives every call to NewPhone its own number, so
 * the tests never meet each other's accounts. Sign-up must follow SendCode, whose guid goes into
 * the SignUp call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Gem.Rest;
using Xunit;

namespace Gem.Tests
{
	// Through RestApiHelper and RestApi against GemServer, which tests/run.sh starts (GEM_API_URL);
	// the SMS codes are read from the server's log (GEM_SERVER_LOG).
	public class RestTests
	{
		static readonly RestApiHelper api = RestApiHelper.Instance;
		static readonly HttpClient http = new HttpClient();
		/// <summary>
		/// Starting at a random value below one million makes a run unlikely to reuse the numbers
		/// of an earlier run against the same server.
		/// </summary>
		static int last = new Random().Next(1000000);

		static string NewPhone()
		{
			// Interlocked keeps the increment atomic if tests call this at once; D7 pads to seven
			// digits, so 42 gives "15550000042", eleven characters.
			return "1555" + Interlocked.Increment(ref last).ToString("D7");
		}

		static string SignUp(string phone)
		{
			var sent = api.SendCode(phone, "1", "1.0");
			string raw;
			// Registers the phone with itself as nickname and returns the session token; the raw
			// reply is not used.
			return api.SignUp(phone, phone, "test device", "device-1", "1.0", AppPhone.SmsCode(phone), sent.data.guid, out raw).data.token;
		}

		[Fact]
		public void SignUpTakesTheSmsCodeAndRefusesAWrongOne()
		{
			var phone = NewPhone();
			// Asking for a code for a phone that has never signed up answers error code 2.
			Assert.Equal(2, api.RequestCode(phone, "1", "device-1", "1.0").errorMessage.code);
			var sent = api.SendCode(phone, "1", "1.0");
			var code = AppPhone.SmsCode(phone);
			Assert.Equal(5, code.Length);
			Assert.Null(sent.data.phoneCodeHash); // the server checks the code; its reply tells nothing of it
			Assert.False(sent.data.phoneRegistered);

			string raw;
			// The wrong code is picked so that it surely differs from the real one, whichever it
			// is.
			var wrong = api.SignUp(phone, phone, "test device", "device-1", "1.0", code == "12345" ? "54321" : "12345", sent.data.guid, out raw);
			Assert.False(wrong.isSuccess);
			Assert.Null(wrong.data);
			Assert.False(string.IsNullOrEmpty(api.SignUp(phone, phone, "test device", "device-1", "1.0", code, sent.data.guid, out raw).data.token));
			// After a successful sign-up the same phone is reported as registered.
			Assert.True(api.RequestCode(phone, "1", "device-1", "1.0").data.phoneRegistered);
		}

		[Fact]
		public void SignInOpensASessionAndSignOutEndsIt()
		{
			var phone = NewPhone();
			SignUp(phone);
			// Signing in with a fresh, unregistered number is refused with code 2.
			Assert.Equal(2, api.SignIn(NewPhone(), "test device", "device-1", "1.0").errorMessage.code);

			var token = api.SignIn(phone, "test device", "device-1", "1.0").data.token;
			Assert.True(api.GetProfile(phone, token).isSuccess);
			Assert.True(api.SignOut(token).isSuccess);
			// After sign-out the old token fails and is flagged as expired, not just refused.
			var after = api.GetProfile(phone, token);
			Assert.False(after.isSuccess);
			Assert.True(after.isTokenExpired);
		}

		[Fact]
		public async Task UpdatedProfileIsWhatGetProfileAnswers()
		{
			var phone = NewPhone();
			var token = SignUp(phone);
			var avatar = new byte[] { 0xFF, 0xD8, 1, 2, 3 };
			string raw;
			// The returned URLs are those the profile must report afterwards.
			var urls = api.UpdateProfile(phone, "Alice", avatar, token, out raw).data;

			var profile = api.GetProfile(phone, token).data;
			Assert.Equal("Alice", profile.nickname);
			Assert.Equal(urls.smallavatarurl, profile.smallavatarurl);
			// The big avatar is fetched over plain HTTP and must match the uploaded bytes exactly.
			Assert.Equal(avatar, await http.GetByteArrayAsync(profile.bigavatarurl));
			// A valid token does not give a profile for a phone that was never registered: data
			// comes back null.
			Assert.Null(api.GetProfile(NewPhone(), token).data);
		}

		[Fact]
		public void ContactSyncFindsTheRegisteredPhones()
		{
			var token = SignUp(NewPhone());
			var friend = NewPhone();
			SignUp(friend);

			// Two numbers go in one contact, joined by ';'; only the registered friend is expected
			// back.
			var found = api.SyncContacts(new[] { new ContactRequest("Bob", NewPhone() + ";" + friend) }, token).data.contacts;
			Assert.Equal(new[] { friend }, found.Select(p => p.phone));
		}

		[Fact]
		public void GroupChatKeepsItsParticipantsAndName()
		{
			var owner = NewPhone();
			var token = SignUp(owner);
			var friend = NewPhone();
			var friendToken = SignUp(friend);
			var chat = Guid.NewGuid().ToString();

			Assert.True(api.AddChat(chat, "Team", token).isSuccess);
			Assert.True(api.AddParticipant(chat, new[] { friend }, token).isSuccess);
			// The owner is listed first, then the added participant.
			Assert.Equal(new[] { owner, friend }, api.GetChatsParticipants(chat, token).data.participants.Select(p => p.phone));
			Assert.True(api.ChangeChatName(chat, "Team 2", token).isSuccess);
			Assert.Equal("Team 2", api.GetChatName(chat, friendToken).data.name);
			Assert.Equal(chat, api.GetMyGroupChats(friendToken, "1.0").data.chats.Single().id);

			Assert.True(api.DeleteParticipant(chat, friend, token).isSuccess);
			// Once removed, the friend can no longer read the chat's name.
			Assert.False(api.GetChatName(chat, friendToken).isSuccess);
			Assert.Equal(new[] { owner }, api.GetChatsParticipants(chat, token).data.participants.Select(p => p.phone));
		}

		[Fact]
		public async Task FileUploadedInChunksIsServedBackByteForByte()
		{
			var token = SignUp(NewPhone());
			// 40960 bytes are two whole chunks, the second of them the last; the file is served once its last chunk is up.
			foreach (var size in new[] { 40960, 50000 })
			{
				var bytes = new byte[size];
				// Seeding with the size makes the content the same on every run.
				new Random(size).NextBytes(bytes);
				var progress = new List<int>();
				var result = await api.UploadFileChunksAsync(new MemoryStream(bytes), "voice.m4a", progress.Add, "audio", "gem", token);
				Assert.Equal(bytes, await http.GetByteArrayAsync(result.blobUrl));
				// The last progress report must be 100 once the upload has finished.
				Assert.Equal(100, progress.Last());
			}
		}

		[Fact]
		public async Task EmoticonsAreAddedListedAndDeleted()
		{
			var token = SignUp(NewPhone());
			var path = (await api.AddEmoticonAsync(new byte[] { 1, 2, 3 }, token)).data.emoticonPath;
			Assert.Contains(path, api.ListEmoticons(token).data.emoticonPathes);
			Assert.Equal(new byte[] { 1, 2, 3 }, await http.GetByteArrayAsync(path));

			Assert.True(api.DeleteEmoticon(path, token).isSuccess);
			Assert.DoesNotContain(path, api.ListEmoticons(token).data.emoticonPathes);
		}

		[Fact]
		public async Task StickerPacksComeInIndexOrderWithImages()
		{
			var packs = api.GetAllStickersPacks(SignUp(NewPhone())).data.stickersPacks;
			Assert.NotEmpty(packs);
			foreach (var pack in packs)
			{
				// Each pack's index must equal its position in the list, and likewise each sticker
				// within its pack.
				Assert.Equal(packs.IndexOf(pack), pack.index);
				Assert.All(pack.stickers, s => Assert.Equal(pack.stickers.IndexOf(s), s.index));
				// Every sticker link and both tab links must answer successfully with an image/png
				// content type.
				foreach (var link in pack.stickers.Select(s => s.link).Append(pack.activeTabLink).Append(pack.passiveTabLink))
					Assert.Equal("image/png", (await http.GetAsync(link)).EnsureSuccessStatusCode().Content.Headers.ContentType.MediaType);
			}
		}

		[Fact]
		public async Task ReferalsAreAddedListedAndRemoved()
		{
			var me = NewPhone();
			var invited = NewPhone();
			var joined = NewPhone();
			SignUp(joined);

			// Status 0 for a first add, 1 for the same pair again, 2 for the value "12ab", and 0
			// for a phone that has already signed up.
			Assert.Equal(0, api.AddReferal(me, invited).status);
			Assert.Equal(1, api.AddReferal(me, invited).status);
			Assert.Equal(2, api.AddReferal(me, "12ab").status);
			Assert.Equal(0, api.AddReferal(me, joined).status);
			var list = await api.GetReferals(me);
			// signUp tells apart the invited phone, which never registered, from the joined one,
			// which did.
			Assert.False(list.Single(r => r.phone == invited).signUp);
			Assert.True(list.Single(r => r.phone == joined).signUp);

			// Removal takes only the referred phone; afterwards just the joined one is listed.
			Assert.Equal(0, api.RemoveReferal(invited).status);
			Assert.Equal(new[] { joined }, (await api.GetReferals(me)).Select(r => r.phone));
		}

		[Fact]
		public void PushRegistrationIsKeptUntilItsDeviceIdIsDeleted()
		{
			var token = SignUp(NewPhone());
			// An empty id makes a new registration; passing its id back with another handle keeps
			// the same id.
			var id = api.CreateOrUpdateRegistration("pns-1", "", token, "gcm", "en").data.registrationId;
			Assert.Equal(id, api.CreateOrUpdateRegistration("pns-2", id, token, "gcm", "en").data.registrationId);

			// Deleting by the current handle removes the registration, so reusing the old id
			// afterwards yields a different one.
			Assert.True(api.DeleteByGcmId("pns-2").isSuccess);
			Assert.NotEqual(id, api.CreateOrUpdateRegistration("pns-3", id, token, "gcm", "en").data.registrationId);
		}

		[Fact]
		public async Task CheckedWifiIsTheOneAdded()
		{
			var token = SignUp(NewPhone());
			Assert.True(api.AddWifi(new WifiData { ssid = "Home", bssid = "aa:bb:cc:00:00:01", password = "secret", gpsCoordinates = "50.45,30.52" }, token).isSuccess);

			// Two networks are scanned but only the added one must come back, carrying its stored
			// password.
			var scan = new List<WifiData> { new WifiData { ssid = "Home", bssid = "aa:bb:cc:00:00:01" }, new WifiData { ssid = "Cafe", bssid = "aa:bb:cc:00:00:02" } };
			var known = (await api.CheckWiFiAsync(scan, token)).data.checkWifiResponseItems.Single();
			Assert.Equal("secret", known.scanResult.password);
			Assert.Equal(WifiStatus.Default, known.status);
		}

		[Fact]
		public async Task RestApiSignsInAgainWhenItsTokenHasExpired()
		{
			var phone = NewPhone();
			// These calls go through RestApi, not the helper, so its own token handling is what is
			// tested.
			var sent = await RestApi.SendSms(phone, "1", "1.0", CancellationToken.None);
			var signUp = await RestApi.SignUp(phone, "Carol", "test device", "1.0", AppPhone.SmsCode(phone), sent.data.guid, Cancellation.Create(CancellationToken.None));
			Assert.True(api.SignOut(signUp.data.token).isSuccess);

			// The token is already signed out, yet the profile call must succeed with the sign-up
			// nickname.
			var profile = await RestApi.GetProfileInfo(phone, Cancellation.Create(CancellationToken.None));
			Assert.Equal("Carol", profile.data.nickname);
			// An unregistered phone is still refused with code 2.
			Assert.Equal(2, (await RestApi.GetProfileInfo(NewPhone(), Cancellation.Create(CancellationToken.None))).errorMessage.code);
		}

		[Fact]
		public async Task RestApiReportsARefusedSignInAndRefreshesAgainAfterAFailedRefresh()
		{
			var phone = NewPhone();
			var sent = await RestApi.SendSms(phone, "1", "1.0", CancellationToken.None);
			var token = (await RestApi.SignUp(phone, "Dave", "test device", "1.0", AppPhone.SmsCode(phone), sent.data.guid, Cancellation.Create(CancellationToken.None))).data.token;
			// A phone that is not registered is refused; the refresh then signs in as it, and is refused too.
			Assert.Equal(2, (await RestApi.SignIn(NewPhone(), token, "test device", "1.0", Cancellation.Create(CancellationToken.None))).errorMessage.code);
			Assert.True(api.SignOut(token).isSuccess);
			// After the refused sign-in and the sign-out, the profile call must throw
			// ConnectionTimeoutException instead of returning.
			await Assert.ThrowsAsync<ConnectionTimeoutException>(() => RestApi.GetProfileInfo(phone, Cancellation.Create(CancellationToken.None)));

			// A successful sign-in followed by sign-out again must let the next profile call
			// recover and return the nickname.
			token = (await RestApi.SignIn(phone, token, "test device", "1.0", Cancellation.Create(CancellationToken.None))).data.token;
			Assert.True(api.SignOut(token).isSuccess);
			Assert.Equal("Dave", (await RestApi.GetProfileInfo(phone, Cancellation.Create(CancellationToken.None))).data.nickname);
		}
	}
}
