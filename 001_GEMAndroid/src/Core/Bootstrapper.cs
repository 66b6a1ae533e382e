using System;
using Autofac;
using Gem.Jabber;
using Gem.SQLite.BL.Managers;
using Gem.SQLite.DAL;

namespace Gem.Core
{
    /// <summary>
    /// Builds the app's Autofac container on first use: the platform half registers its services in
    /// PlatformInitialize, this half the ones it does not.
    /// </summary>
    public abstract class Bootstrapper
    {
        private readonly Lazy<IContainer> _container;

        protected Bootstrapper()
        {
            _container = new Lazy<IContainer>(Build);
        }

        protected abstract void PlatformInitialize(ContainerBuilder builder);

        public T Resolve<T>()
        {
            return _container.Value.Resolve<T>();
        }

        private IContainer Build()
        {
            var builder = new ContainerBuilder();
            PlatformInitialize(builder);
            builder.Register(x => JabberWrapper.Instance).InstancePerLifetimeScope();
            builder.Register(x => new DBManager(x.Resolve<DBRepository>())).InstancePerLifetimeScope();
            return builder.Build();
        }
    }
}
