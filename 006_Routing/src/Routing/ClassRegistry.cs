using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// One shared instance per class for the panes of one plug-in instance: the data updater, the
    /// information pane and the catalogue tiles that the planning and charts panes both show.
    /// </summary>
    internal class ClassRegistry
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        internal void RegisterClass<T>(T instance) where T : class
        {
            instances[typeof(T)] = instance;
        }

        /// <summary>
        /// Null when no instance of the class is registered.
        /// </summary>
        internal T LookupClass<T>() where T : class
        {
            object instance;
            instances.TryGetValue(typeof(T), out instance);
            return (T)instance;
        }

        /// <summary>
        /// Throws when no instance of the class is registered.
        /// </summary>
        internal T GetRequiredClass<T>() where T : class
        {
            T instance = LookupClass<T>();
            if (instance == null)
            {
                throw new InvalidOperationException(typeof(T).FullName);
            }
            return instance;
        }

        internal T Resolve<T>() where T : class
        {
            return GetRequiredClass<T>();
        }

        /// <summary>
        /// The registered instance, or a new one from create that is registered first.
        /// </summary>
        internal T GetOrAdd<T>(Func<T> create) where T : class
        {
            T instance = LookupClass<T>();
            if (instance == null)
            {
                instance = create();
                RegisterClass<T>(instance);
            }
            return instance;
        }

        internal T GetOrCreate<T>(Func<T> create) where T : class
        {
            return GetOrAdd<T>(create);
        }

        internal T Singleton<T>() where T : class, new()
        {
            return GetOrAdd<T>(() => new T());
        }
    }
}
