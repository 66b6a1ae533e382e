using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gem.Rest;
using Xunit;

namespace Gem.Tests
{
	// Alice and Bob signed up, with the chat between them open on both phones (Alice has Bob in her phone book).
	public sealed class MediaPhones : IDisposable
	{
		/// <summary>
		/// This class fixture is created once for all media tests, and the chat stays open on both
		/// phones between them.
		/// </summary>
		public readonly AppPhone Alice = new AppPhone(), Bob = new AppPhone();

		public MediaPhones()
		{
			string bob = Bob.SignUp(AppPhone.NewNumber(), "Bob");
			Alice.WaitFor("#etPhoneNumberHome");
			Alice.Run("contact add Bob " + bob);
			Alice.SignUp(AppPhone.NewNumber(), "Alice");
			Alice.Run("tab 1");
			Alice.Run("click filterAllBtn");
			// Each loop clicks the GEM filter again until Bob appears, for up to 20 seconds. After
			// that it goes on regardless.
			for (var end = DateTime.Now.AddSeconds(20); !Alice.Run("click filterGemBtn").Contains("#tvContactName \"Bob\"") && DateTime.Now < end; )
				Alice.Run("wait 200");
			// Under the GEM filter, Bob is the only entry, item 0.
			Alice.Run("item lvContacts 0");
			Alice.Run("click btnSendMessage");
			Alice.Send("hello");
			Bob.WaitFor("#tvLastMessage \"hello\"");
			Bob.Run("item lvChats 0");
			Bob.WaitFor("== ChatActivity");
		}

		public void Dispose()
		{
			Alice.Dispose();
			Bob.Dispose();
		}
	}

	// The media jobs (issue 19) on the app through the launcher, against GemServer and Prosody from tests/run.sh.
	public class MediaTests : IClassFixture<MediaPhones>
	{
		// A 40x30 and a 30x40 PNG.
		static readonly byte[] Wide = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAeCAIAAADRv8uKAAAAKElEQVR42u3NsQ0AAAjAoP7/tJ6hAwk7TZ1ILBaLxWKxWCwWi8V/4wU+nauNixxYhAAAAABJRU5ErkJggg==");
		static readonly byte[] Tall = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAB4AAAAoCAIAAABmcd1FAAAAKElEQVR42u3MsQkAAAjAsP7/tF7hIAQyp5ozarVarVar1Wq1Wq1+Xy9BaauNVUZWhQAAAABJRU5ErkJggg==");
		readonly AppPhone alice, bob;

		public MediaTests(MediaPhones phones)
		{
			alice = phones.Alice;
			bob = phones.Bob;
		}

		// The list item N of the last line on the screen with this text.
		static int Last(string screen, string text)
		{
			// [^\n]* keeps each match to one line. Last throws when no line has the text.
			return int.Parse(Regex.Matches(screen, "\\[(\\d+)\\][^\\n]*" + Regex.Escape(text)).Last().Groups[1].Value);
		}

		// Polls until the screen has count lines with this text, and returns the list items N of those lines.
		static int[] Rows(AppPhone phone, string text, int count)
		{
			// Any occurrence of the text counts while polling; the assert then demands exactly
			// count rows.
			for (var end = DateTime.Now.AddSeconds(20); Regex.Matches(phone.Screen, Regex.Escape(text)).Count < count && DateTime.Now < end; )
				phone.Run("wait 200");
			var rows = Regex.Matches(phone.Screen, "\\[(\\d+)\\][^\\n]*" + Regex.Escape(text)).Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			Assert.Equal(count, rows.Length);
			return rows;
		}

		// Runs command; if its view is not shown, clicks open first (the panel that shows it) and runs it again.
		static string Press(AppPhone phone, string open, string command)
		{
			// The launcher answers "! command:" when the command's view is not shown. Anything
			// else is taken as done.
			if (!phone.Run(command).Contains("! " + command + ":"))
				return phone.Screen;
			phone.Run("click " + open);
			return phone.Run(command);
		}

		// A file made in the phone's data folder, for `pick`.
		static string Make(AppPhone phone, string name, byte[] data)
		{
			// The file goes in the phone's data folder so the launcher can pick it.
			string path = Path.Combine(phone.Data, name);
			File.WriteAllBytes(path, data);
			return path;
		}

		// J20, J26: a gallery photo is sent; the peer shows it, and a tap previews that picture.
		[Fact]
		public void GalleryPhotoIsSentAndPreviewed()
		{
			Press(alice, "ivOpenActionsTab", "click btnPhoto");
			alice.Run("pick " + Make(alice, "wide.png", Wide));
			alice.WaitFor("#IvImageMessage image=40x30 bitmap");
			// When several lines match, the last is the newest message.
			bob.Run("item lvChat " + Last(bob.WaitFor("#IvImageMessage image=40x30 bitmap"), "#IvImageMessage image=40x30 bitmap"));
			// "file:" may be followed by several slashes; one is put back to make an absolute
			// path.
			string file = Regex.Match(bob.WaitFor("#wvPreview url=\"file:"), "url=\"file:/+([^\"]+)\"").Groups[1].Value;
			Assert.Equal(Wide, File.ReadAllBytes("/" + file));
			bob.Run("back");
			bob.WaitFor("== ChatActivity");
		}

