/*
 * Adapter for the contacts list, backed by a static _contactList that the constructor fills with
 * the device's Gem contacts. Refresh(filter, searchText) rebuilds that list on the UI thread.
 * FilterType.None loads all or search-filtered contacts from CacheUtils, while FilterType.Gem
 * takes the device Gem contacts minus the signed-in user and can narrow them by nickname. GetView
 * recycles rows through ContactViewHolder and looks up the Gem user for each phone, which sets the
 * avatar source, the online dot and the Gem badge. ImageReceiver applies an avatar only while its
 * row is visible.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Views;
using Gem.SQLite.BL;
using System.Linq;
using Android.Graphics;
using Android.Net;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Content;
using static Gem.SQLite.BL.Enums;

namespace Gem.Droid
{            
    public class ContactsAdapter : BaseAdapter
    {
        public delegate void BookmarkChangeHandler(object sender, EventArgs data);

        private Activity _activity;
        /// <summary>
        /// Static, so every adapter instance and the rest of the app share one list; each Refresh
        /// replaces it.
        /// </summary>
        public static List<Contact> _contactList = new List<Contact>(); 
        private string username;
        public ContactsAdapter (Activity activity, string userName)
        {                      
            _activity = activity;
            username = userName;
            // Starts on the Gem filter with no search text; the load is posted to the UI thread.
            Refresh(FilterType.Gem, null);
        }

        public Typeface BoldFont {
            get{                
                return Typeface.CreateFromAsset(Android.App.Application.Context.Assets, GemConstants.BoldFont);
            }
        }

        public Typeface MediumFont {
            get{               
                return Typeface.CreateFromAsset(Android.App.Application.Context.Assets, GemConstants.MediumFont);
            }
        }

        public override int Count {
            get { 
                return _contactList.Count; 
            }
        }

        public override Java.Lang.Object GetItem (int position)
        {
            return null;
        }

        public override long GetItemId (int position)
        {
            return _contactList [position].Id;
        }

        public string GetContactPhone (int position)
        {
            return _contactList [position].Phone;
        }

        public string GetReceiverName (int position)
        {
            return _contactList [position].Phone;
        }

        private class ContactViewHolder : Java.Lang.Object 
        {           
            public TextView contactName {
                get;
                set;
            }

            public ImageView contactImage {
                get;
                set;
            }

            public ImageView circleImage {
                get;
                set;
            }

            public ImageView gemImage {
                get;
                set;
            }
        }

        /// <summary>
        /// True when any contact's phone contains phone as a substring; for example, "1234" matches
        /// a stored "5551234".
        /// </summary>
        public bool CheckIfExist(string phone)
        {
            var phoneList = _contactList.Where(x => x.Phone.Contains(phone)).ToList();            
            return phoneList.Count > 0;
        }

        public override View GetView (int position, View convertView, ViewGroup parent)
        {                                
            ContactViewHolder holder = null;
            View view = convertView;
            if (view != null) 
                holder = view.Tag as ContactViewHolder;

            if (holder == null) {
                holder = new ContactViewHolder ();
                view = _activity.LayoutInflater.Inflate (Resource.Layout.ContactTemplate, parent, false);
                holder.contactName = view.FindViewById<TextView>(Resource.Id.tvContactName);
                holder.contactImage = view.FindViewById<ImageView> (Resource.Id.ivContact);
                holder.gemImage = view.FindViewById<ImageView>(Resource.Id.ivMyGem);
                holder.circleImage = view.FindViewById<ImageView>(Resource.Id.circle);

                holder.contactName.Typeface = MediumFont;
                view.Tag = holder;
            }

            var model = _contactList [position];
            holder.contactName.Text = model.Nickname;
            // The Gem user matched by phone drives the avatar, the online dot and the badge; when
            // it is null, the dot and badge are hidden.
            var contact = GemApp.Bootstrapper.Resolve<CacheUtils>().GetGemUserFromPhones(model.Phone);
            // Avatar priority: remote small photo URL, then device contact photo by DbId, then the
            // silhouette.
            if(contact != null && !string.IsNullOrEmpty(contact.SmallPhotoUrl)){                
                UrlImageViewHelper.SetUrlDrawable(holder.contactImage, GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(contact.SmallPhotoUrl), Resource.Drawable.silhouette2, UrlImageViewHelper.CACHE_DURATION_ONE_DAY, new ImageReceiver (), position);
            }else if(model.DbId != 0){            
                var uri = ContentUris.WithAppendedId (ContactsContract.Contacts.ContentUri, model.DbId);         
                var contactUri = Android.Net.Uri.WithAppendedPath (uri, ContactsContract.Contacts.Photo.ContentDirectory);
                holder.contactImage.SetImageURI(contactUri);
            }else {
                holder.contactImage.SetImageResource(Resource.Drawable.silhouette2);
            }

            if(contact != null && contact.IsOnline){
                holder.circleImage.SetImageResource(Resource.Drawable.circleOnline);
            }else{
                holder.circleImage.SetImageResource(Resource.Drawable.circleOffline);
            }
            // Invisible rather than Gone keeps the row layout the same whether or not a Gem user
            // matched.
            if(contact != null)
            {
                holder.gemImage.Visibility = ViewStates.Visible;    
                holder.circleImage.Visibility = ViewStates.Visible;     
            }
            else
            {                
                holder.gemImage.Visibility = ViewStates.Invisible;   
                holder.circleImage.Visibility = ViewStates.Invisible;    
            }
            return view;
        }

        /// <summary>
        /// Runs on the UI thread so the list swap and NotifyDataSetChanged happen together; other
        /// FilterType values keep the current list but still notify.
        /// </summary>
        public void Refresh(FilterType filter, string searchText = null)
        {
            _activity.RunOnUiThread(()=>{
                switch(filter){
                    case FilterType.None:
                        if (!string.IsNullOrEmpty (searchText)) {
                            // The search text is upper-cased before it is passed to the cached
                            // filtered query.
                            _contactList = GemApp.Bootstrapper.Resolve<CacheUtils>().GetFilteredContactList (searchText.ToUpperInvariant ());
                        } else {
                            _contactList = GemApp.Bootstrapper.Resolve<CacheUtils>().GetContactList ();
                        }
                        break;
                    case FilterType.Gem:
                        _contactList = GemApp.Bootstrapper.Resolve<CacheUtils>().MyGemContactsFromDevice;
                        // Entries whose Phone equals the signed-in user name are removed, so users
                        // do not see themselves.
                        _contactList.RemoveAll(x=>x.Phone == username);
                        if (!string.IsNullOrEmpty (searchText)) {
                            // Case-insensitive substring match on the nickname; contacts with no
                            // nickname are dropped.
                            _contactList = _contactList
                                .Where (x => !string.IsNullOrEmpty (x.Nickname)
                                && x.Nickname.ToUpperInvariant ().Contains (searchText.ToUpperInvariant ())).ToList ();
                        }
                        break;
                    default:
                        break;
                }
                
                NotifyDataSetChanged();
            });

        }

        public void Refresh()
        {       
            NotifyDataSetChanged();
        }

        public class ImageReceiver : IUrlImageViewCallback
        {
            /// <summary>
            /// Applies the loaded drawable only while the position is still visible, then redraws
            /// the shared adapter held by ContactsTabFragment.
            /// </summary>
            void IUrlImageViewCallback.OnLoaded (ImageView imageView, Android.Graphics.Drawables.Drawable loadedDrawable, string url, bool loadedFromCache, int position)
            {
                if(ContactsTabFragment.ContactPositionVisible(position)) {
                    imageView.SetImageDrawable (loadedDrawable);  
                    ContactsTabFragment.contactsAdapter.NotifyDataSetChanged();
                }
            }
        }

    }

 
}
