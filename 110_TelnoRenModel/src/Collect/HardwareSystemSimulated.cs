/*
 * Presents one simulated hardware system that answers as a force plate, a pressure pad and a video
 * source at once, with every role backed by a single connectivity service built in the
 * constructor. The supported device types are all values of the force plate and pressure pad
 * enums, and the video role supports only the simulated source type. Force plate and pressure pad
 * streamers come from generic factories that forward each identifier to the shared service's
 * TryCreateStreamer. The video role uses the service itself as its streamer factory. Disposing the
 * system disposes that shared service once.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Project.General;
using MelraLin.MotionCatalyst.DomainModel.Settings;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Time;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Hardware;

namespace TelnoRen.Model.Collect;

public sealed class HardwareSystemSimulated : IHardwareSystemForcePlate, IHardwareSystemPressurePad, IHardwareSystemVideo, IHardwareSystemSimulated
{
    private readonly HardwareSystemSimulatedConnectivityService _connectivityService;
    
    public VideoSourceTypeEnum[] Types { get; } = [VideoSourceTypeEnum.Simulated];
    private readonly ForcePlateDeviceType[] _typesForcePlate;
    private readonly PressurePadDeviceType[] _typesPressurePad;
    private bool _isDisposed;
    private readonly IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> _streamerFactoryPressurePad;
    private readonly IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> _streamerFactoryForcePlate;
    
    public HardwareSystemSimulated(GeneralSettings generalSettings, DebugSettings debugSettings, IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory, ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(clockFactory);
        ArgumentNullException.ThrowIfNull(schedulers);

        // Every defined enum value is listed, so no device type is filtered out; the same arrays
        // go to the connectivity service and back out as the Types of each role.
        _typesPressurePad = EnumExtensions.GetValues<PressurePadDeviceType>().ToArray();
        _typesForcePlate = EnumExtensions.GetValues<ForcePlateDeviceType>().ToArray();
        _connectivityService = new HardwareSystemSimulatedConnectivityService(generalSettings, debugSettings, clockFactory, _typesPressurePad, _typesForcePlate, schedulers, timerFactory);
        //Assuming no initialization is necessary, each takes are different and validated before load
        Initializer = new DummyInitializer();
        // The lambdas read _connectivityService when a streamer is requested; it is assigned just
        // above, so both factories reach the same service.
        _streamerFactoryForcePlate  = new HardwareSystemStreamerFactoryGeneric<ForcePlateIdentifier, IForcePlateStreamer>(id => _connectivityService.TryCreateStreamer(id));
        _streamerFactoryPressurePad = new HardwareSystemStreamerFactoryGeneric<PressurePadIdentifier, IPressurePadStreamer>(id => _connectivityService.TryCreateStreamer(id));
    }
    
    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_isDisposed) return;
        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            // Set in finally, so even if disposing the service throws, later calls return early
            // and do not try again.
            _isDisposed = true;
        }
    }
    
    #region IHardwareSystem<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>
    /// <summary>
    /// Explicit implementations keep the force plate and pressure pad Types apart, because the
    /// public Types property already answers for the video role.
    /// </summary>
    ForcePlateDeviceType[] IHardwareSystem<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Types => _typesForcePlate;
    PressurePadDeviceType[] IHardwareSystem<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Types => _typesPressurePad;

    /// <inheritdoc/>
    //Assuming no initialization is necessary, each takes are different and validated before load
    public IHardwareSystemInitializer Initializer { get; }

    /// <summary>
    /// The video and pressure pad views of the shared service are explicit, while the public
    /// ConnectivityService serves the force plate role.
    /// </summary>
    IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> IHardwareSystem<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress>.ConnectivityService => _connectivityService;
    IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress> IHardwareSystem<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.ConnectivityService => _connectivityService;
        
    /// <inheritdoc/>
    public IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService => _connectivityService;

    #endregion

    #region IHardwareSystemStreamer<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress, IForcePlateStreamer>
    IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> IHardwareSystemStreamer<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress, IForcePlateStreamer>.StreamerFactory => _streamerFactoryForcePlate;
    IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> IHardwareSystemStreamer<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress, IPressurePadStreamer>.StreamerFactory => _streamerFactoryPressurePad;

    #endregion
    
    #region IHardwareSystemSimulated
    /// <summary>
    /// Same shared instance as every other ConnectivityService in this class.
    /// </summary>
    IHardwareSystemSimulatedConnectivityService IHardwareSystemSimulated.ConnectivityService => _connectivityService;
    #endregion

    #region IHardwareSystemStreamer<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress, IVideoSourceStreamer>

    /// <inheritdoc/>
    public IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _connectivityService;
    #endregion
    
    /// <summary>
    /// Dummy class to comply with implementation, from a high level it is not needed.
    /// </summary>
    public sealed class DummyInitializer : ReactiveUI.ReactiveObject, IHardwareSystemInitializer
    {
        public string? Error { get;  set; }
        public string? Warning { get;  set; }
        public bool Initialized { get;  set; }
        /// <summary>
        /// Reports success without touching any property, so Initialized keeps whatever value a
        /// caller last set.
        /// </summary>
        public bool Initialize() => true;
    }
}