		// J21: a camera photo is sent; the peer shows it.
		[Fact]
		public void CameraPhotoIsSent()
		{
			Assert.Contains("intent: android.media.action.IMAGE_CAPTURE", Press(alice, "ivOpenActionsTab", "click btnCamera"));
			alice.Run("pick " + Make(alice, "tall.png", Tall));
			bob.WaitFor("#IvImageMessage image=30x40 bitmap");
		}

		// J22, J23: a file is uploaded in chunks and sent with its name; the peer's tap downloads the same bytes and opens them;
		// two files of one name each open their own.
		[Fact]
		public void FileIsSentAndOpened()
		{
			// 4000 lines make a file big enough for several chunks; the second file is small and
			// has the same name.
			var texts = new[] { string.Concat(Enumerable.Range(0, 4000).Select(i => "line " + i + "\n")), "plan version two\n" }
				.Select(System.Text.Encoding.ASCII.GetBytes).ToArray();
			for (int i = 0; i < 2; i++)
			{
				Press(alice, "ivOpenActionsTab", "click btnFile");
				alice.Run("pick " + Make(alice, "plan.txt", texts[i]));
				// Each send waits until Bob shows it, so the two files arrive in order.
				Rows(bob, "#chatFileName \"plan.txt\"", i + 1);
			}
			// Opening the first file again after the second checks that each row keeps its own
			// download.
			foreach (int i in new[] { 0, 1, 0 })
			{
				bob.Run("item lvChat " + Rows(bob, "#chatFileName \"plan.txt\"", 2)[i]);
				string file = Regex.Match(bob.WaitFor("intent: android.intent.action.VIEW file:"), "VIEW file:/+(\\S+)").Groups[1].Value;
				Assert.Equal(texts[i], File.ReadAllBytes("/" + file));
				bob.Run("back");
			}
		}

		// J24, J25: no location fix: an error; else the location is sent with a note, or alone; a tap opens the map there.
		[Fact]
		public void LocationIsSentAndOpensTheMap()
		{
			// No fix has been given yet, so the first attempt only shows the toast.
			Assert.Contains("toast: \"Location is not available\"", Press(alice, "ivOpenActionsTab", "click btnLocation"));
			alice.Run("gps 52.52 13.405");
			alice.Run("click btnLocation");
			alice.Run("type locationText Gate");
			alice.Run("dialog positive");
			bob.Run("item lvChat " + Last(bob.WaitFor("image=icon_location"), "image=icon_location"));
			// The label "Alice:Gate" is percent-encoded inside q, with zoom 16.
			Assert.Contains("intent: android.intent.action.VIEW geo:52.52,13.405?q=52.52%2C13.405%28Alice%3AGate%29&z=16", bob.Screen);
			bob.Run("back");
			alice.Run("gps 48.85 2.35");
			Press(alice, "ivOpenActionsTab", "click btnLocation");
			alice.Run("dialog negative");
			// Without a note, q holds the coordinates alone.
			Assert.Contains("geo:48.85,2.35?q=48.85%2C2.35&z=16", alice.Run("item lvChat " + Last(alice.Screen, "image=icon_location")));
			alice.Run("back");
		}

		// J27, J28: hold to record, release, listen, send, twice while the peer is on the dashboard; when the peer opens the
		// chat, each message downloads its own recording and plays it.
		[Fact]
		public void VoiceMessageIsRecordedSentAndPlayed()
		{
			// Bob goes back to the dashboard, so the voice messages arrive unseen.
			bob.Run("back");
			var recorded = new byte[2][];
			for (int i = 0; i < 2; i++)
			{
				Press(alice, "ivSendMessage", "touch tvHoldAndTalk down");
				// Recording for 1200 ms and then 2400 ms gives files of different lengths; the
				// final comparison pairs them by length.
				alice.Run("wait " + 1200 * (i + 1));
				alice.Run("touch tvHoldAndTalk up");
				alice.WaitFor("#btnSendVoice \"Send\"\n");
				// While playback runs, the Send button is invisible.
				Assert.Contains("#btnSendVoice \"Send\" invisible", alice.Run("click btnPlayStopVoice"));
				alice.WaitFor("#btnSendVoice \"Send\"\n");
				// Each recording reuses this temporary file, so it is read before sending.
				recorded[i] = File.ReadAllBytes(Path.Combine(alice.Data, "sdcard", "Download", "GEM", "tmp_voice_message_0.amr"));
				alice.Run("click btnSendVoice");
				bob.WaitFor("#tvUnseenMessages \"" + (i + 1) + "\"");
			}
			Assert.True(recorded[0].Length > 1000);
			bob.Run("item lvChats 0");
			bob.WaitGone("] TextView \"New messages\"\n"); // the line over the new messages, gone once they are seen
			foreach (int n in Rows(bob, "#IvChatPlayStop image=play\n", 2))
			{
				Assert.Matches("\\[" + n + "\\][^\\n]*#IvChatPlayStop image=pause", bob.Run("click lvChat/" + n + "/IvChatPlayStop"));
				bob.WaitGone("#IvChatPlayStop image=pause");
			}
			// The .amr files under Bob's sdcard are ordered by length to line up with recorded[0]
			// (shorter) and recorded[1].
			Assert.Equal(recorded, Directory.GetFiles(Path.Combine(bob.Data, "sdcard"), "*.amr", SearchOption.AllDirectories)
				.Select(File.ReadAllBytes).OrderBy(b => b.Length));
		}

