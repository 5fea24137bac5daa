/*
 * Base initializer that runs the subclass's InitializeInternal on each call until one succeeds,
 * then keeps returning true from the cached Initialized flag. Error and Warning raise ReactiveUI
 * change notifications. An exception from InitializeInternal is logged and reported as false,
 * which leaves Initialized unchanged.
 */
using System;
using ReactiveUI;

namespace MelraLin.Collect.Core
{
	public abstract class HardwareSystemInitializerBase : ReactiveObject, IHardwareSystemInitializer
	{
		private string _error;
		private string _warning;

		public string Error
		{
			get => _error;
			protected set => this.RaiseAndSetIfChanged(ref _error, value);
		}

		public bool Initialized { get; protected set; }

		public string Warning
		{
			get => _warning;
			protected set => this.RaiseAndSetIfChanged(ref _warning, value);
		}

		public bool Initialize()
		{
			if (Initialized)
			{
				return true;
			}

			try
			{
				return Initialized = InitializeInternal();
			}
			catch (Exception exception)
			{
				global::MotionCatalyst.Logging.Log.Collect.Error(exception, "Failed to initialize");
				return false;
			}
		}

		protected abstract bool InitializeInternal();
	}
}
