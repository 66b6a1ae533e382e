/*
 * Links action bar tabs to ViewPager pages so that choosing either selects the other. The
 * constructor makes itself the pager's adapter and page listener; AddTab stores a TabInfo as the
 * tab's tag and registers the tab. A page change selects the action bar tab at the same position,
 * and a tab selection finds its TabInfo in mTabs and moves the pager to that index, so tab order
 * and page order must match.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Java.Lang;
using System.Collections.Generic;
using System.Linq;

namespace Gem.Droid
{
    public class TabsAdapter : FragmentPagerAdapter, ActionBar.ITabListener, ViewPager.IOnPageChangeListener
    {
        private Android.Content.Context mContext;
        private Android.App.ActionBar mActionBar;
        private ViewPager mViewPager;
        /// <summary>
        /// Each record's index is both its tab position and its page position.
        /// </summary>
        private List<TabInfo> mTabs = new List<TabInfo>();

        /// <summary>
        /// Tab tag payload; OnTabSelected matches tabs to pages by this object's reference.
        /// </summary>
        private class TabInfo : Java.Lang.Object
        {
            public object clss;
            public Bundle args;

            public TabInfo(object _class, Bundle _args)
            {
                clss = _class;
                args = _args;
            }
        }

        public TabsAdapter(DashboardActivity activity, ViewPager pager) : base(activity.SupportFragmentManager)
        {
            mContext = activity;
            mActionBar = activity.ActionBar;
            mViewPager = pager;
            mViewPager.Adapter = this;
            mViewPager.SetOnPageChangeListener(this);
        }

        public void AddTab(Android.App.ActionBar.Tab tab, object clss, Bundle args)
        {
            TabInfo info = new TabInfo(clss, args);
            tab.SetTag(info);
            tab.SetTabListener(this);
            mTabs.Add(info);
            mActionBar.AddTab(tab);
            // Makes the pager pick up the larger Count.
            NotifyDataSetChanged();
        }

        #region FragmentPagerAdapter methods

        public override int Count
        {
            get { return mTabs.Count; }
        }

        /// <summary>
        /// Pages are fixed by position: 0 chat history, 1 contacts, 2 games, 3 settings; any other
        /// position gives null, so only four tabs map to pages.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new ChatHistoryTabFragment();
                case 1:
                    return new ContactsTabFragment();
                case 2:
                    return new GamesTabFragment();
                case 3:
                    return new SettingsTabFragment();
            }
            return null;
        }

        #endregion

        #region ViewPager.IOnPageChangeListener methods

        void ViewPager.IOnPageChangeListener.OnPageSelected(int position)
        {
            // Keeps the action bar in step when the user swipes.
            mActionBar.SetSelectedNavigationItem(position);
        }

        void ViewPager.IOnPageChangeListener.OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        void ViewPager.IOnPageChangeListener.OnPageScrollStateChanged(int state)
        {
        }

        #endregion

        #region ActionBar.ITabListener methods

        public void OnTabSelected(Android.App.ActionBar.Tab tab, Android.App.FragmentTransaction ft)
        {
            // When the tab is selected, switch to the
            // corresponding page in the ViewPager.
            object tag = tab.Tag;
            for (int i = 0; i < mTabs.Count(); i++)
            {
                // Reference comparison against the tag set in AddTab; the pager then jumps without
                // smooth scrolling.
                if (mTabs[i] == tag as Java.Lang.Object)
                {
                    mViewPager.SetCurrentItem(i, false);
                }
            }
        }

        public void OnTabUnselected(Android.App.ActionBar.Tab tab, Android.App.FragmentTransaction ft)
        {
        }

        public void OnTabReselected(Android.App.ActionBar.Tab tab, Android.App.FragmentTransaction ft)
        {
        }

        #endregion
    }
}
