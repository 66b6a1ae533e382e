/*
 * Shows the user's custom emoticons in a grid and sends a tapped one as an emoticon message. The
 * adapter is first filled from the local database so the grid has content at once; a background
 * task then reconciles the database with the server list, and a continuation on the UI scheduler
 * reloads the adapter from the database. The last grid position opens CameraActivity to create a
 * new emoticon, and a context menu deletes one locally and on the server.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using Gem.SQLite.BL.Managers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gem.Droid
{
    public class EmoticonTabFragment : Fragment
    {
        GridView gvEmoticons;
        private EmoticonsAdapter adapter;
        public ChatActivity Instance
        {
            get { return Activity as ChatActivity; }
        }
        public EmoticonTabFragment() {
            
        }

        public static EmoticonTabFragment NewInstance()
        {
            return new EmoticonTabFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Filled from the cached database paths before the server sync below can change them.
            adapter = new EmoticonsAdapter(Activity, DBManager._repository.GetEmoticons().Select(x => x.Path).ToList());

            UpdateEmoticon();

            
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.A_EmoticonTabFragment, container, false);

            gvEmoticons = view.FindViewById<GridView>(Resource.Id.gvEmoticons);
            gvEmoticons.Adapter = adapter;
            RegisterForContextMenu(gvEmoticons);
            gvEmoticons.ItemClick += (sender, args) =>
                {
                    // The last position acts as the entry for adding an emoticon; the activity's
                    // result comes back under EmoticonId.
                    if (args.Position == (gvEmoticons.Adapter.Count - 1))
                    {
                        var intent = new Intent(Activity, typeof(CameraActivity));
                        // NoHistory keeps the camera screen out of the back stack once the user
                        // leaves it.
                        intent.AddFlags(ActivityFlags.NoHistory);
                        Instance.StartActivityForResult(intent, ChatActivity.EmoticonId);
                    }
                    else
                    {
                        var image = adapter.GetItemAt(args.Position);
                        var message = new MessageClass { Type = MessageType.Emoticons, Image = image };
                        if (Instance.ChatType == ChatType.Chat)
                        {
                            Instance.SendMessage(message);
                        }
                        else
                        {
                            Instance.SendGroupMessage(message);
                        }
                    }
                };

            return view;
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            var adapterInfo = (AdapterView.AdapterContextMenuInfo)menuInfo;
            if (adapterInfo.Id == 1) {
                menu.SetHeaderTitle(string.Empty);
                menu.Add(0, 0, 0, Resources.GetString(Resource.String.delete));
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            var adapterInfo = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            // Only menu item 0 deletes, and never at the last position; the item leaves the
            // adapter first, then the database, and the server call runs on a background thread.
            // Returning true marks the selection as handled in every case.
            if (item.ItemId == 0 && adapterInfo.Position != adapter.Count - 1)
            {
                var urlToDelete = adapter.DeleteItem(adapterInfo.Position);
                DBManager._repository.DeleteEmoticon(urlToDelete);
                Task.Run(() => {GemApp.Bootstrapper.Resolve<RestUtils>().DeleteEmoticon(urlToDelete, Instance.Token); });
            }
            return true;
        }


       
        /// <summary>
        /// Sync rule: paths in the database but not on the server are deleted, and server paths not
        /// in the database are added. Example: database {a, b}, server {b, c} deletes a and adds c,
        /// leaving {b, c}. A null server list skips the sync.
        /// </summary>
        private void UpdateEmoticon() {
            Task.Run(() => {
                var emoticonFromDB = DBManager._repository.GetEmoticons().ToList();
                var emoticonUrlsFromAPI = GemApp.Bootstrapper.Resolve<RestUtils>().ListEmoticons(Instance.Token);
                if (emoticonUrlsFromAPI != null && emoticonFromDB != null && emoticonUrlsFromAPI != null ) {
                    var repo = DBManager._repository;

                    List<Emoticon> oldInDevice = emoticonFromDB.Where(it => !emoticonUrlsFromAPI.Contains(it.Path)).ToList();
                    List<Emoticon> newInServer = emoticonUrlsFromAPI.Where(path => emoticonFromDB.All(it => it.Path != path)).Select(it => new Emoticon { Path = it }).ToList();
                    oldInDevice.ForEach(repo.DeleteEmoticon);
                    newInServer.ForEach(repo.AddEmoticon);
                }
            }).ContinueWith(task =>
                {
                    // Runs after the sync task whether or not it succeeded, on the UI scheduler
                    // because it touches the adapter; reloading from the database shows the cached
                    // list when the sync changed nothing.
                    var emoticons = DBManager._repository.GetEmoticons().ToList();
                    adapter.SetRange(emoticons.Select(x => x.Path).ToList());

               }, Utils.UIScheduler);   
        }

        /// <summary>
        /// Only the grid is updated; this method does not write the url to the database.
        /// </summary>
        public void AddEmoticon(string url) {
            adapter.AddItem(url);
        }
    }
}
