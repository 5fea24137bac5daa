using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Windows;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using Microsoft.Win32;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.BrisaVo;

public sealed partial class HardwareSystemConnectivityServiceBrisaVo : Windows.HardwareSystemConnectivityServiceWindowsDevice<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>, IPressurePadConnectivityService
{
    private static readonly List<string> UsbDeviceNames = [
        "WizData",
        "BrisaVo"
    ];


    private readonly Dictionary<VirtualComPortDeviceInfo, PressurePadIdentifier> _devicesByPort = [];
    private readonly Dictionary<PressurePadIdentifier, VirtualComPortDeviceInfo> _devicesBySerial = [];
    private readonly object _devicesGate = new();
    private readonly object _publishGate = new();
    private readonly IScheduler _scheduler;
    private HashSet<PressurePadIdentifier> _published = [];
    private readonly SerialDisposable _pairsRescan = new();
    private bool _pairsRescanPending;
    private int _pairsRescanGeneration;
    private int _pairsRescansLeft = PairsRescans;
    private bool _pairsFallback;
    private HashSet<(int, int)> _publishedPairs = [];
    private static readonly Regex _friendlyNameToComPort = RegexComPortParentheses();
    internal const int IdentifyAttempts = 5;
    internal static readonly TimeSpan IdentifyRetryDelay = TimeSpan.FromSeconds(5);
    internal const int PairsRescans = 5;
    internal static readonly TimeSpan PairsRescanDelay = TimeSpan.FromSeconds(2);
    internal static readonly TimeSpan PairsSlowRescanDelay = TimeSpan.FromSeconds(30);
    private volatile bool _isDisposed;

    private readonly IBrisaVoIdentifierService _identifierService;
    private readonly IBrisaVoPlatePairs? _platePairs;

    public HardwareSystemConnectivityServiceBrisaVo(
        IWindowsDeviceModel windowsDeviceModel,
        ISchedulers schedulerProvider,
        IBrisaVoIdentifierService? identifierService = null,
        IBrisaVoPlatePairs? platePairs = null)
        : this(
            windowsDeviceModel,
            schedulerProvider,
            identifierService,
            static d => ReadComPortFromRegistry(d),
            platePairs)
    {
    }

    internal HardwareSystemConnectivityServiceBrisaVo(
        IWindowsDeviceModel windowsDeviceModel,
        ISchedulers schedulerProvider,
        IBrisaVoIdentifierService? identifierService,
        Func<DeviceInfo, string?> comPortLookup,
        IBrisaVoPlatePairs? platePairs = null) : base(windowsDeviceModel, PressurePadDeviceType.BrisaVo)
    {
        ArgumentNullException.ThrowIfNull(comPortLookup);

        identifierService ??= new BrisaVoIdentifierService();
        _identifierService = identifierService;
        _platePairs = platePairs;

        _scheduler = schedulerProvider.Default;
        Devices = ObservableChangeSet.Create<PressurePadIdentifier>(list =>
            WindowsDevices.Connect()
                .ObserveOn(schedulerProvider.Default)
                .SubscribeMany(deviceInfo => {
                var removed = false;
                VirtualComPortDeviceInfo? storedPort = null;
                var subscription1 = IdentifyWithRetry(deviceInfo, comPortLookup, identifierService, schedulerProvider.Default).Subscribe((identified) => {
                    // The publish gate is taken before reading the plate pairs and before the
                    // device gate, the same order as removal and rescans, so reading the pairs
                    // never blocks TryGetAddress, which only takes the device gate.
                    lock (_publishGate)
                    {
                        var pairs = GetKnownPlatePairs();
                        lock (_devicesGate)
                        {
                            // An identification that completes after its device was removed, or
                            // after Dispose, must not put the port back into the maps.
                            if (removed || _isDisposed)
                                return;
                            // The port is remembered only once it is stored, so removing a device
                            // that was never identified changes nothing and publishes nothing.
                            storedPort = identified.info;
                            _devicesByPort[identified.info] = identified.identifier;
                            _devicesBySerial[identified.identifier] = identified.info;
                            PublishDevices(list, pairs);
                        }
                    }
                });

                return new CompositeDisposable(subscription1, Disposable.Create(() => {
                    lock (_publishGate)
                    {
                        // After Dispose the pair files are not read, since the result would be
                        // dropped anyway.
                        var pairs = _isDisposed ? BrisaVoKnownPlatePairs.None : GetKnownPlatePairs();
                        lock (_devicesGate)
                        {
                            // Set under the device gate so that an identification still in flight
                            // sees it and does not publish the removed device.
                            removed = true;
                            if (_isDisposed)
                                return;
                            if(storedPort != null && _devicesByPort.Remove(storedPort, out var id)) {
                                // Take over another connected half of the same plate, if one exists.
                                if (_devicesBySerial.TryGetValue(id, out var current) && current.Equals(storedPort)) {
                                    // Two ports can report the same identifier; the serial map
                                    // then points to whichever remaining port still has it, so the
                                    // address stays valid while one half is connected.
                                    var other = _devicesByPort
                                        .FirstOrDefault(p => p.Value.Equals(id))
                                        .Key;
                                    if (other is not null)
                                        _devicesBySerial[id] = other;
                                    else
                                        _devicesBySerial.Remove(id);
                                }
                                PublishDevices(list, pairs);
                            }
                        }
                    }
                }));
            })
                .Catch((Exception e) => {
                    // After an error the device stream ends and no further devices are tracked for
                    // this instance.
                    Log.Collect.Error(e, $"Error when listening on the WindowsDevices property");
                    return Observable.Empty<IChangeSet<DeviceInfo>>();
                })
                .Subscribe()
        ).AsObservableList();
    }

