/*
 * Base for connectivity services that records the supported device types and gives a Dispose that
 * acts once; the force plate and pressure pad fakes derive from it, calling base.Dispose after
 * releasing their own lists.
 */
using System;

namespace MelraLin.Collect.Core
{
    public abstract class HardwareSystemConnectivityServiceBase<TType, TIdentifier> :
        IHardwareSystemConnectivityService<TType, TIdentifier>, IDisposable
    {
        private bool _isDisposed;

        protected HardwareSystemConnectivityServiceBase(TType type)
        {
            Types = new[] { type };
        }

        /// <summary>
        /// Keeps the caller's array itself, so later edits to that array show in Types.
        /// </summary>
        protected HardwareSystemConnectivityServiceBase(params TType[] types)
        {
            Types = types;
        }

        public abstract DynamicData.IObservableList<TIdentifier> Devices { get; }

        public TType[] Types { get; }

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
