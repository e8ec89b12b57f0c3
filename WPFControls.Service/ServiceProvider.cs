namespace WPFControls.Service
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Registry of services by their interface; a singleton is made on its first request.
    /// </summary>
    public static class ServiceProvider
    {
        private static readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public static void Register<TService, TImplementation>(bool singleton) where TImplementation : TService, new()
        {
            if (singleton)
            {
                // The instance is made on the first GetService, not on registration, and Lazy
                // makes it only once.
                var instance = new Lazy<object>(() => new TImplementation());
                // Registering the same interface again replaces the earlier factory and its
                // instance.
                _factories[typeof(TService)] = () => instance.Value;
            }
            else
            {
                _factories[typeof(TService)] = () => new TImplementation();
            }
        }

        public static TService GetService<TService>()
        {
            // An interface never registered throws KeyNotFoundException.
            return (TService)_factories[typeof(TService)]();
        }
    }
}
