using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gem.Rest;
using Gem.SQLite.BL;

namespace Gem.Core
{
  // The app's REST calls, each through RestApiHelper, with the results in the shape the app reads.
  public abstract class RestUtils
  {
    private readonly CacheUtils _cacheUtils;

    protected RestUtils(CacheUtils cacheUtils)
    {
      _cacheUtils = cacheUtils;
    }

    /// <summary>
    /// Each call reads RestApiHelper.Instance afresh.
    /// </summary>
    private static RestApiHelper Api
    {
      get { return RestApiHelper.Instance; }
    }

    public abstract void Exit(string token);

    public abstract void ShowContactsWereUpdated();

    public abstract void ShowProfileWasUpdated();

    public abstract bool PingService();

    #region Auth

    public SignInResult SignIn(string phone, string deviceName, string deviceId, string appVersion)
    {
      return Api.SignIn(phone, deviceName, deviceId, appVersion);
    }

    // Signs an existing account in with the SMS code and the guid it was sent with; the server checks the code.
    public SignInResult SignInWithCode(string phone, string deviceName, string code, string guid, string appVersion)
    {
      return Api.SignInWithCode(phone, deviceName, code, guid, appVersion);
    }

    public RequestCode RequestCode(string phone, string countryCode, string deviceId, string appVersion)
    {
      return Api.RequestCode(phone, countryCode, deviceId, appVersion);
    }

    public RequestCode SendSms(string phone, string countryCode, string appVersion)
    {
      return Api.SendCode(phone, countryCode, appVersion);
    }

    // The new account's token, or null when the server refused.
    public string SignUp(string phone, string nickname, string deviceName, string deviceId, string appVersion, string code, string guid)
    {
      string responce;
      SignUp result = Api.SignUp(phone, nickname, deviceName, deviceId, appVersion, code, guid, out responce);
      return result != null && result.isSuccess && result.data != null ? result.data.token : null;
    }

    public BaseResponce SignOut(string token)
    {
      return Api.SignOut(token);
    }

    public BaseResponce DeleteByGcmId(string gcmId)
    {
      return Api.DeleteByGcmId(gcmId);
    }

    #endregion

    #region Profiles

    // The profile as a contact, which also goes into the cache's list of GEM users.
    public Contact GetProfile(string phone, string token)
    {
      ProfileInfo result = Api.GetProfile(phone, token);

      // Any failure gives null and leaves the cache unchanged.
      if (result == null || !result.isSuccess || result.data == null)
      {
        return null;
      }

      var contact = new Contact(result.data, 0);
      _cacheUtils.InsertOrUpdateGemListItem(contact);
      return contact;
    }

    // The phone book's numbers to the server, whose GEM users among them join the cache's; only when the phone book
    // has grown or shrunk since the last sync (signing out sets the count back to 0).
    public void SyncContacts(string token)
    {
      var contacts = _cacheUtils.GetContactList();
      // Only the count is compared. Replacing one contact with another keeps the count equal and
      // skips the sync.
      if (contacts.Count == _cacheUtils.GetCachedContactListCount())
      {
        return;
      }

      var result = Api.SyncContacts(contacts.Select(x => new ContactRequest(x.Nickname, x.Phone)).ToArray(), token);
      if (result == null || !result.isSuccess || result.data == null)
      {
        return;
      }

      foreach (var profile in result.data.contacts)
      {
        _cacheUtils.InsertOrUpdateGemListItem(new Contact(profile, 0));
      }
      // The count is stored only after a successful reply, so a failed sync is tried again next
      // time.
      _cacheUtils.UpdateContactListCount(contacts.Count);
      ShowContactsWereUpdated();
    }

    public bool UpdateProfile(string phone, string nickname, byte[] image, string token)
    {
      string responce;
      UploadAvatar result = Api.UpdateProfile(phone, nickname, image, token, out responce);

      if (result == null || !result.isSuccess)
      {
        return false;
      }

      // Refreshes the cached profile. True reflects only the upload, not this refresh.
      GetProfile(phone, token);
      return true;
    }

    // fileUrl: the small picture shown in the chat; messageBody: the big one the preview opens.
    public bool UploadChatPicture(string phone, byte[] image, string token, out string fileUrl, out string messageBody)
    {
      UploadPicture result = Api.UploadPicture(phone, image, token);

      if (result == null || !result.isSuccess || result.data == null)
      {
        // Both out values are null whenever false is returned.
        fileUrl = null;
        messageBody = null;
        return false;
      }

      fileUrl = result.data.smallPictureUrl;
      messageBody = result.data.bigPictureUrl;
      return true;
    }

    #endregion

    #region Blobs

    public Task<UploadFileUploadFileChunksResponce> UploadFileUploadFileChunks(FileStream stream, string token, UploadedFileType fileType, Action<int> progress)
    {
      // The server gets the file name without its folder and the file type's enum name in lower
      // case.
      return Api.UploadFileChunksAsync(stream, Path.GetFileName(stream.Name), progress, fileType.ToString().ToLowerInvariant(), string.Empty, token);
    }

    // The uploaded file's address (the reply's blobUrl) as a full URL on the REST server.
    public string GetDownloadFileUrl(string blobUrl)
    {
      // blobUrl is resolved against the base. A relative path is appended after the base's last
      // "/", a path starting with "/" replaces the base path, and an absolute URL is used as is.
      return new Uri(new Uri(Constants.ServiceBaseUrl), blobUrl).AbsoluteUri;
    }

    #endregion

    #region Emoticons

    public async Task<string> AddEmoticonAsync(byte[] image, string token)
    {
      AddEmoticon result = await Api.AddEmoticonAsync(image, token);
      // Null when the server refused or sent no data.
      return result != null && result.isSuccess && result.data != null ? result.data.emoticonPath : null;
    }

    public BaseResponce DeleteEmoticon(string url, string token)
    {
      return Api.DeleteEmoticon(url, token);
    }

    public string[] ListEmoticons(string token)
    {
      ListEmoticons result = Api.ListEmoticons(token);
      return result != null && result.isSuccess && result.data != null ? result.data.emoticonPathes : null;
    }

    #endregion

    #region Chats

    public BaseResponce AddChat(string chatId, string name, string token)
    {
      return Api.AddChat(chatId, name, token);
    }

    public BaseResponce AddParticipant(string chatId, string[] phones, string token)
    {
      return Api.AddParticipant(chatId, phones, token);
    }

    public BaseResponce DeleteParticipant(string chatId, string phone, string token)
    {
      return Api.DeleteParticipant(chatId, phone, token);
    }

    public BaseResponce ChangeChatName(string chatId, string name, string token)
    {
      return Api.ChangeChatName(chatId, name, token);
    }

    public string GetChatName(string chatId, string token)
    {
      ChatNameResponce result = Api.GetChatName(chatId, token);
      return result != null && result.isSuccess && result.data != null ? result.data.name : null;
    }

    // The server knows the caller by the token; userName is not sent.
    public ChatParticipants GetChatsParticipants(string chatId, string userName, string token)
    {
      return Api.GetChatsParticipants(chatId, token);
    }

    #endregion

    public AllStickersPacks GetAllStickersPacks(string token)
    {
      AllStickersPacksResponce result = Api.GetAllStickersPacks(token);
      // A successful reply may still carry null data, which is returned as is.
      return result != null && result.isSuccess ? result.data : null;
    }
  }
}
