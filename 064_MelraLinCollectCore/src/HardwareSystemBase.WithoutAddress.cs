/*
 * Base for hardware systems that stores a one-element Types array and gives a Dispose that acts
 * once; subclasses supply the connectivity service and initializer, and an override that skips the
 * base call leaves the flag unset.
 */
using System;

namespace MelraLin.Collect.Core
{
    public abstract class HardwareSystemBase<TType, TIdentifier> :
        IHardwareSystem<TType, TIdentifier>, IDisposable
    {
        private bool _isDisposed;

        protected HardwareSystemBase(TType type)
        {
            Types = new[] { type };
        }

        public TType[] Types { get; }

        public abstract IHardwareSystemConnectivityService<TType, TIdentifier> ConnectivityService { get; }

        public abstract IHardwareSystemInitializer Initializer { get; }

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            try
            {
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