		// J29: one tab per sticker pack from GemServer; a tap sends the sticker, which the peer shows.
		[Fact]
		public void StickerIsSent()
		{
			string screen = Press(alice, "ivOpenSmileTab", "click llTabContent/1");
			// This counts one tab image per sticker pack.
			Assert.Equal(4, Regex.Matches(screen, "#imageView image=").Count);
			Assert.Contains("[1] ImageView #myGridImage image=1x1 bitmap", screen);
			alice.Run("item gvStickers 1");
			bob.WaitFor("#IvSticker image=1x1 bitmap");
		}

		// J30: the smiley panel inserts codes, backspace removes a whole code; the peer shows smileys alone as pictures,
		// and in a text as pictures over their codes, as the sender's field does.
		[Fact]
		public void SmileysAreInsertedAndSent()
		{
			Press(alice, "ivOpenSmileTab", "click llTabContent/0");
			alice.Run("item LayoutViewPanel/0 0");
			Assert.Contains("#etMessage \"(smile)(wink)\"", alice.Run("item LayoutViewPanel/0 3"));
			Assert.Contains("#etMessage \"(smile)\"", alice.Run("click llBackspace"));
			alice.Run("click ivSendMessage");
			Assert.Matches("#LlAnimatedSmiles\n[^\n]+GifAnimatedView\n", bob.WaitFor("#LlAnimatedSmiles\n"));
			Assert.Contains("#etMessage \"hi (wink)\" images: (wink)=Gif/3.gif", alice.Run("type etMessage hi (wink)"));
			alice.Run("click ivSendMessage");
			bob.WaitFor("#chatSmsText \"hi (wink)\" images: (wink)=Gif/3.gif");
		}

		// J31: "+" takes a photo that becomes an emoticon on GemServer and in the panel; a tap sends it to the peer;
		// a long press deletes it from the panel and from GemServer; one added on GemServer elsewhere joins the panel
		// when the chat opens again.
		[Fact]
		public void OwnEmoticonIsAddedSentAndDeleted()
		{
			var api = RestApiHelper.Instance;
			string token = alice.Token;
			Assert.Contains("[0] RoundedImageView #ivAnimatedSmile image=ic_add", Press(alice, "ivOpenSmileTab", "click llTabContent/3"));
			alice.Run("item gvEmoticons 0");
			alice.Run("pick " + Make(alice, "face.png", Tall));
			alice.WaitFor("[0] RoundedImageView #ivAnimatedSmile image=30x40 bitmap");
			// The new emoticon is the only one on GemServer.
			Assert.Single(api.ListEmoticons(token).data.emoticonPathes);
			alice.Run("item gvEmoticons 0");
			bob.WaitFor("#IvEmoticon image=30x40 bitmap");
			alice.Run("longitem gvEmoticons 0");
			Assert.Contains("[0] RoundedImageView #ivAnimatedSmile image=ic_add", alice.Run("menu Delete"));
			// Deletion on GemServer may lag the panel, so this polls for up to 10 seconds.
			for (var end = DateTime.Now.AddSeconds(10); api.ListEmoticons(token).data.emoticonPathes.Length > 0 && DateTime.Now < end; )
				alice.Run("wait 200");
			Assert.Empty(api.ListEmoticons(token).data.emoticonPathes);
			// Added straight on GemServer; the panel should pick it up only when the chat opens
			// again.
			api.AddEmoticon(Wide, token);
			// Up to four backs, to leave the preview and chat screens for the dashboard.
			for (int i = 0; i < 4 && !alice.Screen.Contains("== DashboardActivity"); i++)
				alice.Run("back");
			alice.Run("tab 0");
			alice.Run("item lvChats 0");
			Press(alice, "ivOpenSmileTab", "click llTabContent/3");
			alice.WaitFor("[0] RoundedImageView #ivAnimatedSmile image=40x30 bitmap");
		}
	}
}
