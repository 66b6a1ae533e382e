/*
 * Android side of Core.JabberUtils that supplies the UI hooks the base class calls. Errors show as
 * toasts, the default group chat name comes from resources, and the contact and chat history
 * adapters, held as statics on their tab fragments, get refreshed. Initialize(Activity) stores the
 * activity these hooks use, so it must run before them.
 */
using System;
using Android.App;
using Android.Widget;
using Gem.Jabber;
using Gem.SQLite.BL;
using Gem.SQLite.DAL;
using Exception = System.Exception;
using MessageType = Gem.SQLite.BL.Enums.MessageType;

namespace Gem.Droid
{
  public class JabberUtils : Core.JabberUtils
  {
    private Activity _activity;

    public JabberUtils(JabberWrapper jabberWrapper, CacheUtils cacheUtils, TextAndDateUtils textAndDateUtils, RestUtils restUtils) : base(jabberWrapper, cacheUtils, textAndDateUtils, restUtils) { }

    public void Initialize(Activity context)
    {
      _activity = context;
      Initialize();
    }

    protected override void ErrorChanged(object sender, ErrorEventArgs data)
    {
      // A toast appears only while GemConstants.ToastVisibility is true; otherwise the error is
      // not shown here.
      if (GemConstants.ToastVisibility)
      {
        Toast.MakeText(_activity, data.Exception.Message, ToastLength.Short).Show();
      }
    }

    protected override string DefaultGroupChatName
    {
      get
      {
        return _activity.Resources.GetString(Resource.String.gem_group_def_name);
      }
    }

    protected override void RefreshChatHistory()
    {
      _activity.RunOnUiThread(() =>
      {
        if (ChatHistoryTabFragment.chatHistoryAdapter != null)
        {
          ChatHistoryTabFragment.chatHistoryAdapter.Refresh();
        }
      });
    }

    protected override void RefreshChatHistoryListUI()
    {
      _activity.RunOnUiThread(() =>
      {
        if (ChatHistoryTabFragment.chatHistoryAdapter != null)
        {
          ChatHistoryTabFragment.chatHistoryAdapter.NotifyDataSetChanged();
        }
      });
    }

    protected override void RefreshAllListUI()
    {
      // This does nothing until Initialize has stored an activity.
      if (_activity != null)
      {
        _activity.RunOnUiThread(() =>
        {
          if (ContactsTabFragment.contactsAdapter != null)
          {
            ContactsTabFragment.contactsAdapter.NotifyDataSetChanged();
          }
          if (ChatHistoryTabFragment.chatHistoryAdapter != null)
          {
            ChatHistoryTabFragment.chatHistoryAdapter.NotifyDataSetChanged();
          }
        });
      }
    }

    protected override void RefreshContactListUI()
    {
      // This runs on the calling thread and uses the fragment's current filter.
      if (ContactsTabFragment.contactsAdapter != null)
      {
        ContactsTabFragment.contactsAdapter.Refresh(ContactsTabFragment.SelectedFilter, null);
      }
    }
  }
}
