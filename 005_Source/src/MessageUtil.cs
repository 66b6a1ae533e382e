/*
 * Converts between MessageClass and the XML text stored in a message's Text column.
 */
using Gem.SQLite.BL;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Gem.SQLite
{
	public static class MessageUtil
	{
		public static MessageClass Decode(string message)
		{
			// Any failure, such as plain text like hello or a null input, falls back to a Text
			// message whose body is the raw string.
			try
			{
				var serializer = new XmlSerializer(typeof(MessageClass));
				MessageClass result = (MessageClass)serializer.Deserialize(new StringReader(message));

				if (result == null)
				{
					result = new MessageClass();
					result.Type = Enums.MessageType.Text;
					result.Body = message;
				}

				return result;
			}
			catch (Exception)
			{
				return new MessageClass { Type = Enums.MessageType.Text, Body = message };
			}
		}

		public static string Encode(MessageClass message)
		{
			var sb = new StringBuilder();
			var ns = new XmlSerializerNamespaces();
			// The empty namespace mapping and the omitted declaration make the output just the
			// MessageClass element.
			ns.Add("", "");
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				new XmlSerializer(typeof(MessageClass)).Serialize(writer, message, ns);

				return sb.ToString();
			}
		}
	}
}
