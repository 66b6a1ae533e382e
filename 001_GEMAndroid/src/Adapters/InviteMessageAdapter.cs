/*
 * Builds a checkable list of the user's GEM contacts for a group chat, minus the phones in an
 * ignore list and the user's own number. A bool array indexed like the contact list records which
 * rows are checked; callers flip its entries and read the selection back through
 * GetSelectedPhonesList. Each row shows the nickname and a photo taken from the GEM avatar URL,
 * else the device contact photo, else a default image.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Gem.SQLite.BL;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gem.Droid
{
    public class InviteMessageAdapter : BaseAdapter
    {
        /// <summary>
        /// Every position argument indexes this list.
        /// </summary>
        List<Contact> _inviteList;
        Activity _activity;
        /// <summary>
        /// Same indexes as _inviteList; its size is fixed at construction.
        /// </summary>
        public bool[] checkedIndicatorList;

        /// <summary>
        /// Callback for the async avatar load; it applies the image only while InitiateGroupMessage
        /// reports that position as visible, so a recycled row does not show another contact's
        /// photo, then redraws the shared adapter.
        /// </summary>
        public class ImageReceiver : IUrlImageViewCallback
        {
            public ImageReceiver()
            {
            }

            void IUrlImageViewCallback.OnLoaded(ImageView imageView, Drawable loadedDrawable, string url, bool loadedFromCache, int position)
            {
                if (InitiateGroupMessage.ContactsPositionVisible(position))
                {
                    imageView.SetImageDrawable(loadedDrawable);
                    InitiateGroupMessage.inviteMessageAdapter.NotifyDataSetChanged();
                }
            }
        }

        public InviteMessageAdapter(Activity activity, string phone, string ignoreList)
        {
            _activity = activity;

            FillContacts(ignoreList);

            // Sized after filtering so its indexes match the filtered list.
            checkedIndicatorList = new bool[_inviteList.Count];

            // Preselects the contact with the given phone unless it is the user's own; First
            // throws if that phone is not in the filtered list.
            if(phone != null && phone != GemApp.Bootstrapper.Resolve<CacheUtils>().UserName)
                checkedIndicatorList[_inviteList.IndexOf(_inviteList.First(x => x.Phone == phone))] = true;
        }

        void FillContacts(string ignoreList)
        {
            // pick only GEM users
            _inviteList = GemApp.Bootstrapper.Resolve<CacheUtils>().MyGemContactsFromDevice.ToList();
            if (!string.IsNullOrEmpty(ignoreList))
            {
                // The ignore list is semicolon-separated, e.g. "111;222" removes contacts whose
                // Phone is exactly 111 or 222.
                _inviteList.RemoveAll(x => ignoreList.Split(';').Contains(x.Phone));
            }

            // The user's own number is left out of the rows; GetSelectedPhonesList can append it.
            _inviteList.RemoveAll(x => x.Phone == GemApp.Bootstrapper.Resolve<CacheUtils>().UserName);
        }

        public override int Count
        {
            get { return _inviteList.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public string GetNickname(int position)
        {
            return _inviteList[position].Nickname;
        }

        public Contact GetContact(int position)
        {
            return _inviteList[position];
        }

        public override long GetItemId(int position)
        {
            return _inviteList[position].Id;
        }

        /// <summary>
        /// Collects phones of checked rows in list order; with rows 0 and 2 checked and addOwn set,
        /// the result is phone0, phone2, then the user's own number.
        /// </summary>
        public List<string> GetSelectedPhonesList(bool addOwn)
        {
            var numberList = new List<string>();

            for (int position = 0; position < _inviteList.Count; position++)
            {
                if (checkedIndicatorList[position])
                {
                    numberList.Add(_inviteList[position].Phone);
                }
            }

            if (addOwn)
                numberList.Add(GemApp.Bootstrapper.Resolve<CacheUtils>().UserName);

            return numberList;
        }

        public string GetGroupChatName(string userName)
        {
            // The suffix is 12 digits of local time (month, day, two-digit year, hours, minutes,
            // seconds), so names made in the same second by the same user match.
            return userName + "_" + DateTime.Now.ToString("MMddyyHHmmss");
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View vi = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.ChatMessageListLayout, parent, false);

            TextView name = (TextView) vi.FindViewById(Resource.Id.TxtName);
            var IV_Chats_PIC = (ImageView) vi.FindViewById(Resource.Id.Img_flash);
            var checkBox = (CheckBox) vi.FindViewById(Resource.Id.checkBox);

            var contact = _inviteList[position];

            name.Text = contact.Nickname;
            // The contact is looked up again by phone among GEM users to find a photo URL.
            var gemContact = GemApp.Bootstrapper.Resolve<CacheUtils>().GetGemUserFromPhones(contact.Phone);
            if (gemContact != null && !string.IsNullOrEmpty(gemContact.SmallPhotoUrl))
            {
                // One-day cache, default_user shown until the image arrives; the position lets
                // ImageReceiver check the row is still on screen.
                UrlImageViewHelper.SetUrlDrawable(IV_Chats_PIC,
                    GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(gemContact.SmallPhotoUrl),
                    Resource.Drawable.default_user,
                    UrlImageViewHelper.CACHE_DURATION_ONE_DAY,
                    new ImageReceiver(),
                    position);
            }
            else
            {
                // A nonzero DbId means an address book entry exists, so its photo comes from the
                // Contacts provider.
                if (contact.DbId != 0)
                {
                    Android.Net.Uri contactUri = ContentUris.WithAppendedId(ContactsContract.Contacts.ContentUri, contact.DbId);
                    Android.Net.Uri photoUri = Android.Net.Uri.WithAppendedPath(contactUri, ContactsContract.Contacts.Photo.ContentDirectory);

                    IV_Chats_PIC.SetImageURI(photoUri);
                }
                else
                    IV_Chats_PIC.SetImageResource(Resource.Drawable.default_user);
            }

            // Set in both branches because a recycled row keeps its previous checkbox state.
            if (checkedIndicatorList[position])
            {
                checkBox.Checked = true;
            }
            else
            {
                checkBox.Checked = false;
            }
            
            return vi;
        }
    }
}
