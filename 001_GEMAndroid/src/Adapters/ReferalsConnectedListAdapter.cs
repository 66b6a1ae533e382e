/*
 * Lists connected referrals newest first, showing nickname, phone and a photo. The constructor
 * resolves each referral phone to a device contact, or a placeholder Contact whose nickname is the
 * phone, then sorts by creation time. GetView looks the contact up as a GEM user to choose between
 * a remote avatar, the address book photo and a default image.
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
    public class ReferalsConnectedListAdapter : BaseAdapter
    {
        private Activity _activity;

        /// <summary>
        /// Replaced by the sorted copy at the end of the constructor; positions index that order.
        /// </summary>
        private List<ReferalContact> _connectedList = new List<ReferalContact>();

        public ReferalsConnectedListAdapter(Activity activity, List<ReferalItem> items)
        {
            _activity = activity;

            foreach (var item in items)
            {
                Contact localContact = GemApp.Bootstrapper.Resolve<CacheUtils>().GetContactFromDevice(item.phone);
                // Unknown numbers still get a row, labeled by the phone through the placeholder's
                // nickname.
                if (localContact != null)
                    _connectedList.Add(new ReferalContact(localContact, item.phone, item.createdAt));
                else _connectedList.Add(new ReferalContact(new Contact { Nickname = item.phone }, item.phone, item.createdAt));
            }

            // order by date
            _connectedList = _connectedList.OrderByDescending(x => x.createdAt).ToList();
        }

        #region implemented abstract members of BaseAdapter
        public override int Count
        {
            get
            {
                return _connectedList.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return _connectedList[position].contact.Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View vi = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.ReferalListLayout, parent, false);

            var name = (TextView)vi.FindViewById(Resource.Id.Nickname);
            var IV_Chats_PIC = (ImageView)vi.FindViewById(Resource.Id.profileImageView);
            var phone = (TextView)vi.FindViewById(Resource.Id.Phone);

            Contact localContact = _connectedList[position].contact;
            // The photo source depends on this GEM user record, not on the device contact.
            Contact gemUsers = GemApp.Bootstrapper.Resolve<CacheUtils>().GetGemUser(localContact.Phone);

            name.Text = localContact.Nickname;
            phone.Text = localContact.Phone;

            if (gemUsers != null && !string.IsNullOrEmpty(gemUsers.SmallPhotoUrl))
            {
                // Shows default_user until the remote avatar loads.
                UrlImageViewHelper.SetUrlDrawable(IV_Chats_PIC,
                    GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(gemUsers.SmallPhotoUrl),
                    Resource.Drawable.default_user);
            }
            else
            {
                // Uses the GEM user's DbId; with no GEM user or a zero DbId the default image is
                // shown.
                if (gemUsers != null && gemUsers.DbId != 0)
                {
                    Android.Net.Uri contactUri = ContentUris.WithAppendedId(ContactsContract.Contacts.ContentUri, gemUsers.DbId);
                    Android.Net.Uri photoUri = Android.Net.Uri.WithAppendedPath(contactUri, ContactsContract.Contacts.Photo.ContentDirectory);

                    IV_Chats_PIC.SetImageURI(photoUri);
                }
                else
                    IV_Chats_PIC.SetImageResource(Resource.Drawable.default_user);
            }

            return vi;
        }

        #endregion

    }
}
