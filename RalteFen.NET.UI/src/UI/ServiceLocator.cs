using System;
using System.Collections.Generic;

namespace BeldeVia.UI
{
    /// <summary>
    /// The UI's services: for each service type a factory registered by the program (the GUI's
    /// RalteFenSuiteServiceLocator, the plug-ins), asked for a new instance at each use.
    /// </summary>
    public sealed class ServiceLocator : IDisposable
    {
        private static ServiceLocator instance;
        private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// The locator, made at first use.
        /// </summary>
        public static ServiceLocator Instance => instance ?? (instance = new ServiceLocator());

        /// <summary>
        /// True once the locator has been made and not disposed.
        /// </summary>
        public static bool IsInitialized => instance != null;

        public void Register<T>(Func<T> factory) where T : class
        {
            lock (factories)
            {
                factories[typeof(T)] = factory;
            }
        }

        public void Unregister<T>()
        {
            lock (factories)
            {
                factories.Remove(typeof(T));
            }
        }

        /// <exception cref="LogicException">No factory is registered for T.</exception>
        public T GetNewInstance<T>() where T : class
        {
            Func<object> factory;
            lock (factories)
            {
                if (!factories.TryGetValue(typeof(T), out factory))
                {
                    throw new LogicException($"No {typeof(T).Name} is registered.");
                }
            }
            return (T)factory();
        }

        /// <summary>
        /// Forgets every factory; the next use makes a new locator.
        /// </summary>
        public void Dispose()
        {
            lock (factories)
            {
                factories.Clear();
            }
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
