// Stand-in for the Maps host's service container: hands out the services registered with it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Maps.Plugins.Interfaces
{
    public interface IServiceLocator
    {
        T GetService<T>();
    }

    public class ServiceLocator : Rendario.Applications.Perseus.Plugin.Interfaces.IServiceFactory
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public ServiceLocator Register<T>(T service)
        {
            services[typeof(T)] = service;
            return this;
        }

        /// <summary>Gets the service registered as T, else a registered service that is a T (one registered under a type that extends T).</summary>
        public T GetService<T>() => services.TryGetValue(typeof(T), out var service) ? (T)service
            : services.Values.OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException($"No {typeof(T).Name} is registered.");
    }
}

namespace Rendario.Applications.Perseus.Plugin.Interfaces
{
    /// <summary>The older name of the host's service container.</summary>
    public interface IServiceFactory : Maps.Plugins.Interfaces.IServiceLocator
    {
    }
}
