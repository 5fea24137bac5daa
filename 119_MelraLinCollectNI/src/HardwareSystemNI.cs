/*
 * Assembles an NI force plate hardware system from three parts: a connectivity service built on
 * the Windows device model, an initializer, and a streamer factory that shares the same
 * connectivity service. The constructor rejects null arguments before building anything. Dispose
 * releases the connectivity service and then the base, and does its work once. Also declares an
 * error value compared only by its error kind, an exception type, and the list of error kinds.
 */
using System.Diagnostics.CodeAnalysis;

using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Win32.SystemEnvironment;

using MotionCatalyst.Settings.Hardware;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Time;

using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.NI;

/// <summary>
/// Full system abstraction that holds the force plate connectivity, loader and stream
/// implementations all specific to the NI USB9237 device.
/// </summary>
public sealed class HardwareSystemNI : HardwareSystemBase<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>, IHardwareSystemForcePlate
{
    private bool _isDisposed;
    private readonly IForcePlateConnectivityService _connectivityService;

    public HardwareSystemNI(IWindowsDeviceModel windowsDeviceModel, HardwareSettings hardwareSettings, IPrecisionClockFactory clockFactory) :
        base(ForcePlateDeviceType.NationalInstruments)
    {
        // The null checks come first, so a missing dependency fails before the connectivity
        // service starts watching the Windows device model.
        _ = windowsDeviceModel ?? throw new ArgumentNullException(nameof(windowsDeviceModel));
        _ = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _ = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));

        _connectivityService = new HardwareSystemConnectivityServiceNI(windowsDeviceModel);
        
        Initializer = new HardwareSystemInitializerNI();
        // The factory receives the same connectivity service instance that ConnectivityService
        // exposes, so both work from one device list.
        StreamerFactory = new ForcePlateStreamerFactoryNI(hardwareSettings, clockFactory, _connectivityService);
    }

    public override IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer { get; }
    
    public IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> StreamerFactory { get; }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            ((IDisposable)_connectivityService).Dispose();
        }
        finally
        {
            // Base disposal and the flag sit in finally, so they still happen if disposing the
            // connectivity service throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}

/// <summary>
/// An Error in I/O environment and streamer setup is captured in this structure including
/// </summary>
public struct NIDeviceError(NIDeviceErrorType invalidConfigurationDeviceSerials) : IEquatable<NIDeviceError>
{
    public readonly NIDeviceErrorType ErrorType = invalidConfigurationDeviceSerials;

    public bool Equals(NIDeviceError other)
    {
        return ErrorType == other.ErrorType;
    }
    
    public override bool Equals(object? obj) => obj is NIDeviceError err && Equals(err);
    /// <summary>
    /// The hash is the enum value itself, which matches Equals comparing ErrorType alone.
    /// </summary>
    public override int GetHashCode() => (int)ErrorType;
}

public class NIDeviceException : Exception;

public enum NIDeviceErrorType
{
    Unknown = 0,
    InvalidConfigurationDeviceSerials,
    InvalidConfigurationNoMatchingDevicesFound,
    InvalidConfigurationDevicesDidNotPassTest,
    UnknownConfigurationError,
    TooManyDevicesConnected,
    FailedToDetectConfiguration,
}
