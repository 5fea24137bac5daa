/*
 * Base for a connectivity service that exposes an observable list of device identifiers and an
 * optional address lookup per identifier, tagged with the device types it serves. The params
 * constructor keeps the caller's array itself as Types, so later changes to that array show
 * through.
 */
using System.Reactive.Linq;
using DynamicData;

namespace MelraLin.Collect.Core
{
	public abstract class HardwareSystemConnectivityServiceBase<TType, TIdentifier, TAddress> : IHardwareSystemConnectivityService<TType, TIdentifier, TAddress>
		where TAddress : struct
	{
		private bool _isDisposed;

		protected HardwareSystemConnectivityServiceBase(TType type)
		{
			Types = [type];
		}

		protected HardwareSystemConnectivityServiceBase(params TType[] types)
		{
			Types = types;
		}

		public abstract IObservableList<TIdentifier> Devices { get; }

		public abstract TAddress? TryGetAddress(TIdentifier identifier);

		public TType[] Types { get; }

		public virtual void Dispose()
		{
			if (_isDisposed)
				return;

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
