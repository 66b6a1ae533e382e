/*
 * Chat-history tab. OnCreate builds the adapter from the cached history list, and OnCreateView
 * binds it to the list view with an empty-state text. Tapping a row opens ChatActivity for that
 * row's receiver. A long press shows a context menu built from a string array, and item 0 deletes
 * that chat's stored messages and blanks its history entry. The adapter and list view are static,
 * so other code can reach them and ask whether a row is on screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Flurry.Analytics;
using Gem.SQLite.BL;
using Gem.SQLite.BL.Managers;

namespace Gem.Droid
{
    public class ChatHistoryTabFragment : BaseFragment
    {
        /// <summary>
        /// Static fields are shared by all instances; each new fragment overwrites them with its
        /// own adapter and list.
        /// </summary>
        public static ChatHistoryAdapter chatHistoryAdapter;
        public static ListView chatHistoryList;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            chatHistoryAdapter = new ChatHistoryAdapter(Activity, GemApp.Bootstrapper.Resolve<CacheUtils>().GetChatHistoryList());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            FlurryAgent.LogEvent("Chat tab");

            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("Chat tab");

            View view = inflater.Inflate(Resource.Layout.FragmentChatHistory, container, false);

            chatHistoryList = view.FindViewById<ListView>(Resource.Id.lvChats);
            TextView emptyChat = view.FindViewById<TextView>(Resource.Id.tvEmptyMessage);
            chatHistoryList.EmptyView = emptyChat;

            chatHistoryList.Adapter = chatHistoryAdapter;
            chatHistoryList.ItemClick += OnChatHistoryItemClick;

            RegisterForContextMenu(chatHistoryList);

            return view;
        }

        private void OnChatHistoryItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var intent = new Intent(Activity, typeof(ChatActivity));
            intent.PutExtra(GemConstants.ReceiverPhoneNumber, chatHistoryAdapter.GetReceiverName(e.Position));
            StartActivity(intent);
        }

        /// <summary>
        /// Inclusive range test. With first visible 3 and last visible 9, position 5 gives true and
        /// 10 gives false. chatHistoryList must already be set by OnCreateView.
        /// </summary>
        public static bool HistoryPositionVisible(int position)
        {
            return chatHistoryList.FirstVisiblePosition <= position &&
                position <= chatHistoryList.LastVisiblePosition;
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            if (v.Id == Resource.Id.lvChats)
            {
                var info = (AdapterView.AdapterContextMenuInfo)menuInfo;
                menu.SetHeaderTitle(string.Empty);

                var menuItems = Resources.GetStringArray(Resource.Array.ChatHistoryMenu);
                // Each item id equals its array index, so id 0 is the first string of
                // ChatHistoryMenu; OnContextItemSelected relies on that.
                for (int i = 0; i < menuItems.Length; i++)
                {
                    menu.Add(0, i, i, menuItems[i]);
                }
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;

            // Only id 0 acts. Any other id falls through and is still reported as handled.
            if (item.ItemId == 0)
            {
                // The chat table is deleted, but the history entry is reset rather than removed:
                // minimum date, empty text and zero unseen count. It is saved back and the list UI
                // is refreshed, so the row stays with no preview.
                DBManager._repository.DeleteChatTable(chatHistoryAdapter.GetReceiverName(info.Position));
                History historyItem = GemApp.Bootstrapper.Resolve<CacheUtils>().GetHistoryListItem(chatHistoryAdapter.GetReceiverName(info.Position));
                historyItem.LastMessageDate = DateTime.MinValue;
                historyItem.LastMessageText = "";
                historyItem.UnseenMessageCount = 0;
                GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateHistoryItem(historyItem);
                GemApp.Bootstrapper.Resolve<CacheUtils>().UpdateChatHistoryListUI();
            }

            // Returns true for every item, so the selection is always treated as consumed here.
            return true;
        }
    }
}
