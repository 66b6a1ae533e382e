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

        // Back from a chat: the chat list shows what was sent there.
        protected override void OnResume()
        {
            base.OnResume();
            GemApp.Bootstrapper.Resolve<CacheUtils>().UpdateChatHistoryListUI();
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
                InitUtil.Clean();
            }

            base.OnDestroy();
        }
    }
}
