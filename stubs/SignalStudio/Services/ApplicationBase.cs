// Stand-in for the Signal Studio host framework: the application, root of the models and holder of the host services.
using System;
using System.Collections.Generic;

namespace SignalStudio
{
    /// <summary>
    /// The application: the MATLAB workspace and the services (Log, ExportServiceBase, ...) its models get.
    /// </summary>
    public class ApplicationBase
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public MatlabModel MatlabModel { get; set; } = new MatlabModel();

        /// <summary>Makes the service the one that models below this application get for T.</summary>
        public void Register<T>(T service) where T : class
        {
            services[typeof(T)] = service;
        }

        /// <summary>The service registered for T, or null.</summary>
        public T GetService<T>() where T : class
        {
            return services.TryGetValue(typeof(T), out var service) ? (T)service : null;
        }
    }

    /// <summary>
    /// The one process-wide instance of T.
    /// </summary>
    public static class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}
