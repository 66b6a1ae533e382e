/*
 * Shows the user's contacts for choosing a referral and returns the chosen phone number to the
 * calling activity through SetResult. A search view in the action bar filters the list by calling
 * the adapter's Refresh on every text change and on submit. The Up button closes the screen
 * without setting a result, so the caller gets Android's default cancelled result.
 */
using Android.App;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Graphics.Drawables;
using Gem.SQLite.BL;
using System.Runtime;
using Flurry.Analytics;

namespace Gem.Droid
{
    [global::Android.App.ActivityAttribute(Label = "@string/choose_referal",
         Theme="@style/Theme.Gem",
        ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class SelectReferalActivity : BaseActivity, SearchView.IOnQueryTextListener
    {
        ListView lvContacts;
        SelectReferalAdapter selectReferalAdapter;

        protected override void OnCreate(Bundle bundle)
        {
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("SelectReferalActivity OnCreate");
            FlurryAgent.LogEvent("SelectReferal Activity");
            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("SelectReferal Activity");

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SelectReferal);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            var color = new ColorDrawable(this.Resources.GetColor(global::Android.Resource.Color.Transparent));
            ActionBar.SetIcon(color);

            CenterActionBarTitle();
            lvContacts = FindViewById<ListView>(Resource.Id.lvContacts);

            // The adapter is built for the current UserName, and its positions are what ItemClick
            // resolves.
            selectReferalAdapter = new SelectReferalAdapter(this, UserName);

            lvContacts.Adapter = selectReferalAdapter;

            lvContacts.ItemClick += ItemClick;
        }

        /// <summary>
        /// Returns the tapped contact's phone under the ReceiverPhoneNumber key with Result.Ok,
        /// then closes this screen.
        /// </summary>
        private void ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Contact contact = selectReferalAdapter.GetContact(e.Position);

            var intent = new global::Android.Content.Intent();
            intent.PutExtra(GemConstants.ReceiverPhoneNumber, contact.Phone);
            SetResult(Result.Ok, intent);

            this.Finish();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.Search, menu);

            // The listener is this activity, through the explicit IOnQueryTextListener methods
            // below.
            var searchView = (SearchView)menu.FindItem(Resource.Id.action_search).ActionView;
            searchView.SetOnQueryTextListener(this);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    Finish();
                    return true;

                default:
                    // Returning false lets other menu items fall through to default handling.
                    return false;
            }
        }

        /// <summary>
        /// Both submit and change refresh the adapter with the query, so the list already matches
        /// the text before submit is pressed.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            selectReferalAdapter.Refresh(query);

            return true;
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            selectReferalAdapter.Refresh(newText);

            return true;
        }
    }
}
