/*
 * Base for a hardware system that ties one device type to an abstract connectivity service and
 * initializer. IsAvailable follows the initializer's Initialized value. StartInitialization runs
 * the initializer and calls the OnPostInitialization hook only when it reports success. Dispose
 * only records, once, that it has run.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;

namespace MelraLin.Collect.Core
{
	public abstract class HardwareSystemBase<TType, TIdentifier, TAddress> : IHardwareSystem<TType, TIdentifier, TAddress>
		where TAddress : struct
	{
		private bool _isDisposed;

		protected HardwareSystemBase(TType type)
		{
			Types = [type];
		}

		public abstract IHardwareSystemConnectivityService<TType, TIdentifier, TAddress> ConnectivityService { get; }

		public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

		public abstract IHardwareSystemInitializer Initializer { get; }

		public TType[] Types { get; }

		public void StartInitialization()
		{
			if (Initializer.Initialize())
			{
				OnPostInitialization();
			}
		}

		protected virtual void OnPostInitialization()
		{
		}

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
