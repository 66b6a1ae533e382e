/*
 * Android implementation of Core.CacheUtils that keeps app settings in the default
 * SharedPreferences and, for a few keys, also in a Setting table reached through
 * DBManager._repository. Initialize must run first: it sets the context and the static prefs that
 * most members read, creates the DBManager, and fills the cached chat, contact, Gem and
 * downloaded-file lists. Properties that write to both stores read the database row first and fall
 * back to the preference; the rest use preferences alone. It also reports device facts and
 * connectivity, and rebuilds the contact list from the device address book, merging rows that
 * share a display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Gem.Rest;
using Gem.SQLite;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using Gem.SQLite.BL.Managers;
using Gem.SQLite.DAL;
using Newtonsoft.Json;
using Java.IO;

namespace Gem.Droid
{
  public class CacheUtils : Core.CacheUtils
  {
    #region Singleton

    /// <summary>
    /// This guards the lazy creation in Instance, so concurrent first calls get one object. The
    /// public constructor can still create more instances, and those share the static prefs.
    /// </summary>
    private static readonly object _lockPad = new object();
    private static CacheUtils _instance;

    public CacheUtils()
    {
    }

    public static CacheUtils Instance
    {
      get
      {
        lock (_lockPad)
        {
          if (_instance == null)
          {
            _instance = new CacheUtils();
          }

          return _instance;
        }
      }
    }

    #endregion

    public static string contactListCountConstant = "ContactListCount";
    public static string onlineListConstant = "OnlineList";
    public static string gemListConstant = "GemList";
    public static string gemPushEndDateConstant = "GemPushEndDateUTC";
    public static string gemPushGcmRegistrationIdConstant = "gemPushGcmRegistrationId";
    public static string gemPushAzureRegistrationIdConstant = "gemPushAzureRegistrationId";
    public static string XmppStreamResumptionIdConstant = "XmppStreamResumptionId";
    public static string XmppLastHandledStanzaConstant = "XmppLastHandledStanza";
    public static string XmppReceivedStanzaCountConstant = "XmppReceivedStanzaCount";

    private Context _context;
    /// <summary>
    /// Because this is static, every instance sees the preferences from the last Initialize call,
    /// and it stays null until then.
    /// </summary>
    private static ISharedPreferences prefs;

    public override void CleanPreference()
    {
      // Commit writes synchronously, unlike the Apply used by the setters. Only preferences are
      // cleared here; Setting rows in the database are left unchanged.
      ISharedPreferencesEditor editor = prefs.Edit();
      editor.Clear();
      editor.Commit();
    }

    /// <summary>
    /// This is an upsert keyed by Setting.Key: an existing row keeps its identity, and only its
    /// Value changes.
    /// </summary>
    public void InsertOrUpdateDBSetting(string key, string value)
    {
      var setting = DBManager._repository.GetSetting(key);
      if (setting == null)
      {
        setting = new Setting
        {
          Key = key,
          Value = value
        };
      }
      else
      {
        setting.Value = value;
      }
      DBManager._repository.InsertOrUpdateSetting(setting);
    }

    public Setting GetSetting(string key)
    {
      return DBManager._repository.GetSetting(key);
    }

    #region override

    public override string XmppStreamResumptionId
    {
      get
      {
        return prefs.GetString(XmppStreamResumptionIdConstant, string.Empty);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(XmppStreamResumptionIdConstant, value);
        editor.Apply();
      }
    }

    public override string XmppLastHandledStanza
    {
      get
      {
        return prefs.GetString(XmppLastHandledStanzaConstant, string.Empty);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(XmppLastHandledStanzaConstant, value);
        editor.Apply();
      }
    }

    public override int XmppReceivedStanzaCount
    {
      get
      {
        return prefs.GetInt(XmppReceivedStanzaCountConstant, 0);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutInt(XmppReceivedStanzaCountConstant, value);
        editor.Apply();
      }
    }

    public override bool FirstLaunch
    {
      get
      {
        // The database row wins when present, and the preference, defaulting to true, is the
        // fallback. bool.Parse reads the text written by value.ToString() in the setter.
        bool firstLaunch = prefs.GetBoolean(GemConstants.FirstLaunch, true);
        var setting = GetSetting(GemConstants.FirstLaunch);
        if(setting != null)
        {
          return bool.Parse(setting.Value);
        }
        return firstLaunch;
      }
      set
      {
        // Each write goes to both stores, so either one can answer the getter.
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutBoolean(GemConstants.FirstLaunch, value);
        editor.Apply();
        InsertOrUpdateDBSetting(GemConstants.FirstLaunch, value.ToString());
      }
    }

    public override string Token
    {
      get
      {
        // This uses the same dual-store lookup as FirstLaunch and yields null when neither store
        // holds a token.
        string token = prefs.GetString(GemConstants.Token, null);
        var setting = GetSetting(GemConstants.Token);
        if (setting != null)
        {
          return setting.Value;
        }
        return token;
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.Token, value);
        editor.Apply();
        InsertOrUpdateDBSetting(GemConstants.Token, value);
      }
    }

    public override string UserName
    {
      get
      {
        string login = prefs.GetString(GemConstants.Login, string.Empty);
        var setting = GetSetting(GemConstants.Login);
        if (setting != null)
        {
          return setting.Value;
        }
        return login;
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.Login, value);
        editor.Apply();
        InsertOrUpdateDBSetting(GemConstants.Login, value);
      }
    }

    public override string ReferalInvitationText
    {
      get
      {
        // The inviteMessage resource is used only when neither store holds a value.
        string text = prefs.GetString(GemConstants.ReferalMessage, _context.Resources.GetString(Resource.String.inviteMessage));
        var setting = GetSetting(GemConstants.ReferalMessage);
        if (setting != null)
        {
          return setting.Value;
        }
        return text;
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.ReferalMessage, value);
        editor.Apply();
        InsertOrUpdateDBSetting(GemConstants.ReferalMessage, value);
      }
    }

    public override bool CodeSended
    {
      get
      {
        return prefs.GetBoolean(GemConstants.CodeSended, false);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutBoolean(GemConstants.CodeSended, value);
        editor.Apply();
      }
    }

    public override bool OnlyValidationOfAccount
    {
      get
      {
        return prefs.GetBoolean(GemConstants.OnlyValidationOfAccount, false);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutBoolean(GemConstants.OnlyValidationOfAccount, value);
        editor.Apply();
      }
    }

    public override string CodeSendedTime
    {
      get
      {
        return prefs.GetString(GemConstants.CodeSendedTime, null);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.CodeSendedTime, value);
        editor.Apply();
      }
    }

    public override string GuidString
    {
      get
      {
        return prefs.GetString(GemConstants.Guid, null);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.Guid, value);
        editor.Apply();
      }
    }

    public override string CodeHash
    {
      get
      {
        return prefs.GetString(GemConstants.CodeHash, null);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.CodeHash, value);
        editor.Apply();
      }
    }

    public override string CountryCode
    {
      get
      {
        return prefs.GetString(GemConstants.CountryCode, null);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.CountryCode, value);
        editor.Apply();
      }
    }

    public override bool JabberRegistered
    {
      get
      {
        return prefs.GetBoolean(GemConstants.RegisteredInJabber, false);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutBoolean(GemConstants.RegisteredInJabber, value);
        editor.Apply();
      }
    }

    public override string DeviceName
    {
      get
      {
        // Spaces become underscores, and the manufacturer is dropped when the model already starts
        // with it. "Acme" with "Acme X1" or with "X1" both give "ACME_X1". The test is
        // case-sensitive, so "acme" with "Acme X1" gives "ACME_ACME_X1".
        string manufacturer = Build.Manufacturer.Replace(' ', '_');
        string model = Build.Model.Replace(' ', '_');
        if (model.StartsWith(manufacturer))
        {
          return model.ToUpper();
        }
        else
        {
          return manufacturer.ToUpper() + "_" + model.ToUpper();
        }
      }
    }

    public override string DeviceUniqueId
    {
      get
      {
        return Android.Provider.Settings.Secure.GetString(_context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
      }
    }

    public override string AppVersion
    {
      get
      {
        // This reads VersionName from the package manager on every access.
        return _context.PackageManager.GetPackageInfo(_context.PackageName, 0).VersionName;
      }
    }

    public override AllStickersPacks StickerPacks
    {
      get
      {
        // The value is stored as a JSON string of AllStickersPacks.
        string packs = prefs.GetString(GemConstants.StickerPacks, string.Empty);
        return JsonConvert.DeserializeObject<AllStickersPacks>(packs);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(GemConstants.StickerPacks, JsonConvert.SerializeObject(value));
        editor.Apply();
      }
    }

    public void Initialize(Context context)
    {
      base.Initialize();
      this._context = context;
      // _context and prefs are set before the loads below; GetDownloadedFileList, for instance,
      // reads _context.
      prefs = PreferenceManager.GetDefaultSharedPreferences(context);

      // This is created before LoadGemList, which reads DBManager._repository. The instance itself
      // is not kept.
      new DBManager(GemApp.Bootstrapper.Resolve<DBRepository>());

      LoadChatHistoryList();
      LoadContactList();
      LoadGemList();
      GetDownloadedFileList();
    }

    public override bool IsOnline
    {
      get
      {
        var cm = (ConnectivityManager)_context.GetSystemService(Context.ConnectivityService);
        var netInfo = cm.ActiveNetworkInfo;
        // This is false when there is no active network, and a connecting network counts as
        // online.
        return netInfo != null && netInfo.IsConnectedOrConnecting;
      }
    }

    public override void GetDownloadedFileList()
    {
      // The folder is named after the app, sits under the public Downloads directory, and is
      // created if missing.
      var mediaStorageDir = new File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads),
        _context.Resources.GetString(Resource.String.app_name));
      List<string> paths = new List<string>();
      if (!mediaStorageDir.Exists())
        mediaStorageDir.Mkdirs();

      var files = mediaStorageDir.ListFiles();
      if (files != null)
      {
        foreach (var file in mediaStorageDir.ListFiles())
        {
          // Subdirectories are skipped, and the file paths are appended to _fileDownloadedList
          // without clearing it first.
          if (file.IsFile)
          {
            paths.Add(file.Path);
          }
        }
        _fileDownloadedList.AddRange(paths);
      }
    }
      #region Gem Push
    public override DateTime GetGemPushEndDate()
    {
      // The value is a JSON-serialized DateTime; a missing or empty value gives DateTime.MinValue.
      var ret = prefs.GetString(gemPushEndDateConstant, string.Empty);
      if (!string.IsNullOrEmpty(ret))
      {
        return JsonConvert.DeserializeObject<DateTime>(ret);
      }
      return DateTime.MinValue;
    }

    public override void UpdateGemPushEndDate(DateTime date)
    {
      string strDate = JsonConvert.SerializeObject(date);
      ISharedPreferencesEditor editor = prefs.Edit();
      editor.PutString(gemPushEndDateConstant, strDate);
      editor.Apply();
    }

    public override string GemPushGcmRegistrationId
    {
      get
      {
        return prefs.GetString(gemPushGcmRegistrationIdConstant, string.Empty);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(gemPushGcmRegistrationIdConstant, value);
        editor.Apply();
      }
    }

    public override string GemPushAzureRegistrationId
    {
      get
      {
        return prefs.GetString(gemPushAzureRegistrationIdConstant, string.Empty);
      }
      set
      {
        ISharedPreferencesEditor editor = prefs.Edit();
        editor.PutString(gemPushAzureRegistrationIdConstant, value);
        editor.Apply();
      }
    }

    #endregion

    public override void UpdateChatHistoryListUI()
    {
      if (ChatHistoryTabFragment.chatHistoryAdapter != null)
      {
        // The adapter receives a new list, not the cache's own _chatHistoryList object.
        ChatHistoryTabFragment.chatHistoryAdapter.UpdateChatHistory(_chatHistoryList.Select(i=>i).ToList());
      }
    }

    #region GemSuccessedEntry
    public override string GemSuccessedEntry
    {
      get
      {
        return prefs.GetString(GemConstants.GemSuccessedEntry, string.Empty);
      }
    }

    public override void UpdateGemSuccessedEntry(string phone)
    {
      ISharedPreferencesEditor editor = prefs.Edit();
      editor.PutString(GemConstants.GemSuccessedEntry, phone);
      editor.Apply();
    }
    #endregion

    public override Contact GetGemUser(string phone)
    {
      // On a cache miss for a phone without '_', a profile fetch starts in the background. This
      // method still returns null without waiting for it.
      var user = base.GetGemUser(phone);

      if (user == null && GemApp.Bootstrapper != null && phone != null && !phone.Contains("_"))
      {
        System.Threading.Tasks.Task.Run(() =>
        {
          return GemApp.Bootstrapper.Resolve<RestUtils>().GetProfile(phone, Token);
        });
      }
      return user;
    }
    #region contacts

    public override void UpdateContactsFromDevice()
    {
      Android.Net.Uri uriPhone = ContactsContract.CommonDataKinds.Phone.ContentUri;
      Android.Net.Uri uriContact = Android.Provider.ContactsContract.Contacts.ContentUri;
      string[] projectionPhone = { ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Id,
                                   ContactsContract.CommonDataKinds.Phone.InterfaceConsts.DisplayName,
                                   ContactsContract.CommonDataKinds.Phone.InterfaceConsts.PhotoId,
                                   ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Number};
      string[] projectionContact = {ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Id,
                                   ContactsContract.CommonDataKinds.Phone.InterfaceConsts.DisplayName,
                                   ContactsContract.CommonDataKinds.Phone.InterfaceConsts.PhotoId};
      // The first pass over the Contacts table records which contacts have a non-zero photo ID.
      var cursorContact = _context.ContentResolver.Query(uriContact, projectionContact, null, null, null);
      List<Contact> withPhoto = new List<Contact>();
      if (cursorContact.MoveToFirst())
      {
        do 
        {
          Contact contact = new Contact
          {
            Id = (int)cursorContact.GetLong(cursorContact.GetColumnIndex(projectionContact[0])),
            Nickname = cursorContact.GetString(cursorContact.GetColumnIndex(projectionContact[1]))
          };

          if ((int)cursorContact.GetLong(cursorContact.GetColumnIndex(projectionContact[2])) != 0)
          {
            withPhoto.Add(contact);
          }
        } while (cursorContact.MoveToNext());
      }
      cursorContact.Close();
      // The second pass reads one row per phone number, so a contact with several numbers appears
      // several times.
      var cursorPhone = _context.ContentResolver.Query(uriPhone, projectionPhone, null, null, null);

      _contactList.Clear();
      List<Contact> unique = new List<Contact>();

      if (cursorPhone.MoveToFirst())
      {
        do
        {
          // This strips '+', '-', spaces and parentheses, so "+1 (23) 4-5" becomes "12345".
          StringBuilder phoneToProcess = new StringBuilder();
          phoneToProcess.Append(cursorPhone.GetString(cursorPhone.GetColumnIndex(projectionPhone[3])));
          phoneToProcess.Replace("+", string.Empty);
          phoneToProcess.Replace("-", string.Empty);
          phoneToProcess.Replace(" ", string.Empty);
          phoneToProcess.Replace("(", string.Empty);
          phoneToProcess.Replace(")", string.Empty);
          Contact contact = new Contact
          {
            Id = (int)cursorPhone.GetLong(cursorPhone.GetColumnIndex(projectionPhone[0])),
            DbId = (int)cursorPhone.GetLong(cursorPhone.GetColumnIndex(projectionPhone[2])),
            Nickname = cursorPhone.GetString(cursorPhone.GetColumnIndex(projectionPhone[1])),
            Phone = phoneToProcess.ToString()
          };

          long outLong;
          // Numbers that still don't parse as a long after stripping, such as ones with letters,
          // '#' or '*' or too many digits, are dropped.
          if (long.TryParse(contact.Phone, out outLong))
          {
            // Merging is by display name, not by contact Id, so two people with the same name
            // become one entry.
            var sameName = unique.Where(x => x.Nickname == contact.Nickname);
            var samePhoto = withPhoto.Where(x => x.Nickname == contact.Nickname);
            if (sameName.Count() == 0)
            {
              // DbId is overwritten with the Id of the first photo-bearing contact of the same
              // name, or 0. This replaces the photo ID read above.
              contact.DbId = samePhoto.Count() > 0 ? samePhoto.First().Id : 0; 
              unique.Add(contact);
            }
            else
            {
              StringBuilder phoneBuilder = new StringBuilder();
              // Later numbers for the same name are joined with ';' unless already present, so
              // "12345" then "678" gives "12345;678".
              if (!sameName.First().Phone.Split(';').Contains(contact.Phone))
              {
                phoneBuilder.Append(sameName.First().Phone);
                phoneBuilder.Append(";");
                phoneBuilder.Append(contact.Phone);
                sameName.First().Phone = phoneBuilder.ToString();
              }
            }
          }
        } while (cursorPhone.MoveToNext());
      }
      cursorPhone.Close();

      // _contactList was cleared above and now receives the merged contacts sorted by name.
      _contactList.AddRange(unique.OrderBy(x => x.Nickname).ToList());
    }

    public override int GetCachedContactListCount()
    {
      // This returns 0 when no count has been stored.
      return prefs.GetInt(contactListCountConstant, 0);
    }

    public override void UpdateContactListCount(int value)
    {
      ISharedPreferencesEditor editor = prefs.Edit();
      editor.PutInt(contactListCountConstant, value);
      editor.Apply();
    }
    #endregion

    #region Gems
    public override void LoadGemList()
    {
      // Users are appended to _gemList without clearing it.
      _gemList.AddRange(DBManager._repository.GetUsers());
    }
    #endregion

    #region Chats

    public override string GetMessageText(SQLite.BL.Message message)
    {
      // Text messages show their body, each other listed type maps to a localized subtitle, and
      // any unlisted type gives an empty string.
      MessageClass messageClass = MessageUtil.Decode(message.Text);
      switch (messageClass.Type)
      {
        case MessageType.Text:
          return messageClass.Body;
        case MessageType.VoiceMessage:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_voice);
        case MessageType.Location:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_location);
        case MessageType.Image:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_image);
        case MessageType.Video:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_video);
        case MessageType.Contact:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_contact);
        case MessageType.Redirect:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_redirect);
        case MessageType.Headers:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_sherlock);
        case MessageType.Sticker:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_sticker);
        case MessageType.File:
          return _context.Resources.GetString(Resource.String.chat_history_subtitle_file_document);
      }
      return string.Empty;
    }


    #endregion

    #endregion
  }
}
