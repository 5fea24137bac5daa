/*
 * Checks that the services in an Autofac component registry can be resolved from a lifetime scope.
 * ValidateRegistrations first groups the registrations by service type, leaving out keyed services
 * and types with no namespace, and then resolves each service type once through the scope. A
 * failing resolution throws out of the call. Any resolved instance that is IDisposable is kept in
 * a group, and the whole group is disposed when the validator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;
using MelraLin.Utils;

namespace TelnoRen.Utilities.Autofac
{
    // This class validates an autofac configuration
    public class AutofacValidator : IDisposable
    {
        private readonly IComponentRegistry _registry;
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// Keeps the instances created during validation alive until Dispose releases them
        /// together.
        /// </summary>
        private readonly DisposableGroup _cd = new DisposableGroup();

        public AutofacValidator([Lend] IComponentRegistry registry, ILifetimeScope scope)
        {
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
            _scope = scope ?? throw new ArgumentNullException(nameof(scope));
        }

        public void Dispose()
        {
            _cd.Dispose();
        }

        public void ValidateRegistrations()
        {
            var registrations = GetRegistrations();
            Validate(registrations);
        }

        private void Validate(IDictionary<Type, IList<Type>> registrations)
        {
            foreach (var (svcType, _) in registrations)
            {
                // Resolving by type throws if a dependency cannot be supplied, so validation stops
                // at the first failure.
                if (ResolutionExtensions.Resolve(_scope, svcType) is IDisposable t)
                    _cd.Add(t);
            }
        }

        private Dictionary<Type, IList<Type>> GetRegistrations()
        {
            var dict = new Dictionary<Type, IList<Type>>();

            foreach (var registration in _registry.Registrations)
            {
                // A component that exposes several services is listed under each of those service
                // types.
                foreach (var service in registration.Services.OfType<IServiceWithType>()
                             .Where(x => x.ServiceType.Namespace != null && !(x is KeyedService)))
                {
                    if (!dict.TryGetValue(service.ServiceType, out var list))
                    {
                        list = new List<Type>();
                        dict[service.ServiceType] = list;
                    }

                    list.Add(registration.Activator.LimitType);
                }
            }

            return dict;
        }
    }
}