    // A device can be plugged in well before its COM port is ready, so identification is retried a few times
    // with a delay before the port is skipped.
    private static IObservable<(VirtualComPortDeviceInfo info, PressurePadIdentifier identifier)> IdentifyWithRetry(
        DeviceInfo deviceInfo,
        Func<DeviceInfo, string?> comPortLookup,
        IBrisaVoIdentifierService identifierService,
        IScheduler scheduler)
    {
        var portLabel = deviceInfo.DeviceInstanceId;

        return Observable.Defer(() => {
                var comPort = ExtractComPortFromDeviceFriendlyName(deviceInfo) ?? comPortLookup(deviceInfo);
                if (comPort is null)
                    throw (new InvalidOperationException("BrisaVo device has no COM port yet"))
                        .AddData(deviceInfo.DeviceInstanceId);

                // From here on the retry log names the COM port instead of the device instance id.
                portLabel = comPort;
                var identifier = identifierService.GetIdentifier(comPort);
                if (identifier is null)
                    throw (new InvalidOperationException("BrisaVo pad returned no identifier"))
                        .AddData(comPort);

                return Observable.Return((new VirtualComPortDeviceInfo(deviceInfo, comPort), identifier));
            })
            .RetryWithBackoffStrategy(
                retryCount: IdentifyAttempts,
                strategy: n => {
                    // The delay is fixed rather than growing; n only counts the attempt in the
                    // log.
                    Log.Collect.Warn($"Could not identify BrisaVo pad on {portLabel}, retrying ({n}) in {IdentifyRetryDelay}");
                    return IdentifyRetryDelay;
                },
                scheduler: scheduler)
            .Catch((Exception? e) => {
                Log.Collect.Warn(e, $"Could not identify BrisaVo pad on {portLabel} after {IdentifyAttempts} attempts; skipping this port");
                return Observable.Empty<(VirtualComPortDeviceInfo info, PressurePadIdentifier identifier)>();
            });
    }

