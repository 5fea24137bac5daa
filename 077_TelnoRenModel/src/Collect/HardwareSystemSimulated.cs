/*
 * Presents one simulated hardware system that serves force plates, pressure pads and video sources
 * together. Every connectivity-service property, across all the interfaces, returns the same
 * HardwareSystemSimulatedConnectivityService. That service is built from every value of the
 * force-plate and pressure-pad type enums. The force-plate and pressure-pad streamer factories
 * forward requests to its TryCreateStreamer, and the service itself acts as the video streamer
 * factory. Availability follows a dummy initializer that becomes initialized only when
 * StartInitialization is called, and Dispose releases the service.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;
using System;
using System.Linq;

namespace TelnoRen.Model.Collect
{
	public sealed class HardwareSystemSimulated : IHardwareSystemForcePlate, IHardwareSystemPressurePad, IHardwareSystemVideo, IHardwareSystemSimulated
	{
		private readonly HardwareSystemSimulatedConnectivityService _connectivityService;

		private readonly ForcePlateDeviceType[] _typesForcePlate;
		private readonly PressurePadDeviceType[] _typesPressurePad;

		public VideoSourceTypeEnum[] Types { get; } = [VideoSourceTypeEnum.Simulated];

		private bool _isDisposed;

		public HardwareSystemSimulated(
			GeneralSettings generalSettings,
			DebugSettings debugSettings,
			HardwareSettings hardwareSettings,
			IPrecisionClockFactory clockFactory,
			IPrecisionTimerFactory timerFactory,
			ISchedulers schedulers,
			ISimDeviceInventory inventory)
		{
			ArgumentNullException.ThrowIfNull(clockFactory);
			ArgumentNullException.ThrowIfNull(schedulers);
			ArgumentNullException.ThrowIfNull(inventory);

			// Every enum value is offered, so the simulation reports support for all pressure-pad
			// and force-plate types.
			_typesPressurePad = EnumExtensions.GetValues<PressurePadDeviceType>().ToArray();
			_typesForcePlate = EnumExtensions.GetValues<ForcePlateDeviceType>().ToArray();

			// The service has to exist before the factories below, whose lambdas read this field
			// each time a streamer is requested.
			_connectivityService = new HardwareSystemSimulatedConnectivityService(generalSettings, debugSettings, clockFactory, _typesPressurePad, _typesForcePlate, schedulers, timerFactory, inventory);
			Initializer = new DummyInitializer();
			_streamerFactoryForcePlate = new HardwareSystemStreamerFactoryGeneric<ForcePlateIdentifier, IForcePlateStreamer>(
				 createFunc: id => _connectivityService.TryCreateStreamer(id));
			_streamerFactoryPressurePad = new HardwareSystemStreamerFactoryGeneric<PressurePadIdentifier, IPressurePadStreamer>(
				 createFunc: id => _connectivityService.TryCreateStreamer(id));
		}

		public void Dispose()
		{
			if (_isDisposed)
				return;

			// The finally block marks the object disposed even if the service throws, so a later
			// call returns early instead of disposing again.
			try
			{
				_connectivityService.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#region IHardwareSystemInfo

#pragma warning disable CA1033 // Interface methods should be callable by child types
		/// <summary>
		/// Explicit implementations are needed because each hardware interface declares its own
		/// Types of a different element type. The public Types property serves the video interface.
		/// </summary>
		ForcePlateDeviceType[] IHardwareSystem<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Types => _typesForcePlate;

		PressurePadDeviceType[] IHardwareSystem<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Types => _typesPressurePad;

		public IHardwareSystemInitializer Initializer { get; }

#pragma warning restore CA1033

		/// <summary>
		/// WhenAnyValue emits the current Initialized value and then each change, so subscribers
		/// see false until StartInitialization runs and true afterwards.
		/// </summary>
		public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

		public void StartInitialization()
		{
			Initializer.Initialize();
		}

		#endregion IHardwareSystemInfo

		#region IHardwareSystemConnectivityService

		IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> IHardwareSystem<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress>.ConnectivityService
			=> _connectivityService;

		IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress> IHardwareSystem<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.ConnectivityService
			=> _connectivityService;

		/// <summary>
		/// Only the force-plate connectivity view is public. The video, pressure-pad and simulated
		/// views need a cast to their interface, yet they return this same instance.
		/// </summary>
		public IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService => _connectivityService;

		#endregion IHardwareSystemConnectivityService

		#region IHardwareSystemStreamer

		private readonly IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> _streamerFactoryForcePlate;

		IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> IHardwareSystemStreamer<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress, IForcePlateStreamer>.StreamerFactory
			=> _streamerFactoryForcePlate;

		private readonly IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> _streamerFactoryPressurePad;

		IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> IHardwareSystemStreamer<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress, IPressurePadStreamer>.StreamerFactory
			=> _streamerFactoryPressurePad;

		IHardwareSystemSimulatedConnectivityService IHardwareSystemSimulated.ConnectivityService => _connectivityService;

		/// <summary>
		/// The connectivity service also serves as the video streamer factory, so video streamers
		/// come straight from it and not from a generic factory.
		/// </summary>
		public IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _connectivityService;

		#endregion IHardwareSystemStreamer

		/// <summary>
		/// Stands in for a real initialization step. Nothing in this class sets Error or Warning.
		/// </summary>
		public sealed class DummyInitializer : ReactiveObject, IHardwareSystemInitializer
		{
			public string? Error { get; set; }

			public string? Warning { get; set; }

			private bool _initialized;

			public bool Initialized
			{
				get => _initialized;
				// RaiseAndSetIfChanged raises the change notification only when the value differs,
				// and IsAvailable observes that notification.
				set => this.RaiseAndSetIfChanged(ref _initialized, value);
			}

			/// <summary>
			/// Marks the initializer as initialized and reports success without other work.
			/// </summary>
			public bool Initialize()
			{
				Initialized = true;
				return true;
			}
		}
	}
}
