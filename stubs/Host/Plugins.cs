// Stands in for the host application: how it loads a plug-in and serves it its services.
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.ObjectBuilding;

namespace Oblatix.ManicTime.Shared.Plugins
{
    /// <summary>Marks the class that the host constructs to start a plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Oblatix.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Oblatix.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}

namespace Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>What the host tells a plug-in of itself: its folder and its specification.</summary>
    public class PluginContext(string contentDir, object spec)
    {
        public string ContentDir => contentDir;

        public object Spec => spec;
    }

    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>();

        void RegisterInstance<T>(T instance);
    }

    /// <summary>
    /// The host's container: the services that the configurators filled, with the instances
    /// registered later found first.
    /// </summary>
    public class ServiceContainer : IServiceLocator, IObjectBuilder, IServiceRegistry, IServiceProvider
    {
        private readonly Dictionary<Type, object> instances = new();
        private readonly IServiceProvider serviceProvider;

        public ServiceContainer(IServiceCollection services)
        {
            services.AddSingleton<IServiceLocator>(this);
            services.AddSingleton<IObjectBuilder>(this);
            services.AddSingleton<IServiceRegistry>(this);
            this.serviceProvider = services.BuildServiceProvider();
        }

        public object GetService(Type serviceType)
        {
            return this.instances.TryGetValue(serviceType, out var instance) ? instance : this.serviceProvider.GetService(serviceType);
        }

        public T GetInstance<T>()
        {
            return (T)this.GetService(typeof(T)) ?? this.Build<T>();
        }

        public T Build<T>()
        {
            return ActivatorUtilities.CreateInstance<T>(this);
        }

        public void RegisterInstance<T>()
        {
            this.RegisterInstance(this.Build<T>());
        }

        public void RegisterInstance<T>(T instance)
        {
            this.instances[typeof(T)] = instance;
        }
    }
}
