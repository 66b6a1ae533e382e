/*
 * Android subclass of Core.RestUtils that adds logout, user notices and a server ping. Exit
 * unregisters the push ID, clears preferences and restarts Splash; PingService reports whether the
 * base address answers with HTTP 200.
 */
using System;
using System.IO;
using System.Net;
using Android.Content;
using Gem.SQLite.BL;

namespace Gem.Droid
{
  public class RestUtils : Core.RestUtils
  {
    private readonly Context _context;

    public RestUtils(Context context, CacheUtils cacheUtils)
      : base(cacheUtils)
    {
      _context = context;
    }

    public override void Exit(string token)
    {
      // The push registration is removed with the stored GCM ID before CleanPreference erases that
      // ID.
      GemApp.Bootstrapper.Resolve<RestUtils>().DeleteByGcmId(GemApp.Bootstrapper.Resolve<CacheUtils>().GemPushGcmRegistrationId);
      GemApp.Bootstrapper.Resolve<CacheUtils>().CleanPreference();

      Intent intent = new Intent(_context, typeof(Splash));
      intent.AddFlags(ActivityFlags.NoAnimation);
      Splash.Instance.Token = string.Empty;
      Splash.Instance.StartActivity(intent);
    }

    public override void ShowContactsWereUpdated()
    {
      GemApp.Bootstrapper.Resolve<TextAndDateUtils>().ShowMessage(_context.Resources.GetString(Resource.String.contactsAreUpdateMessage));
    }

    public override void ShowProfileWasUpdated()
    {
      GemApp.Bootstrapper.Resolve<TextAndDateUtils>().ShowMessage(_context.Resources.GetString(Resource.String.profileWasUpdatedMessage));
    }

    public override bool PingService()
    {
      try
      {
        var request = (HttpWebRequest)WebRequest.Create(Rest.RestApiHelper.Instance.baseAdress);

        using (var response = (HttpWebResponse)request.GetResponse())
        {
          // Status codes that HttpWebRequest treats as errors throw a WebException, which the
          // catch logs and turns into false.
          return response.StatusCode == HttpStatusCode.OK;
        }
      }
      catch (Exception ex)
      {
        GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(ex);
        return false;
      }
    }
  }
}
