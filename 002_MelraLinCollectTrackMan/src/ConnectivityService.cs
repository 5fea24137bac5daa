/*
 * Builds a reactive list of candidate network endpoints from the TrackMan settings and hands it to
 * a locator, which supplies the discovered launch monitor identifiers and resolves them back to
 * addresses. Each change to the custom-address settings rewrites the candidate list through a
 * diff. Endpoints become address strings and then identifiers through the two conversion
 * overrides, which are passed to the locator as delegates. Receivers are created only for
 * identifiers the locator can resolve, and Dispose releases the locator before the list it reads.
 */
namespace MelraLin.Collect.TrackMan;

using System;
using System.Net;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using global::MotionCatalyst.Settings.Hardware;

using MelraLin.Utils.Rx;

/// <summary>
/// Gives the possibility to connect to a TrackMan LaunchMonitor over the network.
/// </summary>
public sealed class ConnectivityService : LaunchMonitorConnectivityServiceNetworkBase
{
    private const int TrackManOemPort = 8000;
    private const int TrackManPort = 52950;

    private readonly PollingNetworkDeviceLocator _pollingNetworkDeviceLocator;
    private bool _isDisposed;

    private readonly SourceList<IPEndPoint> _possibleEndPoints;

    public ConnectivityService(HardwareSettings hwSettings, IShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevices, ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(hwSettings);
        ArgumentNullException.ThrowIfNull(shouldSearchForLaunchMonitorDevices);

        // Projects the three custom-address settings into one tuple, so a single subscription sees
        // them together.
        var customIpObs = hwSettings.GetReactiveProperty<(bool UseCustomTrackmanAddress, string CustomTrackmanIP, int CustomTrackmanPort)>(v =>
            (v.LaunchMonitor.UseCustomTrackmanAddress, v.LaunchMonitor.CustomTrackmanIP, v.LaunchMonitor.CustomTrackmanPort));

        // The settings subscription is the change set's source and is disposed with it; EditDiff
        // replaces the list contents but emits only the endpoints that were added or removed, so
        // unchanged entries stay in place.
        _possibleEndPoints = new SourceList<IPEndPoint>(ObservableChangeSet.Create<IPEndPoint>(v =>
            customIpObs.Subscribe(customIpSettings =>
            {
                if (customIpSettings is { UseCustomTrackmanAddress: true, CustomTrackmanIP: var customTrackmanIP, CustomTrackmanPort: var customTrackmanPort })
                {
                    // An unparsable custom IP falls back to loopback instead of throwing, so a bad
                    // setting still yields exactly one endpoint.
                    if (!IPAddress.TryParse(customTrackmanIP, out var ipAddress))
                    {
                        ipAddress = IPAddress.Loopback;
                    }

                    // A port of 0 counts as unset; for example 0 becomes TrackManPort, while 8000
                    // is kept as 8000.
                    var port = customTrackmanPort == 0 ? TrackManPort : customTrackmanPort;
                    v.EditDiff(
                    [
                        new IPEndPoint(ipAddress, port)
                    ]);
                }
                else
                {
                    // Without a custom address there are four candidates: loopback on both ports,
                    // plus two fixed addresses on TrackManPort.
                    v.EditDiff(
                    [
                        new IPEndPoint(IPAddress.Loopback, TrackManPort),
                        new IPEndPoint(IPAddress.Loopback, TrackManOemPort),
                        new IPEndPoint(IPAddress.Parse("169.254.0.1"), TrackManPort),
                        new IPEndPoint(IPAddress.Parse("172.30.20.1"), TrackManPort)
                    ]);
                }
            })));

        // Must run after _possibleEndPoints is assigned, because PossibleEndPoints returns that
        // field.
        _pollingNetworkDeviceLocator = new PollingNetworkDeviceLocator(
            PossibleEndPoints, this.AddressToIdentifier, this.EndPointToAddress, shouldSearchForLaunchMonitorDevices, schedulers);
    }

    public override IObservableList<LaunchMonitorIdentifier> Devices => _pollingNetworkDeviceLocator.Devices;

    protected override IObservableList<IPEndPoint> PossibleEndPoints => _possibleEndPoints;

    public override void Dispose()
    {
        // A repeated Dispose returns here, so the children and the base are released only once.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The locator is released before the endpoint list it consumes.
            _pollingNetworkDeviceLocator.Dispose();
            _possibleEndPoints.Dispose();
        }
        finally
        {
            // Runs even if a child Dispose throws, so the base is always released and the flag is
            // always set.
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
    {
        // A null result means the locator holds no address for this identifier, and no receiver is
        // built.
        var connectionEndPoint = TryGetAddress(identifier);
        if (connectionEndPoint == null)
        {
            return null;
        }

        // Passes this service as the receiver's connection factory.
        return new Receiver(identifier, connectionEndPoint.Value, this, new LaunchMonitorMetadata(identifier));
    }

    public override LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier) => _pollingNetworkDeviceLocator.TryGetAddress(identifier);

    /// <summary>
    /// An address with a null Address text throws rather than producing an identifier with no key.
    /// </summary>
    protected override LaunchMonitorIdentifier AddressToIdentifier(LaunchMonitorAddress address) => new(address.Address ?? throw new InvalidOperationException(), LaunchMonitorTypeEnum.TrackMan);

    /// <summary>
    /// The address text is the endpoint in address:port form, so the same host on two ports gives
    /// two distinct identifiers.
    /// </summary>
    protected override LaunchMonitorAddress EndPointToAddress(IPEndPoint endPoint) => new(endPoint.ToString(), LaunchMonitorTypeEnum.TrackMan);
}
