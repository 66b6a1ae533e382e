/*
 * Plain data classes describing the JSON bodies exchanged with a REST service. On the response
 * side, BaseResponce carries the success, error and token-expiry outcome shared by every reply,
 * and Responce<T> adds a typed data payload. Each endpoint gets an empty subclass that only fixes
 * T, so a caller can name one concrete type per call. The request classes pair their arguments
 * with a token. Those that implement IRequest expose the token as a property, and the rest keep it
 * as a public field.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using Gem.SQLite.BL;
using Newtonsoft.Json;

namespace Gem.Rest
{
	/// <summary>
	/// Combines one scan record with its status. CheckWifiResponce and GetWiFiForPhoneResponce
	/// return lists of these, while CheckWifiMapResponce returns bare WifiData with no status.
	/// </summary>
	public class Wifi
	{
		public WifiData scanResult;
		public WifiStatus status;

		public Wifi(WifiData data, WifiStatus status)
		{
			this.scanResult = data;
			this.status = status;
		}
	}

	public class WifiData
	{
		public int id;
		public int ownerId;
		public string ssid;
		public string bssid;
		public string password;
		public string capabilities;
		public int frequency;
		public int level;
		public string gpsCoordinates;
		public WifiPasswordState passwordState;

		/// <summary>
		/// The empty constructor lets an instance be created first and have its public fields
		/// filled in afterwards.
		/// </summary>
		public WifiData() {}

		/// <summary>
		/// Formats all ten fields in declaration order, including password and passwordState, into
		/// one bracketed line.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[id = {0}, ownerId = {1}, ssid = {2}, bssid = {3}. password = {4}, capabilities ={5}, frequency = {6}, level = {7}, gpsCoordinates ={8}, passwordState ={9}]", id, ownerId, ssid, bssid, password, capabilities, frequency, level, gpsCoordinates, passwordState);
		}
	}

	public class Statistic
	{
		public int total;
		public int mine;

		public Statistic() {}
	}

	public class ReferalResponse
	{
		public int status;
		public string message;

		public ReferalResponse() {}
	}

	public class ReferalItem
	{
		public string phone;
		public bool signUp;
		/// <summary>
		/// Typed as DateTime here, whereas GroupChat.createdAt and
		/// ManualHubRegistrationResponce.expirationDate stay as unparsed strings.
		/// </summary>
		public DateTime createdAt;

		public ReferalItem() {}
	}

	/// <summary>
	/// The error detail nested in BaseResponce.errorMessage. The code, type and description are
	/// kept apart rather than joined into one text.
	/// </summary>
	public class ErrorMessage
	{
		public int code;
		public string type;
		public string description;

		public ErrorMessage() {}
	}

	/// <summary>
	/// Generic envelope that adds the endpoint-specific payload in data to the shared outcome
	/// fields inherited from BaseResponce.
	/// </summary>
	public class Responce<T> : BaseResponce
	{
		public T data;
	}

	/// <summary>
	/// Outcome fields common to every reply. The expired-token case has its own flag, separate from
	/// isSuccess and errorMessage.
	/// </summary>
	public class BaseResponce
	{
		public Boolean isSuccess;
		public ErrorMessage errorMessage;
		public Boolean isTokenExpired;
		public BaseResponce() {}
	}

	public class SendCodeResponce
	{
		public bool phoneRegistered;
		public string phoneCodeHash;
		public string guid;

		public SendCodeResponce() {}
	}

	/// <summary>
	/// Has no members of its own. It exists only to bind T, which gives a named response type for
	/// the send-code call; the same pattern repeats for the other endpoint classes below.
	/// </summary>
	public class SendCode : Responce<SendCodeResponce>
	{
	}

	public class SignUpResponce
	{
		public string token;

		public SignUpResponce() {}
	}

	public class SignUp : Responce<SignUpResponce>
	{
	}

	public class SyncContactsResponce
	{
		/// <summary>
		/// Holds Profile objects from Gem.SQLite.BL, the same type that ProfileInfo wraps at the
		/// end.
		/// </summary>
		public Profile[] contacts;

		public SyncContactsResponce() {}
	}

	public class SyncContacts : Responce<SyncContactsResponce>
	{
	}

	public class ManualHubRegistrationResponce
	{
		public string expirationDate;

		public ManualHubRegistrationResponce() {}
	}

	public class ManualHubRegistration : Responce<ManualHubRegistrationResponce>
	{
	}

	public class UploadAvatarResponce
	{
		public string bigavatarurl;
		public string smallavatarurl;

		public UploadAvatarResponce() {}
	}

	public class UploadAvatar : Responce<UploadAvatarResponce>
	{
	}

	public class UploadPictureResponce
	{
		public string bigPictureUrl;
		public string smallPictureUrl;

		public UploadPictureResponce() {}
	}

	public class UploadPicture : Responce<UploadPictureResponce>
	{
	}

	public class CheckWifiResponce
	{
		/// <summary>
		/// Each item carries a status next to its scan data, unlike
		/// CheckWifiMapResponce.scanResults.
		/// </summary>
		public List<Wifi> checkWifiResponseItems;

		public CheckWifiResponce() {}
	}

	public class CheckWifi : Responce<CheckWifiResponce>
	{
	}

	public class GetWiFiForPhoneResponce
	{
		public List<Wifi> scanResults;

		public GetWiFiForPhoneResponce() {}
	}

	public class GetWiFiForPhone : Responce<GetWiFiForPhoneResponce>
	{
	}

	public class CheckWifiMapResponce
	{
		public List<WifiData> scanResults;

		public CheckWifiMapResponce() {}
	}

	public class CheckWifiMap : Responce<CheckWifiMapResponce>
	{
	}

	public class ChatParticipant
	{
		public int profileId;
		public string nickname;
		public string avatarSmall;
		public string avatarBig;
		public string phone;
	}

	public class ChatParticipantsResponce
	{
		public List<ChatParticipant> participants;

		public ChatParticipantsResponce() {}
	}

	public class ChatParticipants : Responce<ChatParticipantsResponce>
	{
	}

	public class UploadFileUploadFileChunksResponce
	{
		public string blobUrl;
		public string mimeType;

		public UploadFileUploadFileChunksResponce() {}
	}

	public class UploadFileUploadFileChunks : Responce<UploadFileUploadFileChunksResponce>
	{
	}

	public class Chat
	{
		public string name;
	}

	/// <summary>
	/// Binds Responce directly to Chat, with no separate payload class in between.
	/// </summary>
	public class ChatNameResponce : Responce<Chat>
	{
	}

	public class GroupChat
	{
		public string id;
		public string name;
		public string createdAt;
		public List<ChatParticipant> participants;
	}

	public class MyGroupChats
	{
		public List<GroupChat> chats;
	}

	public class GetMyGroupChatsResponce : Responce<MyGroupChats>
	{
	}

	/// <summary>
	/// Holds a single path, while Emoticons below holds an array of paths for the list call.
	/// </summary>
	public class Emoticon
	{
		public string emoticonPath;

		public Emoticon() {}
	}

	public class AddEmoticon : Responce<Emoticon>
	{
	}

	public class WifiStatistic : Responce<Statistic>
	{
	}


	/// <summary>
	/// Sends one scan record and the token as fields in the request body. CheckWifiRequest sends a
	/// list instead, and UpdateWifiRequest adds a WifiStatus.
	/// </summary>
	public class AddWifiRequest
	{
	    public WifiData scanResult;

		public string token;

		public AddWifiRequest(WifiData scanResult, string token)
		{
			this.scanResult = scanResult;
			this.token = token;
		}
	}

	public class CheckWifiRequest
	{
		public List<WifiData> scanResults;
		public string token;

		public CheckWifiRequest(List<WifiData> scanResults, string token)
		{
			this.scanResults = scanResults;
			this.token = token;
		}
	}

	public class UpdateWifiRequest
	{
		public WifiData scanResult;
		public WifiStatus wifiStatus;
		public string token;

		public UpdateWifiRequest(WifiData scanResult, WifiStatus wifiStatus, string token)
		{
			this.scanResult = scanResult;
			this.wifiStatus = wifiStatus;
			this.token = token;
		}
	}

	/// <summary>
	/// Both values are plain strings, so phones holds all of a contact's numbers in a single
	/// string.
	/// </summary>
	public class ContactRequest
	{
		public string phones;
		public string realName;

		/// <summary>
		/// The constructor takes realName before phones, the reverse of the field order, so callers
		/// must pass the arguments in constructor order.
		/// </summary>
		public ContactRequest(string realName, string phones)
		{
			this.realName = realName;
			this.phones = phones;
		}
	}

	/// <summary>
	/// Each class here that implements IRequest declares token as an auto-property. Every other
	/// request keeps token as a plain field.
	/// </summary>
	public class SyncContactsRequest : IRequest
	{
		public ContactRequest[] contacts;

        public String token { get; set;}

		public SyncContactsRequest(ContactRequest[] contacts, string token)
		{
			this.contacts = contacts;
			this.token = token;
		}
	}

	public class ProfilePhotoRequest
	{
		public string phone;
		public byte[] avatarBytes;
		public string token;

		public ProfilePhotoRequest(string phone, byte[] avatarBytes, string token)
		{
			this.phone = phone;
			this.avatarBytes = avatarBytes;
			this.token = token;
		}
	}

	public class PictureRequest
	{
		public string phone;
		public byte[] pictureBytes;
		public string token;

		public PictureRequest(string phone, byte[] pictureBytes, string token)
		{
			this.phone = phone;
			this.pictureBytes = pictureBytes;
			this.token = token;
		}
	}

	public class EmoticonRequest
	{
		public byte[] imageBytes;
		public string token;

		public EmoticonRequest(byte[] imageBytes, string token)
		{
			this.imageBytes = imageBytes;
			this.token = token;
		}
	}

	/// <summary>
	/// The only request class in the file with no token, built from the phone number alone.
	/// </summary>
	public class CheckProfileRequest
	{
		public string phoneNumber;

		public CheckProfileRequest(string phoneNumber)
		{
			this.phoneNumber = phoneNumber;
		}
	}

	public class ProfileInfoRequest : IRequest
	{
		public string phoneNumber;
		public string token { get; set; }

		public ProfileInfoRequest(string phoneNumber, string token)
		{
			this.phoneNumber = phoneNumber;
			this.token = token;
		}
	}

	public class ProfileRequest : IRequest
	{
		public string phoneNumber;
		public string nickname;
		public byte[] imageBytes;
		public string token { get; set; }

		public ProfileRequest(string phoneNumber, string nickname, byte[] imageBytes, string token)
		{
			this.phoneNumber = phoneNumber;
			this.nickname = nickname;
			// Passing null stores a zero-length array, so imageBytes is non-null right after
			// construction. ProfilePhotoRequest, PictureRequest and EmoticonRequest keep null
			// exactly as given.
			this.imageBytes = imageBytes ?? new byte[0];
			this.token = token;
		}
	}

	public class Emoticons
	{
		public string[] emoticonPathes;

		public Emoticons() { }
	}

	public class ListEmoticons : Responce<Emoticons>
	{
	}

	public class AddParticipantsRequest : IRequest
	{
		public string chatId;
		public string[] phones;
		public string token { get; set; }

		/// <summary>
		/// Takes an array of phones, whereas DeleteParticipantsRequest takes a single phone per
		/// call.
		/// </summary>
		public AddParticipantsRequest(string chatId, string[] phones, string token)
		{
			this.chatId = chatId;
			this.phones = phones;
			this.token = token;
		}
	}

	public class DeleteParticipantsRequest : IRequest
	{
		public string chatId;
		public string phone;
		public string token { get; set; }

		public DeleteParticipantsRequest(string chatId, string phone, string token)
		{
			this.chatId = chatId;
			this.phone = phone;
			this.token = token;
		}
	}

	public class GetParticipantsRequest : IRequest
	{
		public string chatId;
		public string token { get; set; }

		public GetParticipantsRequest(string chatId, string token)
		{
			this.chatId = chatId;
			this.token = token;
		}
	}

	public class UploadFileRequest
	{
		public byte[] imageBytes;
		public string fileName;
		public string fileNameEncoded;
		public string containerName;
		public string storageName;
		public string type;
		public string token;

		/// <summary>
		/// Six of the seven parameters are strings in the same order as the fields. Swapping
		/// fileName, fileNameEncoded, containerName, storageName or type compiles without error but
		/// sends the wrong values.
		/// </summary>
		public UploadFileRequest(byte[] imageBytes, string fileName, string fileNameEncoded, string containerName, string storageName, string type, string token)
		{
			this.imageBytes = imageBytes;
			this.fileName = fileName;
			this.fileNameEncoded = fileNameEncoded;
			this.containerName = containerName;
			this.storageName = storageName;
			this.type = type;
			this.token = token;
		}
	}

	/// <summary>
	/// Envelope whose data is a single Profile from Gem.SQLite.BL.
	/// </summary>
	public class ProfileInfo : Responce<Profile>{}
}
