/*
 * A request goes to the container only when it has no contract and SetLifetimeScope has already
 * been called; until then, every lookup is served by the fallback alone. All registration,
 * unregistration and callbacks go to the fallback, so the container is only read from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Splat;

namespace RenraZo.Mobile.TalveTro.Bootstrap
{
    /// <summary>
    /// Splat's locator over the app's container: a service the container has comes from there,
    /// anything else (ReactiveUI's own services) from Splat's resolver, which also takes every
    /// registration made through Splat.
    /// </summary>
    public class AutofacSplatResolver : IDependencyResolver
    {
        /// <summary>
        /// The resolver that was Splat's locator before this one took its place.
        /// </summary>
        private readonly IDependencyResolver _fallback;
        /// <summary>
        /// Stays null until SetLifetimeScope runs.
        /// </summary>
        private ILifetimeScope _lifetimeScope;

        public AutofacSplatResolver(IDependencyResolver fallback)
        {
            _fallback = fallback;
        }

        public void SetLifetimeScope(ILifetimeScope lifetimeScope) => _lifetimeScope = lifetimeScope;

        public object GetService(Type serviceType, string contract = null)
        {
            // A contract always skips the container. For example, GetService(typeof(IFoo), "x")
            // asks the fallback even when the container has IFoo, and so does a type the container
            // cannot resolve.
            return serviceType != null && contract == null && _lifetimeScope != null && _lifetimeScope.TryResolve(serviceType, out var service)
                ? service
                : _fallback.GetService(serviceType, contract);
        }

        public IEnumerable<object> GetServices(Type serviceType, string contract = null)
        {
            // Autofac resolves an IEnumerable of an unregistered type as an empty list. The
            // container's instances come first, then the fallback's, so a service known to both is
            // listed once from each.
            var own = serviceType != null && contract == null && _lifetimeScope != null
                ? ((IEnumerable<object>)_lifetimeScope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType))).ToList()
                : new List<object>();
            return own.Concat(_fallback.GetServices(serviceType, contract)).ToList();
        }

        public bool HasRegistration(Type serviceType, string contract = null)
        {
            // The "== true" makes a null scope count as not registered, so the question falls
            // through to the fallback.
            return (serviceType != null && contract == null && _lifetimeScope?.IsRegistered(serviceType) == true) || _fallback.HasRegistration(serviceType, contract);
        }

        /// <summary>
        /// A factory registered here is served to GetService only when the container lacks that
        /// type, since the container is asked first.
        /// </summary>
        public void Register(Func<object> factory, Type serviceType, string contract = null) => _fallback.Register(factory, serviceType, contract);

        public void UnregisterCurrent(Type serviceType, string contract = null) => _fallback.UnregisterCurrent(serviceType, contract);

        public void UnregisterAll(Type serviceType, string contract = null) => _fallback.UnregisterAll(serviceType, contract);

        public IDisposable ServiceRegistrationCallback(Type serviceType, string contract, Action<IDisposable> callback) =>
            _fallback.ServiceRegistrationCallback(serviceType, contract, callback);

        /// <summary>
        /// Disposes only the fallback; the lifetime scope given through SetLifetimeScope is left
        /// untouched.
        /// </summary>
        public void Dispose() => _fallback.Dispose();
    }
}
