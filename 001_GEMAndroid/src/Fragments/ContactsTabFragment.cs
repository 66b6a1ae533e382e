/*
 * Contacts tab. The adapter is created with the cached user name. OnCreateView wires two filter
 * buttons (all, Gem), a search box and an add-contact button. A filter click recolors both
 * buttons, clears the search, stores the filter and refreshes the adapter. Typing refreshes with
 * the stored filter. SelectedFilter is static, so the chosen filter survives recreation of the
 * fragment and is restored by simulating a click. Tapping a contact opens ContactDetailsActivity
 * with that contact's phone.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using static Gem.SQLite.BL.Enums;
using Gem.SQLite.BL;
using Gem.SQLite.BL.Managers;
using Flurry.Analytics;


namespace Gem.Droid
{
    public class ContactsTabFragment : BaseFragment
    {
        public static ListView lvContacts;
        /// <summary>
        /// Static with a Gem default, so the last chosen filter carries over to later instances of
        /// this fragment.
        /// </summary>
        public static FilterType SelectedFilter = FilterType.Gem;
        public static ContactsAdapter contactsAdapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            contactsAdapter = new ContactsAdapter(Activity, GemApp.Bootstrapper.Resolve<CacheUtils>().UserName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            FlurryAgent.LogEvent("Contacts tab");

            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("Contacts tab");

            View view = inflater.Inflate(Resource.Layout.FragmentContactsTab, container, false);

            lvContacts = view.FindViewById<ListView>(Resource.Id.lvContacts);

            TextView filterAllBtn = view.FindViewById<TextView>(Resource.Id.filterAllBtn);
            TextView filterGemBtn = view.FindViewById<TextView>(Resource.Id.filterGemBtn);

            Button ibAddContact = view.FindViewById<Button>(Resource.Id.btnAddContact);

            EditText etSeachContact = view.FindViewById<EditText>(Resource.Id.etSearchContact);

            filterAllBtn.Typeface = MediumFont;
            filterGemBtn.Typeface = MediumFont;
            etSeachContact.Typeface = MediumFont;

            filterAllBtn.Click += (sender, e) =>
            {
                filterAllBtn.SetTextColor(Resources.GetColor(Resource.Color.tealish));
                filterGemBtn.SetTextColor(Resources.GetColor(Resource.Color.greyish));

                // Setting Text raises TextChanged, whose handler refreshes with the filter still
                // at its old value. The explicit Refresh below runs after SelectedFilter is
                // updated, so the last refresh uses the new filter.
                etSeachContact.Text = string.Empty;

                SelectedFilter = FilterType.None;

                contactsAdapter.Refresh(SelectedFilter, etSeachContact.Text);

            };

            filterGemBtn.Click += (sender, e) =>
            {
                filterAllBtn.SetTextColor(Resources.GetColor(Resource.Color.greyish));
                filterGemBtn.SetTextColor(Resources.GetColor(Resource.Color.tealish));

                etSeachContact.Text = string.Empty;

                SelectedFilter = FilterType.Gem;

                contactsAdapter.Refresh(SelectedFilter, etSeachContact.Text);
            };

            etSeachContact.TextChanged += (sender, e) =>
            {
                contactsAdapter.Refresh(SelectedFilter, etSeachContact.Text);
            };

            // Initial load. The PerformClick below refreshes again and also sets the button colors
            // for the stored filter.
            contactsAdapter.Refresh(SelectedFilter, etSeachContact.Text);

            // Restores the highlight by simulating a click on the matching button. A FilterType
            // other than Gem or None leaves the colors as laid out.
            switch (SelectedFilter)
            {
                case FilterType.Gem:
                    filterGemBtn.PerformClick();
                    break;
                case FilterType.None:
                    filterAllBtn.PerformClick();
                    break;
            }

            ibAddContact.Click += (s, e) =>
            {
                // Asks the contacts app to show or create a contact for an empty tel URI; the
                // FORCE_CREATE extra asks for the create screen directly.
                var intent = new Intent("com.android.contacts.action.SHOW_OR_CREATE_CONTACT", Android.Net.Uri.Parse("tel: "));
                intent.PutExtra("com.android.contacts.action.FORCE_CREATE", true);
                StartActivity(intent);
            };

            TextView EmptyText = view.FindViewById<TextView>(Resource.Id.tvContacts);
            EmptyText.Typeface = MediumFont;

            lvContacts.EmptyView = EmptyText;
            lvContacts.Adapter = contactsAdapter;
            lvContacts.ItemClick += OnContactItemClick;

            return view;
        }

        void OnContactItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var intent = new Intent(Activity, typeof(ContactDetailsActivity));

            intent.PutExtra(GemConstants.ReceiverPhoneNumber, contactsAdapter.GetContactPhone(e.Position));

            // Opens the details screen without a transition animation.
            intent.AddFlags(ActivityFlags.NoAnimation);

            StartActivity(intent);
        }

        /// <summary>
        /// Same inclusive visible-range test as the history tab; lvContacts must already be set by
        /// OnCreateView.
        /// </summary>
        public static bool ContactPositionVisible(int position)
        {
            return lvContacts.FirstVisiblePosition <= position &&
                position <= lvContacts.LastVisiblePosition;
        }
    }
}
