/*
 * Exposes force plates reported by the Torbetro SDK as a live list of identifiers for the Windows
 * device connectivity layer. When the SDK wrapper is ready, its observable device list is observed
 * on the default scheduler and logged on add and remove. Entries are then filtered to those with a
 * serial number, converted to identifiers and pushed into a private source list that backs
 * Devices. Subscriptions are kept in a disposable group so Dispose can tear them down together
 * with the list. Windows device discovery is narrowed to entries named "USB Serial Converter".
 */
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Torbetro.Wrappers;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Windows;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities;
using ForcePlateDeviceType = TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType;

namespace MelraLin.Collect.Torbetro;
/// <summary>
/// Represents the service responsible for managing Torbetro hardware system connectivity.
/// Extends the behavior of HardwareSystemConnectivityServiceWindowsDevice to support
/// device-specific initialization, connectivity monitoring, and connectivity updates.
/// </summary>
public sealed class HardwareSystemConnectivityServiceTorbetro : Windows.HardwareSystemConnectivityServiceWindowsDevice<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>, IForcePlateConnectivityService
{
    private bool _isDisposed;
    private readonly ISchedulers _schedulers;
    /// <summary>
    /// Holds the subscriptions made by ConnectSdkDevices; each call adds one more, and all are
    /// released together in Dispose.
    /// </summary>
    private readonly DisposableGroup _cd = new();
    /// <summary>
    /// Written only by the pipeline in ConnectSdkDevices and handed out read-only through Devices.
    /// </summary>
    private readonly SourceList<ForcePlateIdentifier> _devicesSource = new();

    /// <summary>
    /// Represents a connectivity service responsible for managing Torbetro hardware system connections.
    /// Extends the functionality of <see cref="HardwareSystemConnectivityServiceWindowsDevice" /> to provide
    /// specific implementations for Torbetro hardware system connectivity management.
    /// </summary>
    public HardwareSystemConnectivityServiceTorbetro(IWindowsDeviceModel windowsDeviceModel, ISchedulers schedulers)
        : base(windowsDeviceModel, ForcePlateDeviceType.Torbetro)
    {
        _schedulers = schedulers;
    }

    internal void OnSdkWrapperReady(TorbetroSdkWrapper sdkWrapper)
    {
        ConnectSdkDevices(sdkWrapper.Devices);
    }

    internal void ConnectSdkDevices(IObservableList<Device> sdkDevices)
    {
        // Devices with a null or whitespace serial number are dropped before ToIdentifier runs, so
        // they never reach the list.
        IDisposable connectSdkDevices = sdkDevices.Connect()
            .ObserveOn(_schedulers.Default)
            .OnItemRemoved(v => Log.Collect.Info($$"""Device removed S/N: [{{v.SerialNumber}}], Model Number: {{v.ModelNumber}}, Dimensions: {{v.Dimensions}}, Sampling rate: {{v.SamplingFreq}} Hz, Channels: [{{string.Join(", ", v.ChannelNames)}}]"""))
            .OnItemAdded(v => Log.Collect.Info($$"""Device added S/N: [{{v.SerialNumber}}], Model Number: {{v.ModelNumber}}, Dimensions: {{v.Dimensions}}, Sampling rate: {{v.SamplingFreq}} Hz, Channels: [{{string.Join(", ", v.ChannelNames)}}]"""))
            .Catch((Exception _) =>
            {
                Log.Collect.Error($"Error when listening on the TorbetroSdk.OnStatus event");
                // Returning a single empty change set completes the stream, so a failing SDK
                // source stops updating this subscription instead of faulting it; the second Catch
                // does the same for ArgumentException from ToIdentifier.
                return Observable.Return(ChangeSet<Device>.Empty);
            })
            .Filter(v => !string.IsNullOrWhiteSpace(v.SerialNumber))
            .Transform(ToIdentifier)
            .Catch((ArgumentException _) =>
            {
                Log.Collect.Error($"Error when converting to ForcePlateIdentifier");
                return Observable.Return(ChangeSet<ForcePlateIdentifier>.Empty);
            })
            .PopulateInto(_devicesSource);

        _cd.Add(connectSdkDevices);
    }

    /// <inheritdoc />
    public override IObservableList<ForcePlateIdentifier> Devices => _devicesSource;

    /// <inheritdoc />
    public override void Dispose()
    {
        // Makes repeated Dispose calls a no-op.
        if (_isDisposed)
            return;

        try
        {
            _devicesSource.Dispose();
            _cd.Dispose();
        }
        finally
        {
            // Sits in finally so base cleanup and the disposed flag still happen if disposing the
            // list or group throws.
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <inheritdoc />
    public override ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // Every identifier currently in the list maps to the same address, carrying only the
        // device type with an empty location string; unknown identifiers give null.
        return Devices.Items.Contains(identifier)
            ? new ForcePlateAddress(string.Empty, ForcePlateDeviceType.Torbetro)
            : null;
    }

    /// <inheritdoc />
    protected override bool FilterDevice(DeviceInfo deviceInfo)
    {
        // Exact match ignoring case, so names that only contain this text are not accepted.
        return deviceInfo.FriendlyNameOrDescription.Equals("USB Serial Converter", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An ArgumentException thrown from here inside the pipeline is caught by the second Catch in
    /// ConnectSdkDevices.
    /// </summary>
    public static ForcePlateIdentifier ToIdentifier(Device arg)
    {
        return ForcePlateIdentifierTorbetro.ToIdentifier(arg.SerialNumber, arg.ModelNumber, arg.Dimensions);
    }
}
