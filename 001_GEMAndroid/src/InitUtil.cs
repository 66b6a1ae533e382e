using Android.App;
using Gem.SQLite.BL.Managers;

namespace Gem.Droid
{
    /// <summary>
    /// Makes the app ready behind a screen that may be the first one to open (the dashboard, or a chat opened
    /// from a notification): the cache loaded, messages shown on that screen, the XMPP session started once, the
    /// phone book synced with the server.
    /// </summary>
    public static class InitUtil
    {
        /// <summary>
        /// Set before the work starts, so a second screen in the same process does not start the
        /// session again until Clean.
        /// </summary>
        private static bool started;

        public static void Initialize(Activity activity)
        {
            // The cache is loaded only when no repository is set yet.
            if (DBManager._repository == null)
            {
                GemApp.Bootstrapper.Resolve<CacheUtils>().Initialize(activity.ApplicationContext);
            }

            GemApp.Bootstrapper.Resolve<TextAndDateUtils>().Initialize(activity);

            if (!started)
            {
                started = true;
                GemApp.Bootstrapper.Resolve<NotificationUtils>(); // sets NotificationUtils.Instance, which incoming messages notify through
                GemApp.Bootstrapper.Resolve<JabberUtils>().Initialize(activity);
                // The token is read on the calling thread, before the background work.
                var token = GemApp.Bootstrapper.Resolve<CacheUtils>().Token;
                // The contact sync, the roster update and the refresh run in this order off the UI
                // thread.
                System.Threading.Tasks.Task.Run(() =>
                {
                    // The phone book's GEM users, shown on the contacts tab once known.
                    GemApp.Bootstrapper.Resolve<RestUtils>().SyncContacts(token);
                    GemApp.Bootstrapper.Resolve<Gem.Jabber.JabberWrapper>().UpdateRoster(GemApp.Bootstrapper.Resolve<JabberUtils>().OtherUsersPhones());
                    RefreshContacts();
                });
            }
        }

        // The contacts tab, if it is there, shows the cache's phone book and GEM users again.
        public static void RefreshContacts()
        {
            if (ContactsTabFragment.contactsAdapter != null)
            {
                ContactsTabFragment.contactsAdapter.Refresh(ContactsTabFragment.SelectedFilter, null);
            }
        }

        // The session has ended: the next screen starts it again.
        public static void Clean()
        {
            started = false;
        }
    }
}
