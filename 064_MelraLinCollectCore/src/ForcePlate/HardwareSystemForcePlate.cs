using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;
using System;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.Core.ForcePlate.Versions;

namespace MelraLin.Collect.Core.ForcePlate
{
  /// <summary>
  /// Represents a hardware system that manages force plate devices, including their connectivity, initialization, 
  /// and streaming.
  /// </summary>
  /// <remarks>
  /// This class integrates force plate connectivity services and device streaming capabilities to provide a
  /// unified interface for managing force plate hardware systems. It exposes properties and methods for
  /// initializing the system, monitoring its availability, and accessing streaming functionality.
  /// </remarks>
  public sealed class HardwareSystemForcePlate : IHardwareSystemForcePlate
  {
    readonly IForcePlateConnectivityService _connectivityService;

    /// <summary>
    /// Every argument is required; types may be empty but not null.
    /// </summary>
    public HardwareSystemForcePlate(IForcePlateConnectivityService connectivityService
      , IForcePlateStreamerFactory streamerFactory
      , params ForcePlateDeviceType[] types)
    {
      if (connectivityService is null) throw new ArgumentNullException(nameof(connectivityService));
      if (streamerFactory is null) throw new ArgumentNullException(nameof(streamerFactory));
      if (types == null) throw new ArgumentNullException(nameof(types));

      // The initializer is a fixed dummy, so availability follows only what that object reports
      // for Initialized.
      Initializer = new HardwareSystemInitializerDummy();

      _connectivityService = connectivityService;
      StreamerFactory = streamerFactory;
      Types = types;
    }

    public IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService => _connectivityService;

    public IHardwareSystemInitializer Initializer { get; }
    /// <summary>
    /// Re-emits Initialized whenever it changes, through ReactiveUI's WhenAnyValue.
    /// </summary>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization()
    {
      Initializer.Initialize();
    }

    /// <summary>
    /// Nothing to release here; the connectivity service and streamer factory are not disposed by
    /// this class.
    /// </summary>
    public void Dispose()
    {
    }

    public IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> StreamerFactory { get; }
    public ForcePlateDeviceType[] Types { get; }
  }
}
