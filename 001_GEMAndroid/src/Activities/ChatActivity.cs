/*
 * Runs one chat screen, either one-to-one or group as ChatType says. It pages the conversation out
 * of the local chat table into the shared DiscussArrayAdapter, and sends typed text, stickers,
 * pictures, files and voice recordings through JabberMessageQueue. Each outgoing message is added
 * to the list with status Sending before delivery completes. OnCreate finds the views, builds the
 * sticker, emoticon, actions and voice tab fragments and wires the input handlers. OnResume
 * rebuilds the adapter, drops expired secured messages and calls SubscribeJabber(true); OnPause
 * and OnBackPressed call SubscribeJabber(false). Received messages, status changes and errors
 * reach the screen through MessageReceiveChanged, UpdateMessage and ErrorChanged, and the static
 * Instance, handler and adapter fields are reassigned in OnCreate and OnResume.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using Gem.SQLite.BL.Managers;
using Gem.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jabber.Net;
using System.ComponentModel;
using Android.Provider;
using Gem.Rest;
using System.IO;
using Android.Graphics;
using Gem.Core;
using Android.Util;
using Flurry.Analytics;
using BL = Gem.SQLite.BL;
using Uri = Android.Net.Uri;

namespace Gem.Droid
{
    /// <summary>
    /// Locked to portrait. The declared parent activity is DashboardActivity, but the action bar's
    /// Home item is handled in OnOptionsItemSelected, which routes it through OnBackPressed.
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation   = ScreenOrientation.Portrait, Theme = "@style/Theme.Gem", ParentActivity = typeof(DashboardActivity))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "Gem.Droid.DashboardActivity")]
    public class ChatActivity : BaseFragmentActivity, ITextWatcher, AbsListView.IOnScrollListener, View.IOnTouchListener
    {
        private const string TAG = "GEM.ChatActivity";

        /// <summary>
        /// Resolved in OnCreate. Its MessageReceived and Error events are attached only between
        /// SubscribeJabber(true) and SubscribeJabber(false).
        /// </summary>
        private Gem.Jabber.JabberWrapper _jabberWrapper;

        /// <summary>
        /// Request codes compared against requestCode in OnActivityResult. Of these, only
        /// SettingsId is passed to StartActivityForResult inside this class.
        /// </summary>
        public static readonly int PickImageId = 1000;

        public static readonly int GifId = 1;

        public static readonly int FileId = 2;

        public static readonly int SettingsId = 3;
        
        public static readonly int EmoticonId = 44;

        /// <summary>
        /// Created in OnCreate on the UI thread, so the runnables posted to it run there: the
        /// delayed seen-marking, the composing label timeout and the error toasts.
        /// </summary>
        public static Handler handler;

        /// <summary>
        /// Set in OnCreate to the latest instance and used as the Context for toasts, resources and
        /// the contacts batch.
        /// </summary>
        public static ChatActivity Instance;

        /// <summary>
        /// Has no initializer, so it holds the default value 0, which is the request code the
        /// camera branch of OnActivityResult matches.
        /// </summary>
        public static readonly int CameraImageId;

        /// <summary>
        /// Static holder for camera output. CreateDirectoryForPictures fills _dir, the camera
        /// branch of OnActivityResult decodes _file, and SetMainTabControls resets bitmap to null.
        /// </summary>
        public static class App
        {
            public static Java.IO.File _file;

            public static Java.IO.File _dir;

            public static Bitmap bitmap;
        }

        /// <summary>
        /// Held by each composing-notification thread for its whole send-and-sleep span, so such
        /// threads run one after another.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Server profile of the other party, from the cache or fetched over REST by
        /// LoadProfilesData; its photo becomes the left-hand avatar.
        /// </summary>
        private Contact receiverGemUser;

        /// <summary>
        /// Matching entry in the device address book, if any. While it is null in a one-to-one
        /// chat, the add-contact menu item is shown.
        /// </summary>
        private Contact receiverUserFromContact;

        public Contact userMine;

        /// <summary>
        /// Cached history entry for this chat, keyed by receiverName. It supplies ChatType, the
        /// background id and the unseen count, and AddChatMessage re-reads it after every message
        /// it adds.
        /// </summary>
        private History history;

        /// <summary>
        /// When non-null, AddContact compresses it and stores it as the new contact's photo.
        /// </summary>
        private Bitmap image;

        /// <summary>
        /// Decides the visibility of menu item 0 in OnCreateOptionsMenu. Change it together with
        /// InvalidateOptionsMenu so the menu is rebuilt.
        /// </summary>
        private bool menuVisibility;

        /// <summary>
        /// True while the voice tab is open. It changes what the send button does when the text box
        /// is empty.
        /// </summary>
        private bool sendingVoice;

        /// <summary>
        /// Text that the emoticon-deletion logic in OnTextChanged last wrote. A deletion callback
        /// that finds the same text skips the search.
        /// </summary>
        private string etString;

        /// <summary>
        /// Chat or group. It chooses between the one-to-one and group send paths, the action bar
        /// title and whether composing notices are sent.
        /// </summary>
        public ChatType ChatType;

        public int gifPosition;

        /// <summary>
        /// Static and replaced by a new adapter on every OnResume. Code that can run before the
        /// first OnResume checks it for null.
        /// </summary>
        public static DiscussArrayAdapter adapter;

        private ListView lvChat;

        public EditText etMessage;

        private TextView tvComposing;

        private TextView tvNewMessages;

        private ImageView ivSendMessage;

        private ImageView ivOpenSmileTab;

        private ImageView ivOpenActionsTab;

        private ImageView chatBackground;

        private LinearLayout llTabs;

        private LinearLayout llBackspace;

        private LinearLayout llTabContent;

        private LinearLayout llMainTabBottomPanel;

        private ActionsTabFragment actionsTabFragment;

        private VoiceTabFragment voiceTabFragment;

        /// <summary>
        /// Last fragment shown through ShowFragment. The next ShowFragment hides it, so only one
        /// panel fragment is shown through it at a time.
        /// </summary>
        private Android.Support.V4.App.Fragment mCurrentFragment;

        private EmoticonTabFragment emoticonTabFragment;

        private Stack<Android.Support.V4.App.Fragment> mStackFragments;

        /// <summary>
        /// Sub-tab strip in display order: the animation tab, then static sticker packs, then
        /// animated sticker packs, then emoticons. The smile button opens index 0.
        /// </summary>
        private List<TabContainerItem> TabsList;

        /// <summary>
        /// Main bottom tab selected last. SetMainTab compares the requested tab with this value
        /// before overwriting it.
        /// </summary>
        private ChatTabType currentTab;

        private SwipeRefreshLayout mSwipeRefreshLayout;

        private JabberMessageQueue _messageQueue;

        /// <summary>
        /// Conversation key taken from the intent's ReceiverPhoneNumber extra. It names the chat
        /// table and history entry, and incoming messages are matched against it by Owner or
        /// GroupChat.
        /// </summary>
        public string receiverName;

        /// <summary>
        /// True while a composing-notification thread is sleeping, which suppresses further notices
        /// from text changes.
        /// </summary>
        private bool sendFlag;

        /// <summary>
        /// Reset in OnResume. The first time the list reaches its bottom afterwards, the messages
        /// are marked seen once.
        /// </summary>
        private bool allMessageSeenFlag;

        /// <summary>
        /// Secure mode toggled by the lock icon. Text sent while it is on is typed Secured, carries
        /// the timer in Par1 and gets an expiry in Validity.
        /// </summary>
        private bool isSecuredMessage;

        private bool notOnBottom;

        /// <summary>
        /// Chosen from the ChatSecureTimerValues array. SendMessage adds it to DateTime.Now as
        /// seconds to form Validity, so the default gives an expiry 10000 seconds ahead.
        /// </summary>
        private int secureMessageTimer = 10000;

        /// <summary>
        /// Number of rows loaded or added so far, passed as the second argument of GetChatHistory
        /// so the next page follows the rows already shown. Example: after the first page of 10 it
        /// is 10, and a refresh asks for the page after those.
        /// </summary>
        private int lastRowId;

        /// <summary>
        /// Row count saved in OnSaveInstanceState. When non-zero, OnResume loads that many rows
        /// instead of one page, so the list comes back as long as it was.
        /// </summary>
        private int lastSeenRowId;

        /// <summary>
        /// First visible list position saved in OnSaveInstanceState. OnResume restores the
        /// selection to it when lastSeenRowId is non-zero.
        /// </summary>
        private int lastSeenRowListId;

        /// <summary>
        /// Page size for both the initial load and each pull-to-refresh.
        /// </summary>
        private int portionCount = 10;

        /// <summary>
        /// Encoded message passed in the intent. OnResume sends it once and then sets it to null so
        /// a later resume does not send it again.
        /// </summary>
        private string ResendText;

        private AlertDialog alert;

        public ChatActivity()
        {

        }

        /// <summary>
        /// Looks up the views, so it must run after SetContentView; OnCreate calls it before
        /// anything that touches these fields.
        /// </summary>
        public void InitializeControls()
        {
            ivSendMessage = FindViewById<ImageView>(Resource.Id.ivSendMessage);
            etMessage = FindViewById<EditText>(Resource.Id.etMessage);
            tvComposing = FindViewById<TextView>(Resource.Id.tvComposing);
            tvNewMessages = FindViewById<TextView>(Resource.Id.tvNewMessages);
            llTabs = FindViewById<LinearLayout>(Resource.Id.llTabs);
            ivOpenActionsTab = FindViewById<ImageView>(Resource.Id.ivOpenActionsTab);
            ivOpenSmileTab = FindViewById<ImageView>(Resource.Id.ivOpenSmileTab);
            chatBackground = FindViewById<ImageView>(Resource.Id.chatBackground);
            llBackspace = FindViewById<LinearLayout>(Resource.Id.llBackspace);
            llMainTabBottomPanel = FindViewById<LinearLayout>(Resource.Id.LayoutBottomPanel);
            lvChat = FindViewById<ListView>(Resource.Id.lvChat);
            mSwipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);
            _messageQueue = GemApp.Bootstrapper.Resolve<JabberMessageQueue>();
        }

        /// <summary>
        /// Builds the sub-tab strip and adds every tab fragment plus the actions and voice
        /// fragments to LayoutViewPanel, all hidden, in one transaction. Afterwards ShowFragment
        /// and HideFragment only toggle their visibility.
        /// </summary>
        public void InitChatTabsFragment()
        {
            TabsList = new List<TabContainerItem>();
            mStackFragments = new Stack<Android.Support.V4.App.Fragment>();
            actionsTabFragment = ActionsTabFragment.NewInstance();
            voiceTabFragment = VoiceTabFragment.NewInstance();

            var inflator = (LayoutInflater) GetSystemService(LayoutInflaterService);

            llTabContent = FindViewById<LinearLayout>(Resource.Id.llTabContent);

            var fragmentTransaction = this.SupportFragmentManager.BeginTransaction();

            // The animation tab is added first, so it is index 0 and is the tab the smile button
            // opens.
            TabContainerItem animationTabItem = new TabContainerItem();

            animationTabItem.fragment = AnimationTabFragment.NewInstance();
            animationTabItem.layout = inflator.Inflate(Resource.Layout.TabContainerItemView, null);
            animationTabItem.activeIcon = Resource.Drawable.chat_tab_animation_graph_active;
            animationTabItem.unactiveIcon = Resource.Drawable.chat_tab_animation_graph;

            var imageView = animationTabItem.layout.FindViewById<ImageView>(Resource.Id.imageView);
            imageView.SetImageResource(animationTabItem.unactiveIcon);

            animationTabItem.icon = imageView;

            llTabContent.AddView(animationTabItem.layout);

            TabsList.Add(animationTabItem);

            // Added and hidden at once, so the panel starts empty until a tab is chosen.
            fragmentTransaction.Add(Resource.Id.LayoutViewPanel, animationTabItem.fragment, "animations");
            fragmentTransaction.Hide(animationTabItem.fragment);

            // One tab per static sticker pack, tagged with the pack name.
            foreach (StickersPacks packIds in GemApp.Bootstrapper.Resolve<StickerUtils>().StaticStickers.Where(x => x.packType == MessageType.Sticker))
            {
                // For the Spanish locale the packs named YellowMan and Casual get no tab.
                if (this.Resources.Configuration.Locale.Language.ToLower() == "es")
                    if (packIds.name == "YellowMan" || packIds.name == "Casual")
                        continue;

                TabContainerItem item = new TabContainerItem();

                // Marks the icon as URL-based: SetSubTabVisibility loads activeTabLink or
                // passiveTabLink instead of the resource ids.
                item.custom = true;
                item.passiveTabLink = packIds.passiveTabLink;
                item.activeTabLink = packIds.activeTabLink;

                item.fragment = StickerTabFragment.NewInstance(packIds.index);
                item.layout = inflator.Inflate(Resource.Layout.TabContainerItemView, null);

                item.activeIcon = Resource.Drawable.chat_tab_theader_smeme_active;
                item.unactiveIcon = Resource.Drawable.chat_tab_theader_smeme;

                var iv = item.layout.FindViewById<ImageView>(Resource.Id.imageView);
                iv.SetImageResource(item.unactiveIcon);

                item.icon = iv;

                llTabContent.AddView(item.layout);

                TabsList.Add(item);

                fragmentTransaction.Add(Resource.Id.LayoutViewPanel, item.fragment, packIds.name);
                fragmentTransaction.Hide(item.fragment);
            }

            // One tab per animated sticker pack. Each of these fragments is added under the same
            // tag, "animatedSticker".
            foreach (StickersPacks packIds in GemApp.Bootstrapper.Resolve<StickerUtils>().StaticStickers.Where(x => x.packType == MessageType.AnimatedSticker))
            {
                TabContainerItem item = new TabContainerItem();
                item.fragment = AnimatedStickerFragment.NewInstance(packIds.index);
                item.layout = inflator.Inflate(Resource.Layout.TabContainerItemView, null);
                item.activeIcon = Resource.Drawable.chat_tab_animatedsticker_active;
                item.unactiveIcon = Resource.Drawable.chat_tab_animatedsticker;

                var iv = item.layout.FindViewById<ImageView>(Resource.Id.imageView);
                iv.SetImageResource(item.unactiveIcon);

                item.icon = iv;

                llTabContent.AddView(item.layout);

                TabsList.Add(item);

                fragmentTransaction.Add(Resource.Id.LayoutViewPanel, item.fragment, "animatedSticker");
                fragmentTransaction.Hide(item.fragment);
            }

            // The emoticon tab is added last. Its fragment is also kept in emoticonTabFragment so
            // OnEmoticonIntent can add uploaded emoticons to it.
            TabContainerItem emoticonTabItem = new TabContainerItem();

            emoticonTabFragment = EmoticonTabFragment.NewInstance();
            emoticonTabItem.fragment = emoticonTabFragment;
            emoticonTabItem.layout = inflator.Inflate(Resource.Layout.TabContainerItemView, null);
            emoticonTabItem.activeIcon = Resource.Drawable.chat_tab_smile_active;
            emoticonTabItem.unactiveIcon = Resource.Drawable.chat_tab_smile;

            var emoticonImageView = emoticonTabItem.layout.FindViewById<ImageView>(Resource.Id.imageView);
            emoticonImageView.SetImageResource(emoticonTabItem.unactiveIcon);

            emoticonTabItem.icon = emoticonImageView;

            llTabContent.AddView(emoticonTabItem.layout);

            TabsList.Add(emoticonTabItem);

            fragmentTransaction.Add(Resource.Id.LayoutViewPanel, emoticonTabItem.fragment, "emoticons");
            fragmentTransaction.Hide(emoticonTabItem.fragment);

            // The actions and voice fragments are not in TabsList; ActionsTabVisibility and
            // VoiceMessageVisibility show them.
            fragmentTransaction.Add(Resource.Id.LayoutViewPanel, actionsTabFragment, actionsTabFragment.GetType().Name);
            fragmentTransaction.Hide(actionsTabFragment);

            fragmentTransaction.Add(Resource.Id.LayoutViewPanel, voiceTabFragment, voiceTabFragment.GetType().Name);
            fragmentTransaction.Hide(voiceTabFragment);

            fragmentTransaction.Commit();

            // Clicking a tab first deactivates every tab and then activates the clicked one. Each
            // call commits its own show or hide transaction.
            foreach (var item in TabsList)
            {
                item.layout.Click += (a, b) =>
                {
                    foreach (var i in TabsList)
                    {
                        SetSubTabVisibility(TabsList.IndexOf(i), false);
                    }

                    SetSubTabVisibility(TabsList.IndexOf(item), true);
                };
            }
        }

        /// <summary>
        /// Shows fragment and hides mCurrentFragment in one transaction. If fragment is already
        /// visible it returns at once, and a null fragment only hides the current one while leaving
        /// mCurrentFragment unchanged. Example: with the actions panel current, showing the voice
        /// fragment hides actions, shows voice and makes voice current. The fragments' View must
        /// already exist, that is, the add transaction from InitChatTabsFragment must have been
        /// executed.
        /// </summary>
        public void ShowFragment(Android.Support.V4.App.Fragment fragment)
        {
            if (fragment != null && fragment.IsVisible)
                return;

            var transaction = this.SupportFragmentManager.BeginTransaction();

            if (mCurrentFragment != null)
            {
                mCurrentFragment.View.BringToFront();
                transaction.Hide(mCurrentFragment);
            }

            if (fragment != null)
            {
                transaction.Show(fragment);
                fragment.View.BringToFront();
            }

            transaction.Commit();

            if (fragment != null)
                mCurrentFragment = fragment;
        }

        /// <summary>
        /// Hides a single fragment and leaves mCurrentFragment as it was, so a later ShowFragment
        /// will hide that fragment again.
        /// </summary>
        public void HideFragment(Android.Support.V4.App.Fragment fragment)
        {
            var transaction = this.SupportFragmentManager.BeginTransaction();

            if (fragment != null)
            {
                fragment.View.BringToFront();
                transaction.Hide(fragment);
            }

            transaction.Commit();
        }

        /// <summary>
        /// Attaches or detaches the two event handlers and the cache's status callback as a pair.
        /// OnResume passes true and OnPause passes false, which keeps one subscription at a time;
        /// removing a handler that is not attached, as OnBackPressed may do after OnPause, has no
        /// effect on a C# event.
        /// </summary>
        public void SubscribeJabber(bool connect)
        {
            if (connect)
            {
                _jabberWrapper.MessageReceived += MessageReceiveChanged;
                _jabberWrapper.Error += ErrorChanged;
                // Registers UpdateMessage as the cache's callback for message status changes while
                // this chat is subscribed.
                GemApp.Bootstrapper.Resolve<CacheUtils>().SetChatMessageAction(UpdateMessage);
            }
            else
            {
                _jabberWrapper.MessageReceived -= MessageReceiveChanged;
                _jabberWrapper.Error -= ErrorChanged;
                GemApp.Bootstrapper.Resolve<CacheUtils>().CleanChatMessageAction();
            }
        }

        /// <summary>
        /// Can be invoked from a non-UI thread by the cache callback, so the adapter change is
        /// posted to the UI thread.
        /// </summary>
        public void UpdateMessage(BL.Message message, MessageStatus newStatus)
        {
            RunOnUiThread(() =>
            {
                adapter.UpdateMessage(newStatus, message);
                adapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// An explicit title wins. Otherwise a one-to-one chat shows the device contact's nickname,
        /// then the server profile's nickname, then the raw receiverName; a group chat shows the
        /// history display name with its participants as a second line, or an empty title when
        /// there is no history.
        /// </summary>
        private void SetActionBarTitle(string title = null)
        {
            if (title != null)
            {
                SetActionBarTitles(title);
                return;
            }

            if (ChatType == ChatType.Chat)
            {
                if (receiverUserFromContact != null)
                {
                    SetActionBarTitles(receiverUserFromContact.Nickname);
                }
                else if (receiverGemUser != null)
                {
                    SetActionBarTitles(receiverGemUser.Nickname);
                }
                else
                {
                    SetActionBarTitles(receiverName);
                }
            }
            else
            {
                if (history != null)
                {
                    SetActionBarTitles(history.DisplayName, GemApp.Bootstrapper.Resolve<CacheUtils>().GetGroupChatUsers(history.Participants));
                }
                else
                {
                    SetActionBarTitles(string.Empty);
                }
            }
        }

        /// <summary>
        /// Sets ChatType and the background from the cached history entry. With no entry the chat
        /// is treated as one-to-one with background 0. It must run before LoadProfilesData, which
        /// reads ChatType.
        /// </summary>
        public void GetHistorySettings()
        {
            history = GemApp.Bootstrapper.Resolve<CacheUtils>().GetHistoryListItem(receiverName);
            if (history != null)
            {
                ChatType = history.Type;
                chatBackground.SetImageBitmap(GetBackgroundBitmap(history.BackgroundId));
            }
            else
            {
                ChatType = ChatType.Chat;
                chatBackground.SetImageBitmap(GetBackgroundBitmap(0));
            }
        }

        /// <summary>
        /// Reads both profiles from the cache. menuVisibility starts true only for a one-to-one
        /// chat with no device contact. When a one-to-one chat has no cached profile, a background
        /// task fetches it over REST and then updates the avatar, menu and title on the UI thread.
        /// </summary>
        public void LoadProfilesData()
        {
            receiverGemUser = GemApp.Bootstrapper.Resolve<CacheUtils>().GetGemUser(receiverName);
            receiverUserFromContact = GemApp.Bootstrapper.Resolve<CacheUtils>().GetContactFromDevice(receiverName);
            menuVisibility = receiverUserFromContact == null && ChatType == ChatType.Chat;
            userMine = GemApp.Bootstrapper.Resolve<CacheUtils>().GetGemUser(UserName);

            if (receiverGemUser == null && ChatType == ChatType.Chat)
            {
                // Created with new Task and started explicitly a few lines below, so the REST call
                // runs off the UI thread.
                Task task = new Task(() =>
                {
                    receiverGemUser = GemApp.Bootstrapper.Resolve<RestUtils>().GetProfile(receiverName, Token);
                    if (receiverGemUser != null && !string.IsNullOrEmpty(receiverGemUser.SmallPhotoUrl))
                    {
                        // A default CancellationToken is never signalled, so this avatar download
                        // is not cancelled through it.
                        BitmapUtils.GetFileFromUrlWithCancellation(null, (data) =>
                        {
                            if (data != null)
                                RunOnUiThread(() =>
                                {
                                    // The adapter is created in OnResume and may not exist yet
                                    // when the download finishes.
                                    if (adapter != null)
                                        adapter.LeftImage = GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(receiverGemUser.SmallPhotoUrl);
                                });
                        }, GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(receiverGemUser.SmallPhotoUrl), new CancellationToken());
                    }

                    if (receiverGemUser != null)
                        RunOnUiThread(() =>
                        {
                            // Only the one-to-one path reaches this point, so the ChatType
                            // condition is not repeated here.
                            menuVisibility = receiverUserFromContact == null;
                            InvalidateOptionsMenu();

                            SetActionBarTitle(receiverGemUser != null ? receiverGemUser.Nickname : receiverName);
                        });
                });

                task.Start();
            }
        }

        /// <summary>
        /// Wires the two main tab buttons, backspace and send. Each main tab button toggles:
        /// pressing it while its tab is current closes the panel with SetMainTab(None).
        /// </summary>
        public void SetMainTabControls()
        {
            ivOpenSmileTab.Click += (sender, e) =>
            {
                if (currentTab != ChatTabType.ChatTabs)
                {
                    SetMainTab(ChatTabType.ChatTabs);

                    foreach (var i in TabsList)
                    {
                        SetSubTabVisibility(TabsList.IndexOf(i), false);
                    }

                    SetSubTabVisibility(0, true);
                }
                else
                {
                    SetMainTab(ChatTabType.None);
                }
            };

            ivOpenActionsTab.Click += (sender, e) =>
            {
                if (currentTab != ChatTabType.Actions)
                {
                    SetMainTab(ChatTabType.Actions);
                }
                else
                {
                    SetMainTab(ChatTabType.None);
                }
            };

            // Prepares the pictures directory only when some activity can handle the image-capture
            // intent.
            if (IsThereAnAppToTakePictures())
            {
                CreateDirectoryForPictures();

                if (App.bitmap != null)
                {
                    App.bitmap = null;
                }
            }

            // Sends a real Del key event, so deletion goes through the editor and OnTextChanged,
            // which can then remove a whole emoticon code.
            llBackspace.Click += (a, b) =>
            {
                etMessage.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del));
            };

            ivSendMessage.Click += SendMessage;
        }

        /// <summary>
        /// Pull-to-refresh loads the next older page on a BackgroundWorker; its completion clears
        /// the refreshing spinner.
        /// </summary>
        private void mSwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                mSwipeRefreshLayout.Refreshing = false;
            });
        }

        /// <summary>
        /// Runs on the worker thread. It fetches the next page after lastRowId, reverses it,
        /// prepends it to the adapter and keeps the visible row in place. Example: with position 0
        /// visible at top -12 and 10 rows loaded, the list selects position 10 at -12. A page
        /// shorter than portionCount disables further refreshes.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<BL.Message> messagesFromDB = DBManager._repository.GetChatHistory(receiverName, lastRowId, portionCount).ToList();
            messagesFromDB.Reverse();

            if (messagesFromDB.Count() > 0)
                lastRowId += messagesFromDB.Count();

            RunOnUiThread(() =>
            {
                var firstVisiblePosition = lvChat.FirstVisiblePosition + messagesFromDB.Count();
                // The child after any header views gives the pixel offset to keep, and 0 when the
                // list has no children.
                var firstChild = lvChat.GetChildAt(lvChat.HeaderViewsCount);
                var firstChildTop = firstChild == null ? 0 : firstChild.Top;

                adapter.AddRangeToTop(messagesFromDB.Select(x => new MessageAdapterItem(x.Sender == UserName, receiverName, x, MessageUtil.Decode(x.Text), ChatType)).ToList());
                adapter.NotifyDataSetChanged();

                lvChat.SetSelectionFromTop(firstVisiblePosition, firstChildTop);
            });

            if (messagesFromDB.Count() < portionCount)
                RunOnUiThread(() => mSwipeRefreshLayout.Enabled = false);
        }

        /// <summary>
        /// SetContentView runs before base.OnCreate, and the setup order matters: controls before
        /// tab fragments, then GetHistorySettings before LoadProfilesData before SetActionBarTitle.
        /// An exception anywhere in the try block is logged and the remaining setup is skipped.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            _jabberWrapper = GemApp.Bootstrapper.Resolve<Gem.Jabber.JabberWrapper>();

            Utils.Init();
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("ChatActivity OnCreate");

            FlurryAgent.LogEvent("Chat Activity");
            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("Chat Activity");

            SetContentView(Resource.Layout.DiscussShortList);

            base.OnCreate(bundle);

            Instance = this;

            InitUtil.Initialize(this);

            handler = new Handler();

            // Both extras are read before setup; ResendText is sent later, from OnResume, once the
            // adapter exists.
            receiverName = Intent.GetStringExtra(GemConstants.ReceiverPhoneNumber);
            ResendText = Intent.GetStringExtra(GemConstants.ResendText);

            try
            {
                GemApp.Bootstrapper.Resolve<StickerUtils>().UpdateData();

                InitializeControls();
                InitChatTabsFragment();

                GetHistorySettings();
                LoadProfilesData();
                SetActionBarTitle();

                // NotificationUtils.Sender names the chat currently on screen. Incoming messages
                // from it are marked seen, and delayed seen-marking checks it; OnPause clears it.
                GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender = receiverName;

                this.mSwipeRefreshLayout.SetColorScheme(
                    Android.Resource.Color.HoloBlueBright,
                    Android.Resource.Color.HoloBlueDark,
                    Android.Resource.Color.HoloGreenLight,
                    Android.Resource.Color.HoloRedLight);

                this.mSwipeRefreshLayout.Refresh += new EventHandler(mSwipeRefreshLayout_Refresh);

                lvChat.ItemLongClick += OnChatItemLongClick;
                lvChat.ItemClick += OnChatItemClick;


                etMessage.Click += (a, b) =>
                {
                    ShowKeyboard();
                };

                etMessage.AddTextChangedListener(this);
                etMessage.SetOnTouchListener(this);

                // Throttles composing notices. The first change starts a thread that sets
                // sendFlag, sends composing in a one-to-one chat, sleeps 6 seconds and clears the
                // flag. Example: edits at 0 s and 3 s send one notice, and an edit at 7 s sends
                // another.
                etMessage.AfterTextChanged += (sender, e) =>
                {
                    if (sendFlag == false)
                    {
                        new Thread(() =>
                        {
                            lock (locker)
                            {
                                sendFlag = true;
                                if (ChatType == ChatType.Chat)
                                    _messageQueue.SendAction(receiverName, ActionType.composing);
                                Thread.Sleep(6000);
                                sendFlag = false;
                            }
                        }).Start();
                    }
                };

                // Tapping the new-messages label hides it and scrolls to the newest message.
                tvNewMessages.Click += (a, b) =>
                {
                    tvNewMessages.Visibility = ViewStates.Gone;
                    ScrollMyListViewToBottom();
                };

                SetMainTabControls();

            }
            catch (Exception ex)
            {
                GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(ex);
            }
        }

        /// <summary>
        /// Marks the tab at position visible or hidden, swaps its icon and shows or hides its
        /// fragment. URL-based icons get a resource drawable as placeholder while they load.
        /// </summary>
        public void SetSubTabVisibility(int position, bool visibility)
        {
            TabContainerItem item = TabsList[position];
            item.visible = visibility;

            if (visibility)
            {
                if (!item.custom) item.icon.SetImageResource(item.activeIcon);
                else
                {
                    UrlImageViewHelper.SetUrlDrawable(item.icon, item.activeTabLink, Resource.Drawable.chat_tab_animation_graph_active);
                }

                ShowFragment(item.fragment);
            }
            else
            {
                if (!item.custom) item.icon.SetImageResource(item.unactiveIcon);
                else
                {
                    UrlImageViewHelper.SetUrlDrawable(item.icon, item.passiveTabLink, Resource.Drawable.chat_tab_animation_graph);
                }

                HideFragment(item.fragment);
            }
        }

        /// <summary>
        /// Sets the main tab visibility.
        /// </summary>
        /// <param name="type">Type.</param>
        public void SetMainTab(ChatTabType type)
        {
            // Each case toggles the child panels only when switching from a different tab, and
            // currentTab is overwritten after the switch, so these comparisons read the previous
            // tab. ActionsTabVisibility(false) and SmileTabVisibility only swap button icons; the
            // panels are hidden through llTabs and llMainTabBottomPanel.
            switch (type)
            {
                case ChatTabType.None:
                    llMainTabBottomPanel.Visibility = ViewStates.Gone;

                    ActionsTabVisibility(false);

                    SmileTabVisibility(false);

                    VoiceMessageVisibility(false);

                    llTabs.Visibility = ViewStates.Gone;

                    // Closing the voice tab brings the keyboard back, while closing the other tabs
                    // leaves it hidden.
                    if (currentTab == ChatTabType.VoiceMessage)
                    {
                        ShowKeyboard();
                    }
                    break;
                case ChatTabType.Actions:
                    llTabs.Visibility = ViewStates.Visible;

                    llMainTabBottomPanel.Visibility = ViewStates.Gone;

                    if (currentTab != ChatTabType.Actions)
                    {
                        ActionsTabVisibility(true);

                        SmileTabVisibility(false);

                        VoiceMessageVisibility(false);

                        HideKeyboard();
                    }
                    break;
                case ChatTabType.ChatTabs:
                    llMainTabBottomPanel.Visibility = ViewStates.Visible;

                    llTabs.Visibility = ViewStates.Visible;

                    if (currentTab != ChatTabType.ChatTabs)
                    {
                        ActionsTabVisibility(false);

                        SmileTabVisibility(true);

                        VoiceMessageVisibility(false);

                        HideKeyboard();
                    }
                    break;
                case ChatTabType.VoiceMessage:
                    llMainTabBottomPanel.Visibility = ViewStates.Gone;

                    llTabs.Visibility = ViewStates.Visible;

                    if (currentTab != ChatTabType.VoiceMessage)
                    {
                        ActionsTabVisibility(false);

                        SmileTabVisibility(false);

                        VoiceMessageVisibility(true);

                        HideKeyboard();
                    }

                    break;
                default:
                    break;
            }

            currentTab = type;
        }

        /// <summary>
        /// Uploads the recording in chunks, showing the percentage in the progress dialog, and
        /// turns the returned blob name into a download URL. The message body is the URL's last
        /// segment: ".../x/rec.3gp" gives "rec.3gp". An empty path throws, and a missing blob name
        /// sends nothing.
        /// </summary>
        public async Task SendVoiceMessageAsync(string audioFilepath)
        {
            string url = null;

            try
            {
                if (string.IsNullOrEmpty(audioFilepath))
                {
                    throw new ArgumentNullException("path");
                }

                string serverFileName = null;

                // OpenOrCreate creates an empty file when the path does not exist, rather than
                // throwing.
                FileStream fs = new FileStream(audioFilepath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                UploadFileUploadFileChunksResponce response =
                            await GemApp.Bootstrapper.Resolve<RestUtils>().UploadFileUploadFileChunks(fs, Token,
                                UploadedFileType.AudioMessage, progress =>
                                {
                                    RunOnUiThread(() =>
                                    {
                                        EditDialog(string.Empty, Resources.GetString(Resource.String.emoticon_uploading) + " (" + progress + "%)", false);
                                    });
                                });

                serverFileName = response != null ? response.blobUrl : null;

                if (!string.IsNullOrEmpty(serverFileName))
                    url = GemApp.Bootstrapper.Resolve<RestUtils>().GetDownloadFileUrl(serverFileName);
            }
            catch (Exception)
            {
                throw;
            }

            // The send is started from the UI factory. If the upload gave no URL, this step does
            // nothing.
            await Utils.UIFactory.StartNew(() =>
            {
                if (url != null)
                    SendMessage(MessageType.VoiceMessage, url.Substring(url.LastIndexOf('/') + 1), url, null);
            });
        }

        /// <summary>
        /// Showing the actions panel makes it the current fragment. Hiding only swaps the icon; the
        /// fragment stays until another ShowFragment or the closed tab row hides it.
        /// </summary>
        public void ActionsTabVisibility(bool value)
        {
            if (value)
            {
                ShowFragment(actionsTabFragment);
                ivOpenActionsTab.SetImageResource(Resource.Drawable.chat_tab_bottom_bar_additional_action_active);
            }
            else
            {
                ivOpenActionsTab.SetImageResource(Resource.Drawable.chat_tab_bottom_bar_additional_action);
            }
        }

        public void SmileTabVisibility(bool value)
        {
            if (value)
            {
                ivOpenSmileTab.SetImageResource(Resource.Drawable.chat_tab_animation_graph_active);
            }
            else
            {
                ivOpenSmileTab.SetImageResource(Resource.Drawable.chat_tab_animation_graph);
            }
        }

        /// <summary>
        /// Turning secure mode off is immediate. Turning it on needs a timer choice from a dialog:
        /// the labels come from ChatSecureTimer and the values from ChatSecureTimerValues at the
        /// same index, so both arrays must have the same length and the values must parse as
        /// integers.
        /// </summary>
        public void PerformLockClick()
        {
            if (isSecuredMessage)
            {
                isSecuredMessage = false;
                etMessage.SetCompoundDrawablesWithIntrinsicBounds(null, null, Resources.GetDrawable(Resource.Drawable.btn_chat_right_open), null);
            }
            else
            {
                Dialog dialog = new Dialog(this, Resource.Style.CustomDialogTheme);
                dialog.SetContentView(Resource.Layout.DialogAddContact);

                var listView = dialog.FindViewById<ListView>(Resource.Id.listView);

                string[] items = this.Resources.GetStringArray(Resource.Array.ChatSecureTimer);

                string[] itemValues = this.Resources.GetStringArray(Resource.Array.ChatSecureTimerValues);

                ArrayAdapter<string> arrayAdapter = new ArrayAdapter<string>(this, Resource.Layout.SimpleListItem, Resource.Id.labelTextView, items);
                listView.Adapter = arrayAdapter;

                listView.ItemClick += (s, ee) =>
                {
                    isSecuredMessage = true;
                    secureMessageTimer = int.Parse(itemValues[ee.Position]);
                    etMessage.SetCompoundDrawablesWithIntrinsicBounds(null, null, this.Resources.GetDrawable(Resource.Drawable.btn_chat_right_close), null);
                    dialog.Dismiss();
                };

                dialog.SetCancelable(true);
                // Cancelling the dialog leaves secure mode off and calls HideDialog.
                dialog.CancelEvent += (a, b) =>
                {
                    this.RunOnUiThread(() =>
                    {
                        HideDialog();
                    });
                };

                dialog.SetTitle(Resource.String.autodestruction_title);
                dialog.Show();
                SetRedLineDialog(dialog);
            }
        }

        /// <summary>
        /// A touch-down in the right-hand strip of etMessage toggles secure mode and is consumed,
        /// so the keyboard does not open. The strip starts at the right edge minus the icon width
        /// minus 15 dp: with Right 1000, a 60 px icon and 15 dp = 45 px, touches at RawX 895 or
        /// more count. The check reads a right compound drawable, index 2, so one must be set.
        /// </summary>
        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            if (v.Id == Resource.Id.etMessage)
            {
                if (e.Action == MotionEventActions.Down)
                {
                    if (e.RawX >= (etMessage.Right - etMessage.GetCompoundDrawables()[2].Bounds.Width() - BitmapUtils.dpToPx(15)))
                    {
                        PerformLockClick();

                        return true;
                    }

                    // Any other touch closes the tab panels and opens the keyboard; returning
                    // false lets EditText handle the touch normally.
                    ItemMessageVisibility(false);

                    SetMainTab(ChatTabType.None);

                    if (string.IsNullOrEmpty(etMessage.Text))
                    {
                        VoiceMessageVisibility(false);
                    }
                    else
                    {
                        ivSendMessage.SetImageResource(Resource.Drawable.chat_btn_send_active);
                    }

                    ShowKeyboard();

                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Works out whether the last row is on screen. Example: first 20 plus 8 visible equals a
        /// total of 28, so the list is at its bottom. The first time that happens after OnResume,
        /// all messages are marked seen two seconds later, but only if this chat is still the one
        /// on screen.
        /// </summary>
        void AbsListView.IOnScrollListener.OnScroll(AbsListView lw, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            switch (lw.Id)
            {
                case Resource.Id.lvChat:
                    int lastInScreen = firstVisibleItem + visibleItemCount;
                    if (lastInScreen < totalItemCount)
                    {
                        notOnBottom = true;
                    }
                    else if (lastInScreen == totalItemCount)
                    {
                        tvNewMessages.Visibility = ViewStates.Gone;
                        notOnBottom = false;
                    }
                    if (lastInScreen == totalItemCount && !allMessageSeenFlag)
                    {
                        allMessageSeenFlag = true;
                        handler.PostDelayed(() =>
                        {
                            if (GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == receiverName)
                            {
                                adapter.SetAllMessageSeen();
                                adapter.NotifyDataSetChanged();
                            }
                        }, 2000);

                        tvNewMessages.Visibility = ViewStates.Gone;
                    }
                    break;
                default:
                    break;
            }
        }

        void AbsListView.IOnScrollListener.OnScrollStateChanged(AbsListView view, ScrollState scrollState)
        {

        }

        /// <summary>
        /// Inclusive range check against the rows currently laid out.
        /// </summary>
        public bool ImagePositionVisible(int position)
        {
            return lvChat.FirstVisiblePosition <= position && position <= lvChat.LastVisiblePosition;
        }

        /// <summary>
        /// Handles the send button. With an empty box it toggles the voice tab. Otherwise it sends
        /// non-blank text immediately on the UI thread, and clears the box even when the text was
        /// only whitespace.
        /// </summary>
        public void SendMessage(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(etMessage.Text))
                {
                    if (!sendingVoice)
                    {
                        SetMainTab(ChatTabType.VoiceMessage);
                    }
                    else
                    {
                        SetMainTab(ChatTabType.None);
                    }
                    // This test reads sendingVoice after SetMainTab has changed it. Opening the
                    // voice tab sets it to true, so that path ends in HideKeyboard; closing the
                    // tab sets it to false, so that path ends in ShowKeyboard.
                    if (!sendingVoice)
                    {
                        ShowKeyboard();
                    }
                    else
                    {
                        ItemMessageVisibility(false);
                        HideKeyboard();
                    }
                    return;
                }

                if (!string.IsNullOrWhiteSpace(etMessage.Text))
                {
                    MessageClass messageClass;
                    // When SpannableToolsUtils.ContainsText returns false the message goes as
                    // AnimatedSmile, and secure mode applies only to the other branch.
                    if (SpannableToolsUtils.ContainsText(etMessage.Text))
                    {
                        messageClass = new MessageClass
                        {
                            Type = isSecuredMessage ? MessageType.Secured : MessageType.Text,
                            Body = etMessage.Text,
                            Par1 = isSecuredMessage ? secureMessageTimer.ToString() : null
                        };
                    }
                    else
                    {
                        messageClass = new MessageClass
                        {
                            Type = MessageType.AnimatedSmile,
                            Body = etMessage.Text
                        };
                    }

                    // DateTime.MinValue in Validity means no expiry; OnResume deletes only
                    // messages whose Validity is set and already past.
                    var message = new BL.Message
                    {
                        Receiver = receiverName,
                        Sender = UserName,
                        Stamp = DateTime.Now,
                        Validity = isSecuredMessage ? DateTime.Now.AddSeconds(secureMessageTimer) : DateTime.MinValue,
                        Text = MessageUtil.Encode(messageClass),
                        Seen = true,
                        Status = MessageStatus.Sending
                    };

                    // The message is shown first with status Sending, then written to history,
                    // then queued. The continuation records the Jabber id so the cache can match
                    // it, and AddSentId lets MessageReceiveChanged skip the group echo of this
                    // message.
                    AddChatMessage(message, messageClass);

                    GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateChatHistoryItem(message, receiverName, ChatType);

                    if (ChatType == ChatType.Chat)
                    {
                        _messageQueue.SendMessage(receiverName, MessageUtil.Encode(messageClass), null).ContinueWith(s =>
                        {
                            GemApp.Bootstrapper.Resolve<CacheUtils>().AddMessage(s.Result, receiverName, message);
                            GemApp.Bootstrapper.Resolve<JabberUtils>().AddSentId(s.Result);
                        });
                    }
                    else
                    {
                        _messageQueue.SendGroupMessage(receiverName, UserName, MessageUtil.Encode(messageClass), null).ContinueWith(s =>
                        {
                            GemApp.Bootstrapper.Resolve<CacheUtils>().AddMessage(s.Result, receiverName, message);
                            GemApp.Bootstrapper.Resolve<JabberUtils>().AddSentId(s.Result);
                        });
                    }

                    // Deferred with Post so the scroll happens after the list has laid out the new
                    // row.
                    lvChat.Post(() => ScrollMyListViewToBottom());
                }

                etMessage.Text = string.Empty;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Opening the voice fragment turns the send button into a microphone. Closing only
        /// restores the icon and flag; the fragment itself stays until another ShowFragment or the
        /// closed tab row hides it.
        /// </summary>
        public void VoiceMessageVisibility(bool value)
        {
            if (value)
            {
                ShowFragment(voiceTabFragment);
                sendingVoice = true;
                ivSendMessage.SetImageResource(Resource.Drawable.chat_btn_send_mic);
            }
            else
            {
                sendingVoice = false;
                ivSendMessage.SetImageResource(Resource.Drawable.chat_btn_send);
            }
        }

        /// <summary>
        /// Acts only when asked to hide while the bottom panel is visible, and then just resets the
        /// smile button icon.
        /// </summary>
        public void ItemMessageVisibility(bool value)
        {
            if (!value)
                if (llMainTabBottomPanel.Visibility == ViewStates.Visible)
                {
                    SmileTabVisibility(false);
                }
        }

        public void HideKeyboard()
        {
            var imm = (InputMethodManager)GetSystemService(InputMethodService);
            imm.HideSoftInputFromWindow(etMessage.WindowToken, 0);
        }

        public void ShowKeyboard()
        {
            var imm = (InputMethodManager)GetSystemService(InputMethodService);
            imm.ShowSoftInput(etMessage, ShowFlags.Implicit);
            etMessage.RequestFocus();
        }

        /// <summary>
        /// Opens a message by type. Images open ImagePreview with Body as the URL; files open
        /// FileView with Image as the URL and Body as the name; locations open a geo intent. Any
        /// exception is logged.
        /// </summary>
        private void OnChatItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var coment = adapter.GetMessage(e.Position);
                var messageClass = MessageUtil.Decode(coment.message.Text);
                if (messageClass != null)
                {
                    if (messageClass.Type == MessageType.Image)
                    {
                        var intent = new Intent(this, typeof(ImagePreview));
                        intent.PutExtra(GemConstants.ImageUrl, messageClass.Body);
                        intent.AddFlags(ActivityFlags.NoAnimation);

                        StartActivity(intent);
                    }
                    else if (messageClass.Type == MessageType.File)
                    {
                        var intent = new Intent(this, typeof(FileView));
                        intent.PutExtra(GemConstants.FileUrl, messageClass.Image);
                        intent.PutExtra(GemConstants.FileName, messageClass.Body);
                        intent.AddFlags(ActivityFlags.NoAnimation);

                        StartActivity(intent);
                    }
                    else if (messageClass.Type == MessageType.Location)
                    {
                        try
                        {
                            // A location Body holds "lat;lng", and commas become dots first.
                            // Example: "55,75;37,61" gives geo:55.75,37.61?q=55.75,37.61&z=16,
                            // with the query URI-encoded and the place name from Par1 appended in
                            // parentheses.
                            String[] latLong = messageClass.Body.Replace(',', '.').Split(';');

                            var placeName = messageClass.Par1;

                            var geoUri = "geo:" + latLong[0] + "," + latLong[1];

                            string query = latLong[0] + "," + latLong[1];

                            if (!string.IsNullOrEmpty(placeName)) query = query + "(" + placeName + ")";

                            var encodedQuery = Android.Net.Uri.Encode(query);

                            var mapUri = geoUri + "?q=" + encodedQuery + "&z=16";

                            Uri gmmIntentUri = Android.Net.Uri.Parse(mapUri);

                            Intent mapIntent = new Intent(Intent.ActionView, gmmIntentUri);

                            this.StartActivity(mapIntent);
                        }
                        catch (Exception ex)
                        {
                            // Thrown when no app handles the geo intent or the body does not split
                            // into two parts.
                            Toast.MakeText(this, Resource.String.geo_intent_no_apps_error, ToastLength.Short).Show();
                            Log.Error(TAG, ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(ex);
            }
        }

        /// <summary>
        /// Secured messages get no menu. Otherwise the three buttons copy the decoded body, delete
        /// the message locally, or open ResendMessage with the encoded text and leave this chat;
        /// the labels come from string resources.
        /// </summary>
        void OnChatItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            var coment = adapter.GetMessage(e.Position);
            var text = MessageUtil.Decode(coment.message.Text);

            if (text != null)
            {
                if (text.Type == MessageType.Secured)
                {
                    return;
                }
            }

            var builder = new AlertDialog.Builder(this, Resource.Style.MyDialogTheme);
            builder.SetMessage(Resource.String.delete_message);
            builder.SetPositiveButton(Resource.String.copy, (s, ee) =>
            {
                Android.Content.ClipboardManager cm = (Android.Content.ClipboardManager)GetSystemService(Context.ClipboardService);
                // A null body is copied as an empty string.
                ClipData cd = ClipData.NewPlainText("label", MessageUtil.Decode(coment.message.Text).Body ?? string.Empty);
                cm.PrimaryClip = cd;
            });
            builder.SetNegativeButton(Resource.String.cancel, (s, ee) =>
            {
                DBManager._repository.DeleteMessage(coment.message, receiverName);

                // IsLastMessage is checked before RemoveAt, because removing the row shifts the
                // positions that follow it.
                if (adapter.IsLastMessage(e.Position))
                {
                    GemApp.Bootstrapper.Resolve<CacheUtils>().UpdateLastChatMessage(receiverName);
                }

                adapter.RemoveAt(e.Position);
                adapter.NotifyDataSetChanged();
            });
            builder.SetNeutralButton(Resource.String.delete_for_all_text, (s, ee) =>
            {
                var intentResend = new Intent(this, typeof(ResendMessage));
                intentResend.PutExtra(GemConstants.ResendText, coment.message.Text);
                intentResend.AddFlags(ActivityFlags.NoAnimation);

                StartActivity(intentResend);
                // Leaves this chat so the forward screen that was just started stays on top.
                OnBackPressed();
            });

            alert = builder.Create();

            alert.Show();
            SetRedLineAlertDialog(alert);
        }

        private bool IsThereAnAppToTakePictures()
        {
            // Counts activities that accept the image-capture intent with the default category;
            // none means no camera setup.
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            IList<ResolveInfo> availableActivities =
                PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        /// <summary>
        /// Points App._dir at a folder named album_name under the public Pictures directory. Mkdirs
        /// also creates missing parents, and its result is ignored.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            App._dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), Resources.GetString(Resource.String.album_name));
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        /// <summary>
        /// A result other than OK is ignored. Emoticon and file picks run as async tasks behind
        /// progress dialogs. Every other request code is handled on a thread pool thread behind a
        /// please-wait dialog: the branches that match may each build a messageClass, which is then
        /// sent, and the panel is reset and the dialog hidden on the UI thread.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (resultCode != Result.Ok)
                    return;

                MessageClass messageClass = null;

                if (requestCode == EmoticonId && resultCode == Result.Ok)
                {
                    Utils.RunAsync(Utils.WithProgressDialog(OnEmoticonIntent(data), this, Resources.GetString(Resource.String.please_wait), Resources.GetString(Resource.String.emoticon_uploading), Resources.GetString(Resource.String.emoticon_upload_error)));
                }
                else if (requestCode == FileId && resultCode == Result.Ok)
                {
                    Utils.RunAsync(Utils.WithProgressDialog(OnFileIntent(data), this, Resource.String.please_wait, Resource.String.emoticon_uploading));
                }
                else
                {
                    // The dialog shown here is closed by HideDialog in the UI step at the end of
                    // the work item.
                    ShowDialog(Resources.GetString(Resource.String.please_wait), Resources.GetString(Resource.String.emoticon_uploading));

                    ThreadPool.QueueUserWorkItem((object state) =>
                    {
                        if (requestCode == PickImageId && resultCode == Result.Ok && data != null)
                        {
                            Uri selectedImage = data.Data;

                            BitmapFactory.Options options = new BitmapFactory.Options();
                            // The first decode reads only the image size. InSampleSize is then
                            // chosen for an 800 by 800 target, and BitmapFactory subsamples by it:
                            // a value of 4 decodes a 4000 by 3000 picture as 1000 by 750.
                            options.InJustDecodeBounds = true;

                            // The content stream is opened twice because the bounds-only decode
                            // consumes the first one.
                            using (var boundsStream = ContentResolver.OpenInputStream(selectedImage))
                            using (BitmapFactory.DecodeStream(boundsStream, null, options))
                            {
                            }

                            options.InSampleSize = BitmapUtils.CalculateInSampleSize(options, 800, 800);
                            options.InJustDecodeBounds = false;

                            using (var imageStream = ContentResolver.OpenInputStream(selectedImage))
                            using (var smallerBitmap = BitmapFactory.DecodeStream(imageStream, null, options))
                            {
                                byte[] imageToSend;

                                using (var stream = new MemoryStream())
                                {
                                    // Re-encoded as JPEG at quality 50 before upload, whatever the
                                    // source format was.
                                    smallerBitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                                    imageToSend = stream.ToArray();
                                }

                                string fileUrl;

                                string messageBody;

                                // On success the message carries the uploaded file URL in Image
                                // and the server's body text in Body; on failure a toast is shown
                                // and nothing is sent.
                                if (GemApp.Bootstrapper.Resolve<RestUtils>().UploadChatPicture(UserName, imageToSend, Token, out fileUrl, out messageBody))
                                {
                                    messageClass = new MessageClass
                                    {
                                        Type = MessageType.Image,
                                        Image = fileUrl,
                                        Body = messageBody
                                    };
                                }
                                else
                                {
                                    RunOnUiThread(() => Toast.MakeText(Instance, Resource.String.error, ToastLength.Long).Show());
                                }
                            }
                        }
                        // Decodes the camera output through App._file, which must point at the
                        // captured file when this result arrives.
                        if (requestCode == CameraImageId && resultCode == Result.Ok)
                        {
                            BitmapFactory.Options options = new BitmapFactory.Options();

                            options.InJustDecodeBounds = true;
                            using (var bitmap = BitmapFactory.DecodeFile(App._file.Path, options))
                            {
                            }

                            options.InSampleSize = BitmapUtils.CalculateInSampleSize(options, 800, 800);
                            options.InJustDecodeBounds = false;

                            options.InScaled = true;

                            using (var smallerBitmap = BitmapFactory.DecodeFile(App._file.Path, options))
                            {
                                byte[] imageToSend;

                                using (var stream = new MemoryStream())
                                {
                                    smallerBitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                                    imageToSend = stream.ToArray();
                                }

                                string fileUrl;

                                string messageBody;

                                if (GemApp.Bootstrapper.Resolve<RestUtils>().UploadChatPicture(UserName, imageToSend, Token, out fileUrl, out messageBody))
                                {
                                    messageClass = new MessageClass
                                    {
                                        Type = MessageType.Image,
                                        Image = fileUrl,
                                        Body = messageBody
                                    };
                                }
                                else
                                {
                                    RunOnUiThread(() => Toast.MakeText(Instance, Resource.String.error, ToastLength.Long).Show());
                                }
                            }
                        }
                        if (requestCode == GifId && resultCode == Result.Ok)
                        {
                            var gifId = data.GetStringExtra(GemConstants.GifId);

                            messageClass = new MessageClass
                            {
                                Type = MessageType.GifImage,
                                Body = "file:///android_asset/Gif/" + gifId + ".gif"
                            };
                        }
                        // Applies the chat settings result. Clearing history drops the chat table,
                        // resets the last-message fields and empties the list. Otherwise it
                        // applies any new name, invitations, background and mute flag, then saves
                        // the history entry and refreshes the chat name.
                        if (requestCode == SettingsId && resultCode == Result.Ok)
                        {
                            history = history ?? GemApp.Bootstrapper.Resolve<CacheUtils>().GetHistoryListItem(receiverName);

                            var cleanHistory = data.GetBooleanExtra(GemConstants.CleanHistory, false);

                            if (!cleanHistory)
                            {
                                var chatName = data.GetStringExtra(GemConstants.ChatName);

                                if (!string.IsNullOrEmpty(chatName))
                                {
                                    // A rename is sent as a group subject over Jabber, stored in
                                    // the history entry, sent over REST and shown as the title.
                                    _jabberWrapper.SendGroupSubject(receiverName, UserName, chatName);

                                    history.DisplayName = chatName;

                                    GemApp.Bootstrapper.Resolve<RestUtils>().ChangeChatName(receiverName, chatName, Token);

                                    RunOnUiThread(() =>
                                    {
                                        SetActionBarTitle(chatName);
                                    });
                                }

                                var participants = data.GetStringArrayListExtra(GemConstants.InviteList);

                                if (participants != null)
                                {
                                    _jabberWrapper.InviteToGroupChat(receiverName, UserName, participants.ToList());
                                    GemApp.Bootstrapper.Resolve<RestUtils>().AddParticipant(receiverName, participants.ToArray(), Token);

                                    RunOnUiThread(() =>
                                    {
                                        SetActionBarTitle();
                                    });
                                }

                                // -1 means no background was chosen; any other value indexes
                                // ChangeBackground.imageBgId.
                                var bgId = data.GetIntExtra(GemConstants.BackgroundId, -1);

                                if (bgId > -1)
                                {
                                    history.BackgroundId = bgId;
                                    
                                    RunOnUiThread(() =>
                                    {
                                        chatBackground.SetImageBitmap(GetBackgroundBitmap(bgId));
                                    });
                                }

                                // Overwritten on every settings result, and set to false when the
                                // extra is absent.
                                history.IsMutChat = data.GetBooleanExtra(GemConstants.IsMuteChat, false);

                                GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateHistoryItem(history);
                                GemApp.Bootstrapper.Resolve<CacheUtils>().RefreshChatName(receiverName, history.DisplayName, history.Participants);
                            }
                            else
                            {
                                DBManager._repository.DeleteChatTable(receiverName);
                                history.LastMessageDate = DateTime.MinValue;
                                history.LastMessageText = string.Empty;

                                GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateHistoryItem(history);
                                GemApp.Bootstrapper.Resolve<CacheUtils>().UpdateChatHistoryListUI();

                                RunOnUiThread(() =>
                                {
                                    adapter.Clear();
                                });
                            }
                        }
                        // Only the branches that build a message reach the send; the settings
                        // branch leaves messageClass null.
                        if (messageClass != null)
                        {
                            if (ChatType == ChatType.Chat)
                                SendMessage(messageClass);
                            else
                                SendGroupMessage(messageClass);
                        }

                        RunOnUiThread(() =>
                        {
                            if (requestCode != EmoticonId)
                            {
                                SetMainTab(ChatTabType.None);
                            }

                            lvChat.Post(() => ScrollMyListViewToBottom());

                            ActionsTabVisibility(false);

                            HideDialog();
                        });
                    });

                }
            }
            catch (Exception e)
            {
                // Records the request and result codes with the error and closes any progress
                // dialog.
                GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("Action id  = " + requestCode.ToString() + ", resultCode = " + resultCode.ToString());
                GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(e);

                HideDialog();

                return;
            }
        }

        /// <summary>
        /// Decodes the picked image at a sample size for 400 by 400, squares it to 400 by 400,
        /// encodes JPEG at quality 50, uploads it and stores the returned URL in the local emoticon
        /// table. Failures are logged, and the UI step after the try runs in either case, adding
        /// the emoticon to the tab only when a URL came back.
        /// </summary>
        async Task OnEmoticonIntent(Intent intent)
        {
            string url = null;

            try
            {
                string path = intent.GetStringExtra(GemConstants.ImageUrl);

                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentNullException("path");
                }

                BitmapFactory.Options options = new BitmapFactory.Options();

                options.InJustDecodeBounds = true;

                DebugUtils.Trace(options);

                BitmapFactory.DecodeFile(path, options);

                options.InSampleSize = BitmapUtils.CalculateInSampleSize(options, 400, 400);
                options.InJustDecodeBounds = false;

                options.InScaled = true;

                var smallerBitmap = BitmapFactory.DecodeFile(path, options);

                var emoticonToSend = BitmapUtils.GetSquaredBitmap(smallerBitmap, 400, 400);

                byte[] imageToSend;

                using (var stream = new MemoryStream())
                {
                    emoticonToSend.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                    imageToSend = stream.ToArray();
                }

                url = await GemApp.Bootstrapper.Resolve<RestUtils>().AddEmoticonAsync(imageToSend, Token);
                DBManager._repository.AddEmoticon(new Gem.SQLite.BL.Emoticon
                {
                    Path = url
                });
            }
            catch (Exception ex)
            {
                DebugUtils.LogException(ex);
            }

            // The UI step hides the progress dialog and the actions panel whether or not the
            // upload succeeded.
            Utils.RunAsync(DebugUtils.AddLogException(Utils.UIFactory.StartNew(() =>
            {
                if (url != null)
                {
                    emoticonTabFragment.AddEmoticon(url);
                }

                lvChat.Post(() => ScrollMyListViewToBottom());

                ActionsTabVisibility(false);

                HideDialog();
            })));
        }

        /// <summary>
        /// Resolves a file path from the picked content URI, uploads the file in chunks with
        /// progress shown, then sends a File message whose Image is the download URL and whose Body
        /// is the file name. Errors are logged and shown to the user.
        /// </summary>
        async Task OnFileIntent(Intent intent)
        {
            var uri = intent.Data;
            string path = null;
            string filename = null;

            path = UriUtils.getPath(this, uri);
            filename = System.IO.Path.GetFileName(path);

            try
            {
                // When GetFileName yields nothing, the name is taken from the last '/' onwards, so
                // it keeps the slash itself.
                if (string.IsNullOrEmpty(filename))
                {
                    filename = path.Substring(path.LastIndexOf('/'));
                }

                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentNullException("path");
                }

                string serverFileName = null;

                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);

                UploadFileUploadFileChunksResponce response =
                            await GemApp.Bootstrapper.Resolve<RestUtils>().UploadFileUploadFileChunks(fs, Token,
                                UploadedFileType.ChatMessaging, progress =>
                                {
                                    RunOnUiThread(() =>
                                    {
                                        EditDialog(string.Empty, Resources.GetString(Resource.String.emoticon_uploading) + " (" + progress + "%)", false);
                                    });
                                });

                serverFileName = response != null ? response.blobUrl : null;

                string imageUrl;

                if (!string.IsNullOrEmpty(serverFileName))
                {
                    imageUrl =
                         GemApp.Bootstrapper.Resolve<RestUtils>().GetDownloadFileUrl(serverFileName);
                }
                else
                {
                    // An upload with no blob name ends here without sending anything.
                    return;
                }

                await Utils.UIFactory.StartNew(() =>
                {
                    MessageClass messageClass = new MessageClass
                    {
                        Type = MessageType.File,
                        Image = imageUrl,
                        Body = filename
                    };

                    if (messageClass != null)
                    {
                        if (ChatType == ChatType.Chat)
                            SendMessage(messageClass);
                        else
                            SendGroupMessage(messageClass);
                    }

                    lvChat.Post(() => ScrollMyListViewToBottom());

                    ActionsTabVisibility(false);

                    HideDialog();
                });
            }
            catch (Exception ex)
            {
                GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(ex);
                GemApp.Bootstrapper.Resolve<TextAndDateUtils>().ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Decodes background id from ChangeBackground.imageBgId in two passes: first the size
        /// only, then sampled to the display size. InScaled is false so density scaling does not
        /// change the bounds used to pick the sample size. An id outside the array throws.
        /// </summary>
        public Bitmap GetBackgroundBitmap(int id)
        {
            var metrics = WindowManager.DefaultDisplay;
            int width = metrics.Width;
            int height = metrics.Height;

            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            options.InScaled = false;

            BitmapFactory.DecodeResource(Instance.Resources, ChangeBackground.imageBgId[id], options);

            options.InSampleSize = BitmapUtils.CalculateInSampleSize(options, width, height);
            options.InJustDecodeBounds = false;

            return BitmapFactory.DecodeResource(this.Resources, ChangeBackground.imageBgId[id], options);
        }

        /**
	    *
	    * Opens photo associated with user's contact.
	    *
	    * @param contactId the contact ID
	    * @return A Bitmap instance or null if user does not have a photo
	    *
	    */
        public Bitmap openPhoto(long contactId)
        {
            var contactUri = Android.Content.ContentUris.WithAppendedId(Android.Provider.ContactsContract.Contacts.ContentUri, contactId);
            var photoUri = Android.Net.Uri.WithAppendedPath(contactUri, "photo");
            // Reads the single data15 column, the photo blob, so the blob is at index 0; the
            // cursor is closed in finally on every path.
            var cursor = ContentResolver.Query(photoUri, new string[] { "data15" }, null, null, null);
            if (cursor == null)
            {
                return null;
            }
            try
            {
                if (cursor.MoveToFirst())
                {
                    byte[] data = cursor.GetBlob(0);
                    if (data != null)
                    {
                        return BitmapFactory.DecodeStream(new MemoryStream(data));
                    }
                }
            }
            finally
            {
                cursor.Close();
            }

            return null;
        }

        /// <summary>
        /// Wraps the parts into a MessageClass, sends it on the one-to-one or group path and resets
        /// the tab panel. RunOnUiThread runs the block at once when the caller is already on the UI
        /// thread, as the voice path is.
        /// </summary>
        public void SendMessage(MessageType messageType, string body, string imageUrl, string par1)
        {
            var messageClass = new MessageClass
            {
                Type = messageType,
                Body = body,
                Image = imageUrl,
                Par1 = par1
            };

            if (messageClass != null)
            {
                if (ChatType == ChatType.Chat)
                {
                    SendMessage(messageClass);
                }
                else
                {
                    SendGroupMessage(messageClass);
                }
            }
            RunOnUiThread(() =>
            {
                SetMainTab(ChatTabType.None);

                lvChat.Post(() => ScrollMyListViewToBottom());

                ActionsTabVisibility(false);
            });
        }

        /// <summary>
        /// Builds and queues a one-to-one message on a thread pool thread. The list row is posted
        /// to the UI thread, so it may appear after the history write. Validity is not set, so it
        /// keeps default(DateTime), which is DateTime.MinValue, and never expires in OnResume.
        /// </summary>
        public void SendMessage(MessageClass messageClass)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var content = MessageUtil.Encode(messageClass);
                BL.Message message = new BL.Message
                {
                    Receiver = receiverName,
                    Sender = UserName,
                    Stamp = DateTime.Now,
                    Text = content,
                    Seen = true,
                    Status = MessageStatus.Sending
                };

                RunOnUiThread(() =>
                {
                    if (messageClass != null)
                        AddChatMessage(message, messageClass);
                });

                GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateChatHistoryItem(message, receiverName, ChatType);
                _messageQueue.SendMessage(receiverName, content, null).ContinueWith(s =>
                {
                    GemApp.Bootstrapper.Resolve<CacheUtils>().AddMessage(s.Result, receiverName, message);
                    GemApp.Bootstrapper.Resolve<JabberUtils>().AddSentId(s.Result);
                });
            });
        }

        /// <summary>
        /// Same flow as the one-to-one overload but queues a group message, which also carries
        /// UserName as the sender.
        /// </summary>
        public void SendGroupMessage(MessageClass messageClass)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var content = MessageUtil.Encode(messageClass);
                BL.Message message = new BL.Message
                {
                    Receiver = receiverName,
                    Sender = UserName,
                    Stamp = DateTime.Now,
                    Text = content,
                    Seen = true,
                    Status = MessageStatus.Sending
                };

                RunOnUiThread(() =>
                {
                    if (messageClass != null)
                        AddChatMessage(message, messageClass);
                });

                GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateChatHistoryItem(message, receiverName, ChatType);
                _messageQueue.SendGroupMessage(receiverName, UserName, content, null).ContinueWith(s =>
                {
                    GemApp.Bootstrapper.Resolve<CacheUtils>().AddMessage(s.Result, receiverName, message);
                    GemApp.Bootstrapper.Resolve<JabberUtils>().AddSentId(s.Result);
                });
            });
        }

        /// <summary>
        /// Item 0 follows menuVisibility, and item 1 is shown only once a chat history exists; the
        /// indices follow the order in menu_chat. AddChatMessage calls InvalidateOptionsMenu, so
        /// item 1 appears after the first message.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_chat, menu);

            if (menuVisibility)
            {
                menu.GetItem(0).SetVisible(true);
            }
            else
            {
                menu.GetItem(0).SetVisible(false);
            }

            if (GemApp.Bootstrapper.Resolve<CacheUtils>().CheckChatHistory(receiverName))
            {
                menu.GetItem(1).SetVisible(true);
            }
            else
            {
                menu.GetItem(1).SetVisible(false);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Clearing Sender stops incoming messages and delayed seen-marking from treating this chat
        /// as on screen while it is paused.
        /// </summary>
        protected override void OnPause()
        {
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("ChatActivity OnPause");

            GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender = string.Empty;
            SubscribeJabber(false);

            base.OnPause();
        }

        /// <summary>
        /// Rebuilds the list from the database. Example with portionCount 10: 25 unseen on a fresh
        /// start loads 25; a restored lastSeenRowId of 30 with 3 unseen loads 30; a fresh start
        /// with 4 unseen loads 10. Expired secured messages are then deleted, the adapter is
        /// replaced, events are subscribed, any ResendText is sent, the selection is restored and
        /// messages are marked seen after one second.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("ChatActivity OnResume");
                allMessageSeenFlag = false;
                lastRowId = 0;
                mSwipeRefreshLayout.Enabled = true;

                // Creates the chat table the first time this conversation is opened, so the
                // history query has a table to read.
                if (!GemApp.Bootstrapper.Resolve<CacheUtils>().CheckChatHistory(receiverName))
                {
                    DBManager._repository.CreateChatTable(receiverName);
                }

                var messageCount = portionCount;

                if (history != null && history.UnseenMessageCount > portionCount)
                {
                    messageCount = lastSeenRowId + history.UnseenMessageCount;
                }
                else if (lastSeenRowId != 0)
                {
                    messageCount = lastSeenRowId;
                }
                else
                {
                    messageCount = portionCount;
                }

                // Shows the new-messages label only when resuming with a saved position and unread
                // messages waiting.
                if (lastSeenRowId != 0 && history != null && history.UnseenMessageCount > 0)
                {
                    tvNewMessages.Visibility = ViewStates.Visible;
                }

                List<BL.Message> messagesFromDB = DBManager._repository.GetChatHistory(receiverName, lastRowId, messageCount);
                messagesFromDB.Reverse();

                if (messagesFromDB.Count() > 0)
                    lastRowId += messagesFromDB.Count();

                var messages = new List<BL.Message>();

                foreach (var message in messagesFromDB)
                {
                    // Expired messages are collected first and removed afterwards, because
                    // removing from a List inside its own foreach throws
                    // InvalidOperationException.
                    if (message.Validity != DateTime.MinValue)
                    {
                        if (message.Validity <= DateTime.Now)
                        {
                            DBManager._repository.DeleteMessage(message, receiverName);

                            messages.Add(message);
                        }
                    }
                }

                foreach (var message in messages)
                {
                    messagesFromDB.Remove(message);
                }

                List<MessageAdapterItem> items = messagesFromDB.Select(x => new MessageAdapterItem(x.Sender == UserName, receiverName, x, MessageUtil.Decode(x.Text), ChatType)).ToList();

                var leftImageUrl =
                    receiverGemUser != null && !string.IsNullOrEmpty(receiverGemUser.SmallPhotoUrl) ? GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(receiverGemUser.SmallPhotoUrl) : null;

                var rightImageUrl =
                    userMine != null && !string.IsNullOrEmpty(userMine.SmallPhotoUrl) ? GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(userMine.SmallPhotoUrl) : null;

                adapter = new DiscussArrayAdapter(this, items, leftImageUrl, rightImageUrl);

                lvChat.Adapter = adapter;

                SubscribeJabber(true);

                if (!string.IsNullOrEmpty(ResendText))
                {
                    if (ChatType == ChatType.Chat)
                        SendMessage(MessageUtil.Decode(ResendText));
                    else
                        SendGroupMessage(MessageUtil.Decode(ResendText));

                    ResendText = null;
                }

                // A fresh open jumps to the first unseen message, or the last one; a restored one
                // returns to the saved first visible row.
                if (adapter.Count > 0 && lastSeenRowId == 0)
                {
                    lvChat.SetSelection(adapter.FirstUnseenPositionOrLast);
                }
                else
                {
                    lvChat.SetSelection(lastSeenRowListId);
                }

                // The scroll listener is attached only after the adapter is in place, so OnScroll
                // sees the new item count.
                lvChat.SetOnScrollListener(this);

                if (history != null && history.UnseenMessageCount > 0)
                {
                    handler.PostDelayed(() =>
                    {
                        GemApp.Bootstrapper.Resolve<CacheUtils>().SetAllMessageSeen(receiverName, ChatType);
                    }, 1000);
                }

                // Clears this chat's notifications and marks it as the chat on screen.
                GemApp.Bootstrapper.Resolve<NotificationUtils>().CleanNotificationByPhone(receiverName);
                GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender = receiverName;
            }
            catch (Exception ex)
            {
                GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(ex);
            }

            base.OnResume();
        }

        /// <summary>
        /// lastRowId is copied both to the field, for when this instance is resumed again, and to
        /// the bundle, for when it is recreated. lastSeenRowListId is kept only in the field, so
        /// after recreation it is 0.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle savedInstanceState)
        {
            base.OnSaveInstanceState(savedInstanceState);
            lastSeenRowId = lastRowId;
            lastSeenRowListId = lvChat.FirstVisiblePosition;
            savedInstanceState.PutInt("lastSeenRowId", lastRowId);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            lastSeenRowId = savedInstanceState.GetInt("lastSeenRowId");
        }

        /// <summary>
        /// Stops audio playback. When no DashboardActivity instance exists it logs out of Jabber,
        /// moves the task to the back, cleans up and finishes; otherwise normal back navigation
        /// applies.
        /// </summary>
        public override void OnBackPressed()
        {
            SubscribeJabber(false);

            AudioPlayerAndRecorder.Instance.Stop();

            if (DashboardActivity.Instance == null)
            {
                GemApp.Bootstrapper.Resolve<JabberUtils>().Logout();

                MoveTaskToBack(true);

                InitUtil.Clean();

                this.Finish();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Must run on the UI thread. A message from the other side that arrives while the user is
        /// scrolled up shows the new-messages label instead of scrolling. Otherwise the list
        /// scrolls, and seen messages also jump the selection to the end. lastRowId grows by one so
        /// paging still follows the rows shown.
        /// </summary>
        public void AddChatMessage(BL.Message message, MessageClass messageClass)
        {
            adapter.Add(new MessageAdapterItem(message.Sender == UserName, receiverName, message, messageClass, ChatType));
            adapter.NotifyDataSetChanged();

            if (notOnBottom && message.Sender != UserName)
            {
                tvNewMessages.Visibility = ViewStates.Visible;
            }
            else
            {
                lvChat.Post(() => ScrollMyListViewToBottom());
                if (message.Seen)
                {
                    lvChat.SetSelection(adapter.Count - 1);
                }
            }
            lastRowId++;
            InvalidateOptionsMenu();
            // Re-read so the unseen count and last-message data used elsewhere stay current after
            // the add.
            history = GemApp.Bootstrapper.Resolve<CacheUtils>().GetHistoryListItem(receiverName);
        }

        /// <summary>
        /// Shows the typing label only when the list is at its bottom and hides it after 2 seconds.
        /// Each notice schedules its own hide, so repeated notices can hide the label 2 seconds
        /// after the earliest.
        /// </summary>
        public void ShowComposing()
        {
            if (!notOnBottom)
            {
                RunOnUiThread(() =>
                    {
                        tvComposing.Visibility = ViewStates.Visible;
                    });

                handler.PostDelayed(() => RunOnUiThread(HideComposing), 2000);
            }
        }

        public void HideComposing()
        {
            tvComposing.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Marshals every event to the UI thread and dispatches on its type. One-to-one events are
        /// matched on Owner, group events on GroupChat, and group events whose id this client sent
        /// are skipped via CheckSentId. A message is marked seen when its chat is on screen, and it
        /// is added only when it has text and the adapter does not already hold it.
        /// </summary>
        public void MessageReceiveChanged(object sender, Gem.Jabber.ReceiveMesageEventArgs data)
        {
            RunOnUiThread(() =>
            {
                switch (data.Type)
                {
                    case "chat":
                        var name = data.Owner;

                        if (name != receiverName)
                        {
                            // Returning from the lambda only drops this event; the dispatcher is
                            // not affected.
                            return;
                        }

                        if (string.IsNullOrEmpty(data.Owner))
                        {
                            name = GemConstants.Spam;
                        }

                        var message = new BL.Message
                        {
                            JabberId = data.Id,
                            Receiver = UserName,
                            Sender = name,
                            Stamp = data.Stamp,
                            Text = data.Text,
                            Status = MessageStatus.Seen
                        };

                        if (GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.Owner ||
                            GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.GroupChat)
                        {
                            message.Seen = true;
                        }

                        if (data.Text != null && !adapter.IsExist(message))
                        {
                            AddChatMessage(message, MessageUtil.Decode(message.Text));
                        }
                        break;
                    case "chathistory":
                        var nameHistory = data.Owner;
                        
                        if (nameHistory != receiverName)
                        {
                            return;
                        }

                        if (string.IsNullOrEmpty(data.Owner))
                        {
                            nameHistory = GemConstants.Spam;
                        }

                        var messageHistory = new BL.Message
                        {
                            JabberId = data.Id,
                            Receiver = UserName,
                            Sender = nameHistory,
                            Stamp = data.Stamp,
                            Text = data.Text,
                            Status = MessageStatus.Seen
                        };

                        if (GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.Owner ||
                            GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.GroupChat)
                        {
                            messageHistory.Seen = true;
                        }

                        if (data.Text != null && !adapter.IsExist(messageHistory))
                        {
                            AddChatMessage(messageHistory, MessageUtil.Decode(messageHistory.Text));
                        }
                        break;
                    case "groupchat":
                        // Skips the echo of this client's own group messages, whose ids
                        // SendMessage and SendGroupMessage record with AddSentId.
                        if (!GemApp.Bootstrapper.Resolve<JabberUtils>().CheckSentId(data.Id))
                        {
                            var nameGroup = data.Owner;

                            if (data.GroupChat != receiverName)
                            {
                                return;
                            }

                            if (string.IsNullOrEmpty(data.Owner))
                            {
                                nameGroup = GemConstants.Spam;
                            }

                            var messageGroup = new BL.Message
                            {
                                JabberId = data.Id,
                                Receiver = UserName,
                                Sender = nameGroup,
                                Stamp = data.Stamp,
                                Text = data.Text,
                                Status = MessageStatus.Seen
                            };

                            if (GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.Owner ||
                                GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.GroupChat)
                            {
                                messageGroup.Seen = true;
                            }

                            if (data.Text != null && !adapter.IsExist(messageGroup))
                            {
                                AddChatMessage(messageGroup, MessageUtil.Decode(messageGroup.Text));
                            }
                        }
                        break;
                    case "groupchathistory":
                        if (!GemApp.Bootstrapper.Resolve<JabberUtils>().CheckSentId(data.Id))
                        {
                            var nameGroupHist = data.Owner;

                            if (data.GroupChat != receiverName)
                            {
                                return;
                            }

                            if (string.IsNullOrEmpty(data.Owner))
                            {
                                nameGroupHist = GemConstants.Spam;
                            }

                            var messageGroupHist = new BL.Message
                            {
                                JabberId = data.Id,
                                Receiver = UserName,
                                Sender = nameGroupHist,
                                Stamp = data.Stamp,
                                Text = data.Text,
                                Status = MessageStatus.Seen
                            };

                            if (GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.Owner ||
                                GemApp.Bootstrapper.Resolve<NotificationUtils>().Sender == data.GroupChat)
                            {
                                messageGroupHist.Seen = true;
                            }

                            if (data.Text != null && !adapter.IsExist(messageGroupHist))
                            {
                                AddChatMessage(messageGroupHist, MessageUtil.Decode(messageGroupHist.Text));
                            }
                        }
                        break;
                    // A group subject change retitles the screen only for this group.
                    case "subject":
                        if (receiverName == data.GroupChat)
                        {
                            SetActionBarTitle(data.Text);
                        }

                        break;
                    // Composing notices from other chats are ignored.
                    case "composing":
                        if (data.Owner == receiverName)
                        {
                            ShowComposing();
                        }

                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Shows the error text as a toast only when GemConstants.ToastVisibility is set, posting
        /// through the static handler so it works from any thread.
        /// </summary>
        public override void ErrorChanged(object sender, Gem.Jabber.ErrorEventArgs data)
        {
            if (GemConstants.ToastVisibility)
            {
                handler.Post(() => Toast.MakeText(ChatActivity.Instance, data.Exception.Message, ToastLength.Short).Show());
            }
        }

        /// <summary>
        /// Posts the scroll so it runs after the list has laid out the newest row, targeting
        /// position Count minus 1.
        /// </summary>
        public void ScrollMyListViewToBottom()
        {
            lvChat.Post(() =>
            {
                lvChat.SmoothScrollToPosition(adapter.Count - 1);
            });
        }

        /// <summary>
        /// Home goes through OnBackPressed, so its logout path applies too. Add saves the contact
        /// and refreshes the device contacts only when the contacts adapter exists. Settings opens
        /// ChatSettings with SettingsId, and OnActivityResult applies the result.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;

                case Resource.Id.add:
                    AddContact(receiverGemUser);
                    if(ContactsTabFragment.contactsAdapter != null)
                    GemApp.Bootstrapper.Resolve<CacheUtils>().UpdateContactsFromDevice();
                    return true;

                case Resource.Id.settings:
                    var intent = new Intent(this, typeof(ChatSettings));
                    intent.AddFlags(ActivityFlags.NoAnimation);
                    intent.PutExtra(GemConstants.ChatServiceName, receiverName);
                    StartActivityForResult(intent, SettingsId);
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Inserts a raw contact and its data rows in one batch. Back reference 0 fills each data
        /// row's RawContactId with the id of the first insert, and null account type and name make
        /// it a local contact. The phone row has a custom type labelled "Mobile". After it is
        /// saved, the add item is hidden and the system show-or-create screen opens for the tel:
        /// number.
        /// </summary>
        public void AddContact(Contact contact)
        {
            List<ContentProviderOperation> ops = new List<ContentProviderOperation>();
            try
            {
                var raw_contact_insert_op = ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri);
                raw_contact_insert_op.WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountType, null);
                raw_contact_insert_op.WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountName, null);
                ops.Add(raw_contact_insert_op.Build());

                var name_insert_op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                name_insert_op.WithValueBackReference(ContactsContract.CommonDataKinds.Event.InterfaceConsts.RawContactId, 0);
                name_insert_op.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.StructuredName.ContentItemType);
                name_insert_op.WithValue(ContactsContract.CommonDataKinds.StructuredName.InterfaceConsts.Data2, contact != null ? contact.Nickname : string.Empty);
                ops.Add(name_insert_op.Build());


                var number_insert_op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                number_insert_op.WithValueBackReference(ContactsContract.CommonDataKinds.Email.InterfaceConsts.RawContactId, 0);
                number_insert_op.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.Phone.ContentItemType);
                number_insert_op.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1, contact != null ? contact.Phone : receiverName);
                number_insert_op.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data2, (int)PhoneDataKind.Custom);
                number_insert_op.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data3, "Mobile");
                ops.Add(number_insert_op.Build());

                if (image != null)
                {
                    byte[] bytes;

                    using (var stream = new MemoryStream())
                    {
                        // PNG is lossless, so the quality argument is ignored here.
                        image.Compress(Bitmap.CompressFormat.Png, 0, stream);
                        bytes = stream.ToArray();
                    }

                    var photo_insert_op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    photo_insert_op.WithValueBackReference(ContactsContract.CommonDataKinds.Photo.InterfaceConsts.RawContactId, 0);
                    photo_insert_op.WithValue(ContactsContract.Data.InterfaceConsts.IsSuperPrimary, 1);
                    photo_insert_op.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.Photo.ContentItemType);
                    photo_insert_op.WithValue(ContactsContract.CommonDataKinds.Photo.InterfaceConsts.Data15, bytes);
                    ops.Add(photo_insert_op.Build());
                }

                ContentProviderResult[] contactAddOpResult = Instance.ContentResolver.ApplyBatch(ContactsContract.Authority, ops);

                menuVisibility = false;
                InvalidateOptionsMenu();

                Intent intent = new Intent("com.android.contacts.action.SHOW_OR_CREATE_CONTACT",
                    Android.Net.Uri.Parse(contact != null ? "tel:" + contact.Phone : "tel:" + receiverName));
                intent.PutExtra("com.android.contacts.action.FORCE_CREATE", true);
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex.Message + ex.StackTrace);
                Toast.MakeText(Instance, Resource.String.contact_save_error, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Passes the editable to SpannableToolsUtils.AddSmiles after every edit.
        /// </summary>
        void ITextWatcher.AfterTextChanged(IEditable s)
        {
            SpannableToolsUtils.AddSmiles(this, s);
        }

        void ITextWatcher.BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {

        }

        /// <summary>
        /// count 0 means a deletion with nothing inserted. With no selection, it looks back from
        /// start to the last '(' and, if that text plus ")" is a known emoticon, removes the whole
        /// code. Example: deleting ')' from "hi (abc)" leaves "hi (abc" with start 9; "(abc)" is
        /// checked, and if it is known the text becomes "hi " with the caret at 3.
        /// </summary>
        void ITextWatcher.OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            if (count == 0)
            {
                int selStart = etMessage.SelectionStart;
                int selEnd = etMessage.SelectionEnd;
                string str = etMessage.Text;

                if (selEnd - selStart == 0 && etString != str)
                {
                    try
                    {
                        // When no '(' precedes the caret, ind is -1 and Substring throws; the
                        // empty catch absorbs it and the text is left unchanged.
                        int ind = str.Substring(0, start).LastIndexOf('(');

                        string emotion;

                        emotion = str.Substring(ind, start - ind) + ")";

                        if (SpannableToolsUtils.Emoticons.Contains(emotion))
                        {
                            etMessage.Text = str.Substring(0, start - emotion.Length + 1);

                            // A code in the middle of the text is cut out and the text after it is
                            // kept. Example: "a(abc" + "b" with start 5 becomes "ab" with the
                            // caret at 1.
                            if (start < str.Length)
                            {
                                etMessage.Text =
                                    str.Substring(0, ind) + str.Substring(start, str.Length - start);
                                etMessage.SetSelection(start - emotion.Length + 1);

                            }
                            else
                            {
                                etMessage.Text = str.Substring(0, start - emotion.Length + 1);
                                etMessage.SetSelection(start - emotion.Length + 1);
                            }
                            // Recorded so that a callback which finds this same text does not
                            // search again.
                            etString = etMessage.Text;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Typing while the voice tab is open switches back to text mode, and the send icon
            // follows whether the box is empty.
            if (string.IsNullOrEmpty(etMessage.Text))
            {
                ivSendMessage.SetImageResource(Resource.Drawable.chat_btn_send);
            }
            else
            {
                if (sendingVoice)
                {
                    VoiceMessageVisibility(false);
                }
                ivSendMessage.SetImageResource(Resource.Drawable.chat_btn_send_active);
            }
        }
    }
}
