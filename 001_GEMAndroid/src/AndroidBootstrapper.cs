/*
 * Registers the Android implementations of the app's services with the Autofac container. The
 * constructor stores the Android context in a static field that the registration lambdas read only
 * when a service is resolved, so the bootstrapper must be constructed before anything is resolved.
 * The repository is one shared instance over a single connection; most other services live per
 * lifetime scope and pull their dependencies from that same scope.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Autofac;
using Gem.SQLite.DAL;
using Gem.Core;
using Gem.Jabber;

namespace Gem.Droid
{
    public class AndroidBootstrapper : Bootstrapper
    {
        public static Context _context;

        public AndroidBootstrapper(Context context)
        {
            _context = context;
        }

        protected override void PlatformInitialize(ContainerBuilder builder)
        {
            builder.Register(x => new DBRepository(new SqliteAndroid().GetConnection(), string.Empty)).SingleInstance();
            builder.RegisterType<TextAndDateUtils>().InstancePerLifetimeScope();
            // With no lifetime given, Autofac's default applies, so each resolve calls GetInstance
            // again.
            builder.Register(x => NotificationUtils.GetInstance(_context));
            builder.RegisterType<InsightsUtils>().InstancePerLifetimeScope();
            builder.Register(x => CacheUtils.Instance).InstancePerLifetimeScope();
            builder.Register(x => new RestUtils(_context, x.Resolve<CacheUtils>())).InstancePerLifetimeScope();
            builder.Register(x => new JabberUtils(
                x.Resolve<JabberWrapper>(),
                x.Resolve<CacheUtils>(),
                x.Resolve<TextAndDateUtils>(),
                x.Resolve<RestUtils>())).InstancePerLifetimeScope();
            builder.Register(c => new JabberMessageQueue(c.Resolve<JabberUtils>(), c.Resolve<JabberWrapper>())).InstancePerLifetimeScope();
            builder.Register(x => new StickerUtils(x.Resolve<CacheUtils>(), x.Resolve<RestUtils>())).InstancePerLifetimeScope();
			builder.Register(x => new GoogleAnalyticsService(_context)).InstancePerLifetimeScope();
        }
    }
}
