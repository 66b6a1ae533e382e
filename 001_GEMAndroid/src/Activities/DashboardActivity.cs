using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;

namespace Gem.Droid
{
    /// <summary>
    /// The main screen after sign-in: the chat list, contacts, games and settings tabs over a ViewPager.
    /// Opening it loads the cache and starts the XMPP session if that has not happened yet.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.Gem", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DashboardActivity : BaseFragmentActivity
    {
        /// <summary>
        /// Static handle on the live dashboard. HomeActivity reads it: when it is non-null, the
        /// number screen was opened from a signed-in session and not for a first sign-in.
        /// </summary>
        public static DashboardActivity Instance;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Instance = this;
            InitUtil.Initialize(this);
            // Signed in: the next start goes straight here (Splash), no longer through the profile screen.
            GemApp.Bootstrapper.Resolve<CacheUtils>().FirstLaunch = false;

            SetContentView(Resource.Layout.Dashboard);

            ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
            var tabsAdapter = new TabsAdapter(this, FindViewById<ViewPager>(Resource.Id.pager));
            foreach (int title in new[] { Resource.String.Chats, Resource.String.Contacts, Resource.String.Games, Resource.String.Settings })
            {
                tabsAdapter.AddTab(ActionBar.NewTab().SetText(title), null, null);
            }
        }

        // Set once the dashboard has been left (a chat, the phone's contacts app).
        private bool paused;

        // Back from a chat: the chat list shows what was sent there. Back from elsewhere, e.g. the phone's contacts app:
        // the contacts tab shows the phone book as it is now, and its new GEM users once the server has synced them
        // (on the first start InitUtil has done both).
        protected override void OnResume()
        {
            base.OnResume();
            var cacheUtils = GemApp.Bootstrapper.Resolve<CacheUtils>();
            cacheUtils.UpdateChatHistoryListUI();
            if (paused)
            {
                cacheUtils.LoadContactList();
                InitUtil.RefreshContacts();
                // The token is read here on the UI thread, so the background sync uses this value.
                var token = cacheUtils.Token;
                System.Threading.Tasks.Task.Run(() =>
                {
                    GemApp.Bootstrapper.Resolve<RestUtils>().SyncContacts(token);
                    // The second refresh shows the contacts the sync just marked as users. The
                    // first refresh shows the phone book as it is now.
                    InitUtil.RefreshContacts();
                });
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
        }

        protected override void OnDestroy()
        {
            // A newer dashboard may already have replaced Instance. Only the current one clears it
            // and calls InitUtil.Clean.
            if (Instance == this)
            {
                Instance = null;
                InitUtil.Clean();
            }

            base.OnDestroy();
        }
    }
}