    // A dual plate pad enumerates as two halves. The halves are only combined once the known plate pairs say the
    // two halves share a plate, so halves of two separate plates are never merged. Until the pairs are complete
    // they are polled again: the configuration is written shortly after the plates are put back together.
    private void PublishDevices(ISourceList<PressurePadIdentifier> list, BrisaVoKnownPlatePairs knownPairs)
    {
        // Distinct counts a plate half once even if it shows up on two ports; two or more halves
        // are needed before waiting for pairs makes sense.
        var hasMultiplePads = _devicesByPort.Values.Distinct().Count(BrisaVoIdentifierService.IsPartOfMultiPlate) >= 2;

        // Complete pairs end any polling and reset the budget of fast rescans for the next
        // incomplete state.
        if (knownPairs.IsComplete)
        {
            CancelPairsRescan();
            _pairsRescansLeft = PairsRescans;
            _pairsFallback = false;
        }
        else if (!hasMultiplePads)
        {
            CancelPairsRescan();
            // With fewer than two halves nothing is polled; the fallback state is kept so that a
            // half plugged back in goes straight to slow rescans.
            if (!_pairsFallback)
                _pairsRescansLeft = PairsRescans;
        }
        else
        {
            // In the fallback state the pairs read so far are treated as all there is, so the
            // halves that no pair names can still be grouped by firmware.
            if (_pairsFallback)
                knownPairs = new BrisaVoKnownPlatePairs(knownPairs.Pairs, isComplete: true);

            // At most one rescan is pending; the fallback state polls every 30 seconds instead of
            // every 2.
            if (!_pairsRescanPending)
                SchedulePairsRescan(list, _pairsFallback ? PairsSlowRescanDelay : PairsRescanDelay);
        }

        var grouping = _devicesByPort.Values.Distinct().ToLookup(BrisaVoIdentifierService.IsPartOfMultiPlate);
        var newList = CombineMultiPlateIdentifiers(grouping, knownPairs);

        // These sets are read by TryGetAddress and RescanPairs; every caller holds the device gate
        // here.
        _published = newList.ToHashSet();
        _publishedPairs = knownPairs.Pairs.ToHashSet();

        // EditDiff only reports the devices that vanished or appeared.
        list.EditDiff(newList);
    }

    public PressurePadIdentifier GetIdentifier(VirtualComPortDeviceInfo device) => _identifierService.GetIdentifier(device.ComPort);

    /// <summary>
    /// Combines the halves of a plate that are known to belong together. A plate that cannot be shown combined
    /// is shown as its halves, separately, so that no pressure data is hidden.
    /// </summary>
    /// <remarks>
    /// The known plate pairs name the serials of the halves that share a plate. Connected halves that are paired
    /// with exactly one other connected half are combined. Halves that no pair names are grouped by firmware, and
    /// a group of exactly two is combined. When more than two halves are connected and the pairs are not complete,
    /// each half is shown on its own.
    /// </remarks>
    private static List<PressurePadIdentifier> CombineMultiPlateIdentifiers(ILookup<bool, PressurePadIdentifier> ids, BrisaVoKnownPlatePairs knownPairs)
    {
        var combined = ids[false].ToList();
        var multiPlateIds = ids[true].ToList();

        // One half alone has nothing to combine with, and with three or more halves and incomplete
        // pairs the firmware grouping could merge halves of different plates.
        if (multiPlateIds.Count < 2 || (multiPlateIds.Count > 2 && !knownPairs.IsComplete))
        {
            combined.AddRange(multiPlateIds);
            return combined;
        }

        var connected = multiPlateIds.Select(SerialOf).ToHashSet();
        var pairs = knownPairs.Pairs
            .Distinct()
            .Where(p => connected.Contains(p.Left) && connected.Contains(p.Right))
            .ToList();

        // A half whose file pairs it with no connected half is not used as evidence, even if it is itself
        // connected.
        var degree = pairs
            .SelectMany(p => new[] { p.Left, p.Right })
            .GroupBy(serial => serial)
            .ToDictionary(g => g.Key, g => g.Count());

        foreach (var pair in pairs)
        {
            var (first, second) = pair;
            // Example: with pairs (1,2) and (2,3) all connected, half 2 has degree 2, so neither
            // pair is combined and all three are shown on their own.
            if (degree[first] == 1 && degree[second] == 1)
            {
                // A pair whose halves are each paired with no other connected half is shown as one plate pad.
                var firstHalf = multiPlateIds.First(id => SerialOf(id) == first);
                var secondHalf = multiPlateIds.First(id => SerialOf(id) == second);
                multiPlateIds.Remove(firstHalf);
                multiPlateIds.Remove(secondHalf);
                combined.AddRange(CombineOrKeepApart(firstHalf, secondHalf));
            }
        }

        // Halves that no pair mentions; only these are grouped by firmware.
        var ambiguous = new List<PressurePadIdentifier>();
        foreach (var id in multiPlateIds)
        {
            var serial = SerialOf(id);
            if (degree.TryGetValue(serial, out var partners))
            {
                if (partners > 1)
                    Log.Collect.Warn($"BrisaVo calibration files pair the half {serial} with {partners} connected halves, so it is shown on its own. " +
                                     $"Remove the calibration file of the plate it no longer belongs to");
                // A half that is paired with a connected half, but not unambiguously, is shown on its own.
                combined.Add(id);
            }
            else if (knownPairs.NamesPartnerFor(serial))
                // A half whose partner is named but not connected is shown on its own, not grouped by firmware.
                combined.Add(id);
            else
                ambiguous.Add(id);
        }

        foreach (var group in ambiguous.GroupBy(id => BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(id).Firmware))
        {
            var halves = group.ToList();
            // Two halves of the same firmware with no pair evidence are taken to be one plate; any
            // other count keeps them apart.
            if (halves.Count == 2)
                combined.AddRange(CombineOrKeepApart(halves[0], halves[1]));
            else
            {
                if (halves.Count > 2)
                    Log.Collect.Warn($"{halves.Count} BrisaVo dual plate halves are connected and it is not known which of them share a plate. " +
                                     $"Each is shown on its own until the calibration file of its plate is installed");
                combined.AddRange(halves);
            }
        }

        return combined;
    }

