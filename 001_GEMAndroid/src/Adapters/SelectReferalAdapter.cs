/*
 * Shows the device contact list for picking a referral, filtered by text through Refresh. Each row
 * shows the nickname and the address book photo when the contact has a device id, otherwise a
 * default image. Callers read the chosen row back with GetContact.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Gem.SQLite.BL;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace Gem.Droid
{
    public class SelectReferalAdapter : BaseAdapter
    {
        private Activity _activity;
        private string _username;
        private List<Contact> _selectReferalList = new List<Contact>();

        public bool[] checkedIndicatorList;

        public SelectReferalAdapter(Activity activity, string phone)
        {
            _activity = activity;

            // Starts with the full contact list; Refresh replaces it.
            _selectReferalList = GemApp.Bootstrapper.Resolve<CacheUtils>().GetContactList();
        }

        #region implemented abstract members of BaseAdapter
        public override int Count
        {
            get
            {
                return _selectReferalList.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public Contact GetContact(int position)
        {
            return _selectReferalList[position];
        }

        public override long GetItemId(int position)
        {
            // The row id is the contact's Id.
            return _selectReferalList[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View vi = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.ChatMessageListLayout, parent, false);

            TextView name = (TextView)vi.FindViewById(Resource.Id.TxtName);
            var IV_Chats_PIC = (ImageView)vi.FindViewById(Resource.Id.Img_flash);
            var checkBox = (CheckBox)vi.FindViewById(Resource.Id.checkBox);

            var contact = _selectReferalList[position];
            name.Text = contact.Nickname;

            if (contact.DbId != 0)
            {
                Android.Net.Uri contactUri = ContentUris.WithAppendedId(ContactsContract.Contacts.ContentUri, contact.DbId);
                Android.Net.Uri photoUri = Android.Net.Uri.WithAppendedPath(contactUri, ContactsContract.Contacts.Photo.ContentDirectory);

                IV_Chats_PIC.SetImageURI(photoUri);
            }
            else
                IV_Chats_PIC.SetImageResource(Resource.Drawable.default_user);

            // The row layout is shared with the invite list; the checkbox is hidden here.
            checkBox.Visibility = ViewStates.Gone;
            return vi;
        }


        /// <summary>
        /// Swaps in the filtered or full list and invalidates the view so every row rebinds;
        /// positions taken before the call no longer match.
        /// </summary>
        public void Refresh(string text)
        {
            // Text is upper-cased invariantly first, so "ann" is passed as "ANN"; null or empty
            // text restores the full list.
            if (!string.IsNullOrEmpty(text))
                _selectReferalList = GemApp.Bootstrapper.Resolve<CacheUtils>().GetFilteredContactList(text.ToUpperInvariant());
            else _selectReferalList = GemApp.Bootstrapper.Resolve<CacheUtils>().GetContactList();
            NotifyDataSetInvalidated();
        }


        #endregion
    }
}
