/*
 * Exposes an Autofac lifetime scope through the standard IServiceProvider interface.
 */
using System;
using Autofac;

namespace MelraLin.MotionCatalyst.Contexts.Persistence
{
    public sealed class AutofacServiceProvider : IServiceProvider
    {
        private readonly ILifetimeScope _lifetimeScope;

        public AutofacServiceProvider(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope ?? throw new ArgumentNullException(nameof(lifetimeScope));
        }

        public object GetService(Type serviceType)
        {
            // ResolveOptional yields null for unregistered types rather than throwing, as
            // IServiceProvider callers expect.
            return _lifetimeScope.ResolveOptional(serviceType);
        }
    }
}
