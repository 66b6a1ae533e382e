/*
 * Lists pending referrals newest first, each with reject and SMS buttons, and handles both buttons
 * as their click listener. Rows are built as in the connected list: each phone becomes a device
 * contact or a placeholder named by the phone. Each button's Tag holds its row position, which
 * OnClick reads back. Reject asks for confirmation, then has ReferalActivity.instance remove the
 * referral and drops the row; SMS opens a messaging app with invitation text.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Gem.Rest;
using Gem.SQLite.BL;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gem.Droid
{
    public class ReferalsPendingListAdapter : BaseAdapter, View.IOnClickListener
    {
        /// <summary>
        /// Sorted newest first; reject removes entries, shifting later positions down.
        /// </summary>
        private List<ReferalContact> _pendingList;
        private Activity _activity;

        Android.App.AlertDialog.Builder builder;
        /// <summary>
        /// The most recent reject dialog; its cancel handler dismisses it.
        /// </summary>
        Android.App.AlertDialog alert;

        public ReferalsPendingListAdapter(Activity activity, List<ReferalItem> items)
        {
            _activity = activity;
            _pendingList = new List<ReferalContact>();
            foreach (var item in items)
            {
                Contact localContact = GemApp.Bootstrapper.Resolve<CacheUtils>().GetContactFromDevice(item.phone);
                if (localContact != null)
                    _pendingList.Add(new ReferalContact(localContact, item.phone, item.createdAt));
                else _pendingList.Add(new ReferalContact(new Contact { Nickname = item.phone }, item.phone, item.createdAt));
            }

            // order by date
            _pendingList = _pendingList.OrderByDescending(x => x.createdAt).ToList();

        }

        #region implemented abstract members of BaseAdapter

        public override int Count
        {
            get
            {
                return _pendingList.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return _pendingList[position].contact.Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View vi = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.ReferalListLayout, parent, false);

            var name = (TextView)vi.FindViewById(Resource.Id.Nickname);
            var IV_Chats_PIC = (ImageView)vi.FindViewById(Resource.Id.profileImageView);
            var phone = (TextView)vi.FindViewById(Resource.Id.Phone);
            var reject = (ImageView)vi.FindViewById(Resource.Id.rejectButton);
            var sms = (ImageView)vi.FindViewById(Resource.Id.smsButton);

            Contact contact = _pendingList[position].contact;
            name.Text = contact.Nickname;
            phone.Text = contact.Phone;

            // The photo comes from the device contact alone; a nonzero DbId means an address book
            // entry exists.
            if (contact.DbId != 0)
            {
                Android.Net.Uri contactUri = ContentUris.WithAppendedId(ContactsContract.Contacts.ContentUri, contact.DbId);
                Android.Net.Uri photoUri = Android.Net.Uri.WithAppendedPath(contactUri, ContactsContract.Contacts.Photo.ContentDirectory);

                IV_Chats_PIC.SetImageURI(photoUri);
            }
            else
                IV_Chats_PIC.SetImageResource(Resource.Drawable.default_user);

            // define button visibility
            reject.Visibility = ViewStates.Visible;
            // Rewritten on every bind because recycled rows move to new positions.
            reject.Tag = position;
            // The adapter listens to both buttons and tells them apart by view id.
            reject.SetOnClickListener(this);

            sms.Visibility = ViewStates.Visible;
            sms.Tag = position;
            sms.SetOnClickListener(this);

            return vi;
        }

        #endregion

        #region IOnClickListener implementation

        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.rejectButton:
                    // Built on ReferalActivity.instance, so that activity must be alive when a
                    // button is clicked.
                    Android.App.AlertDialog.Builder dialogBuilder = new Android.App.AlertDialog.Builder(ReferalActivity.instance,Resource.Style.AlertDialogCustom);
                    dialogBuilder.SetMessage(ReferalActivity.instance.Resources.GetString(Resource.String.referal_reject));
                    dialogBuilder.SetPositiveButton(ReferalActivity.instance.Resources.GetString(Resource.String.ok), (s, ee) =>
                    {
                        // The tag is read when OK is pressed; after removal the list rebinds and
                        // every button gets its new position.
                        int index = (int)v.Tag;
                        // The activity is told first, while the index still points at this
                        // contact.
                        ReferalActivity.instance.RemoveReferal(_pendingList[index].contact.Phone);
                        _pendingList.RemoveAt(index);
                        NotifyDataSetChanged();
                    });
                    dialogBuilder.SetNegativeButton(ReferalActivity.instance.Resources.GetString(Resource.String.cancel), (s, ee) =>
                    {
                        alert.Dismiss();
                        alert.SetView(null);
                    });
                    alert = dialogBuilder.Create();
                    alert.Show();

                    // Looks up the platform title divider by resource name and tints it red; with
                    // no such view the step is skipped.
                    int dividerId = alert.Context.Resources.GetIdentifier("android:id/titleDivider", null, null);
                    View divider = alert.FindViewById(dividerId);
                    if (divider != null)
                        divider.SetBackgroundColor(ReferalActivity.instance.Resources.GetColor(Resource.Color.red));

                    break;
                case Resource.Id.smsButton:
                    try
                    {
                        int index = (int)v.Tag;
                        string numb = _pendingList[index].contact.Phone;
                        // The number gets a plus prefix and is encoded, so phone 123 becomes
                        // smsto:%2B123.
                        var smsUri = Android.Net.Uri.Parse("smsto:" + Android.Net.Uri.Encode("+" + numb));

                        var smsIntent = new Intent(Intent.ActionSendto, smsUri);
                        // Uses the activity's invitation text when set, otherwise the
                        // inviteMessage string.
                        smsIntent.PutExtra("sms_body", ReferalActivity.instance.ReferalInvitationText ?? ReferalActivity.instance.Resources.GetString(Resource.String.inviteMessage));
                        ReferalActivity.instance.StartActivity(smsIntent);
                    }
                    catch(System.Exception ex)
                    {
                        // Any failure, such as no app handling ActionSendto, shows a short error
                        // toast.
                        Toast.MakeText(_activity, Resource.String.sms_sending_error, ToastLength.Short).Show();
                    }
                    break;
            }
        } 

        #endregion


    }
}