    // Reads which halves share a plate; a failure to read them is treated as unknown pairs.
    private BrisaVoKnownPlatePairs GetKnownPlatePairs()
    {
        if (_platePairs is null)
            return BrisaVoKnownPlatePairs.None;

        try
        {
            return _platePairs.GetKnownPairs() ?? BrisaVoKnownPlatePairs.None;
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, "Could not read which BrisaVo halves share a plate");
            // Unknown rather than None, so that the pairs are not taken as complete and polling
            // continues.
            return BrisaVoKnownPlatePairs.Unknown;
        }
    }

    private static int SerialOf(PressurePadIdentifier id) => BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(id).Serial;

    private static IEnumerable<PressurePadIdentifier> CombineOrKeepApart(PressurePadIdentifier halfA, PressurePadIdentifier halfB)
    {
        try
        {
            return [BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(halfA, halfB)];
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, "Could not combine multi-plate BrisaVo pads; each is shown on its own");
            return [halfA, halfB];
        }
    }

    private void SchedulePairsRescan(ISourceList<PressurePadIdentifier> list, TimeSpan delay)
    {
        // The generation number lets a rescan that was cancelled or replaced after it fired see
        // that it is stale and return.
        var generation = ++_pairsRescanGeneration;
        _pairsRescanPending = true;
        _pairsRescan.Disposable = Scheduler.Schedule(_scheduler, delay, () => RescanPairs(list, generation));
    }

    private void CancelPairsRescan()
    {
        _pairsRescanGeneration++;
        _pairsRescanPending = false;
        _pairsRescan.Disposable = null;
    }

    private void RescanPairs(ISourceList<PressurePadIdentifier> list, int generation)
    {
        lock (_publishGate)
        {
            lock (_devicesGate)
            {
                // The pending flag is cleared under the device gate before reading the pairs, so a
                // publish during the read may schedule another rescan.
                if (_isDisposed || generation != _pairsRescanGeneration)
                    return;
                _pairsRescanPending = false;
            }

            // The pair files are read outside the device gate so that address lookups are not held
            // up by file access.
            var pairs = GetKnownPlatePairs();

            lock (_devicesGate)
            {
                if (_isDisposed)
                    return;

                // In the fallback state, pairs that are unchanged since the last publish only need a slow rescan.
                if (!pairs.IsComplete && _pairsFallback && _publishedPairs.SetEquals(pairs.Pairs)) {
                    SchedulePairsRescan(list, PairsSlowRescanDelay);
                    return;
                }

                // After five incomplete fast rescans, about ten seconds, the state switches to
                // fallback; the budget is reset only by complete pairs or by having too few
                // halves.
                if (!pairs.IsComplete && !_pairsFallback && --_pairsRescansLeft <= 0) {
                    Log.Collect.Warn("Some BrisaVo calibration files still cannot be read; until they can, they are taken to name no plate pair");
                    _pairsFallback = true;
                }

                PublishDevices(list, pairs);
            }
        }
    }

    public override IObservableList<PressurePadIdentifier> Devices { get; }

    public override PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier)
    {
        if (identifier is null || identifier.Type != PressurePadDeviceType.BrisaVo)
            return null;

        // A combined plate pad is not one of the devices; its address is built from the COM ports of its halves.
        if (BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(identifier, out var halves))
        {
            var parts = halves.ToList();
            PressurePadIdentifier combined;

            try
            {
                // Rebuilding the id from its halves gives the same form that was published, so a
                // lookup with differently ordered or formatted halves still matches.
                combined = BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(parts.ToArray());
            }
            catch (ArgumentException)
            {
                // A stale id does not have to match the serial format.
                return null;
            }

            lock (_devicesGate)
            {
                // Only a combined pad that is currently published has an address; a stale id for
                // halves that are now shown apart returns null.
                if (!_published.Contains(combined))
                    return null;

                return CreateCombinedAddress(parts);
            }
        }

        lock (_devicesGate)
        {
            if (_devicesBySerial.TryGetValue(identifier, out var port))
                return new PressurePadAddress(port.ComPort, Type);
            return null;
        }
    }

    private PressurePadAddress? CreateCombinedAddress(IEnumerable<PressurePadIdentifier> ppIds)
    {
        List<VirtualComPortDeviceInfo?> info;
        lock (_devicesGate)
        {
            info = ppIds.Select(v => _devicesBySerial.TryGetValue(v, out var port) ? port : null).ToList();
        }

        // If any half has lost its port, no partial address is returned.
        if (info.Any(v => v is null))
            return null;

        return BrisaVoIdentifierService.CreateCombinedAddress(info.Select(v => v!.ComPort));
    }

    public override void Dispose()
    {
        // A second call returns at once; the flag also makes in-flight callbacks and rescans give
        // up.
        if (_isDisposed) return;
        _isDisposed = true;
        try
        {
            lock (_devicesGate)
            {
                // Disposed under the device gate so that it cannot race a rescan that is being
                // scheduled under that gate.
                _pairsRescan.Dispose();
            }

            Devices.Dispose();
        }
        finally
        {
            base.Dispose();
        }
    }

    protected override bool FilterDevice(DeviceInfo device)
    {
        var deviceName = device.FriendlyNameOrDescription;

        // Matches by substring of the name, ignoring case, so either name anywhere in the friendly
        // name or description selects the device.
        return UsbDeviceNames.Any(name => deviceName.Contains(name, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Reads the COM port from a friendly name that holds it in parentheses.
    /// Example: FriendlyName = "BrisaVo #000 (COM14)"
    /// </summary>
    private static string? ExtractComPortFromDeviceFriendlyName(DeviceInfo device)
    {
        if (device.FriendlyName is null)
            return null;

        var match = _friendlyNameToComPort.Match(device.FriendlyName);

        if (!match.Success)
            return null;
        
        // Group 1 is the port name without the parentheses, for example "COM14".
        return match.Groups[1].Value;
    }

    /// <summary>
    /// Fallback for devices that do not report the COM port in their friendly name. The COM port is then
    /// read from the device's 'Device Parameters\PortName' registry value.
    /// </summary>
    private static string? ReadComPortFromRegistry(DeviceInfo device)
    {
        if (string.IsNullOrEmpty(device.DeviceInstanceId))
            return null;

        try {
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + device.DeviceInstanceId + @"\Device Parameters");
            var portName = key?.GetValue("PortName") as string;
            // A value that is not of the form COM followed by digits is treated as no port, so
            // identification is retried.
            return portName is not null && RegexComPortName().IsMatch(portName) ? portName : null;
        }
        catch (Exception e) {
            Log.Collect.Debug(e, $"Could not read the COM port of {device.DeviceInstanceId} from the registry");
            return null;
        }
    }

    [GeneratedRegex(@"^COM\d+$")]
    private static partial Regex RegexComPortName();

    [GeneratedRegex(@"\((COM\d+)\)")]
    private static partial Regex RegexComPortParentheses();
}
