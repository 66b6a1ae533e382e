/*
 * Tests MessageUtil: an encoded MessageClass must decode back to the same type, body, image and
 * Par1, and a string that is not an encoded message must decode as a Text message with that string
 * as its body.
 */
using Gem.SQLite;
using Gem.SQLite.BL;
using Xunit;

namespace Gem.Tests
{
	public class MessageUtilTests
	{
		[Fact]
		public void EncodedMessageDecodesToTheSameMessage()
		{
			// The '<', '>' and '&' in Body check that markup characters survive the round trip.
			var message = new MessageClass { Type = Enums.MessageType.Image, Body = "a <b> & c", Image = "http://host/i.jpg", Par1 = "42" };

			var decoded = MessageUtil.Decode(MessageUtil.Encode(message));

			Assert.Equal(message.Type, decoded.Type);
			Assert.Equal(message.Body, decoded.Body);
			Assert.Equal(message.Image, decoded.Image);
			Assert.Equal(message.Par1, decoded.Par1);
		}

		[Fact]
		public void PlainTextDecodesAsTextMessage()
		{
			// A stray '<' must not be mistaken for encoded markup.
			var decoded = MessageUtil.Decode("hello <there");

			Assert.Equal(Enums.MessageType.Text, decoded.Type);
			Assert.Equal("hello <there", decoded.Body);
		}
	}
}
