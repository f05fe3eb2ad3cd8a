/*
 * Gives static access to App.DependencyLocator through both read-only and mutable resolver
 * interfaces, plus extension methods that add typed, null-checked lookup and registration. Every
 * registration helper turns its input into a Func<object> factory passed to Register. The
 * difference between per-call, constant and lazy singleton registrations lies only in what that
 * factory returns.
 */
using Serilog;
using System;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    public static class Locator
    {
        /// <summary>
        /// Both properties return the same App.DependencyLocator object, so registrations made
        /// through CurrentMutable are visible through Current.
        /// </summary>
        public static IDependencyResolver Current => App.DependencyLocator;
        public static IMutableDependencyResolver CurrentMutable => App.DependencyLocator;
    }

    public static class DependencyResolverMixins
    {
        [CanBeNull]
        public static T GetService<T>(this IDependencyResolver This, string contract = null)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            // Casts the untyped result. For a value type T, a null result throws on unboxing
            // instead of returning default.
            return (T)This.GetService(typeof(T), contract);
        }

        public static IEnumerable<T> GetServices<T>(this IDependencyResolver This, string contract = null)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            // Cast<T> is lazy, so an element that is not a T throws only when the sequence is
            // enumerated.
            return This.GetServices(typeof(T), contract).Cast<T>();
        }

        public static IDisposable ServiceRegistrationCallback(this IMutableDependencyResolver This, Type serviceType, Action<IDisposable> callback)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            return This.ServiceRegistrationCallback(serviceType, null, callback);
        }

        public static void Register<T>(this IMutableDependencyResolver This, Func<T> factory, string contract = null)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            // The factory runs on every resolution, so it yields a new value each time if it
            // creates one.
            This.Register(() => factory(), typeof (T), contract);
        }

        public static void RegisterConstant(this IMutableDependencyResolver This, object value, Type serviceType, string contract = null)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            // The lambda captures value, so every resolution returns that same object.
            This.Register(() => value, serviceType, contract);
        }

        public static void RegisterConstant<T>(this IMutableDependencyResolver This, T value, string contract = null)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            if (value == null) throw new ArgumentNullException(nameof(value));
            This.RegisterConstant(value, typeof(T), contract);
        }

        public static void RegisterLazySingleton(this IMutableDependencyResolver This, Func<object> valueFactory, Type serviceType, string contract = null)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            if (valueFactory == null) throw new ArgumentNullException(nameof(valueFactory));
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            // With Lazy's default thread-safe mode, valueFactory runs once, on the first
            // resolution, and every later resolution returns that result. If the factory throws,
            // Lazy caches the exception and rethrows it on each resolution.
            var lazy = new Lazy<object>(valueFactory);
            This.Register(() => lazy.Value, serviceType, contract);
        }

        public static void RegisterLazySingleton<T>(this IMutableDependencyResolver This, Func<T> valueFactory, string contract = null)
        {
            if (This == null) throw new ArgumentNullException(nameof(This));
            if (valueFactory == null) throw new ArgumentNullException(nameof(valueFactory));
            This.RegisterLazySingleton(() => valueFactory(), typeof(T), contract);
        }
    }
}
