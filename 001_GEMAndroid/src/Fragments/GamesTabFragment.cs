using Android.OS;
using Android.Views;

namespace Gem.Droid
{
    /// <summary>
    /// The dashboard's games tab: its title.
    /// </summary>
    public class GamesTabFragment : BaseFragment
    {
        /// <summary>
        /// Only a static layout: no state and no handlers.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.FragmentGames, container, false);
        }
    }
}
