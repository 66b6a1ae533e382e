using Android.App;

namespace Gem.Droid
{
    /// <summary>
    /// The app's Application: creates the bootstrapper every screen resolves its services from.
    /// </summary>
    [Application]
    public class GemApp : Application
    {
        public static AndroidBootstrapper Bootstrapper { get; private set; }

        public override void OnCreate()
        {
            base.OnCreate();
            Bootstrapper = new AndroidBootstrapper(ApplicationContext);
        }
    }
}
