/*
 * Tracks which simulator processes are running, publishes them as launch-monitor devices and
 * builds receivers for them. The constructor links a keyed DynamicData cache to the public Devices
 * list. If the initializer succeeds, it also subscribes process start and end watchers and the
 * fake-device debug toggle, and all of these call Update. Update rebuilds the address set from the
 * running processes plus an optional test shot file and diffs it into the cache under a lock.
 * TryGetAddress takes the same lock when TryCreateReceiver resolves an identifier, and Dispose
 * drops the subscriptions before the cache.
 */
using System.IO;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Win32;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Utilities;

namespace MelraLin.Collect.ForesightGC2.Sim;

public sealed class ConnectivityService : IHardwareSystemConnectivityService<
    LaunchMonitorTypeEnum,
    LaunchMonitorIdentifier,
    LaunchMonitorAddress
>, IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>, IPollable
{
    private readonly Initializer _initializer;

    private readonly LaunchMonitorSettings _settings;
    private readonly DebugSettings _debugSettings;

    /// <summary>
    /// Each address is keyed by the identifier built from its Address text, so two addresses with
    /// the same text collapse into one entry, and an address whose Address is null throws when
    /// added.
    /// </summary>
    private readonly SourceCache<LaunchMonitorAddress, LaunchMonitorIdentifier> _devices = new(AddressToIdentifier);

    /// <summary>
    /// The watchers use the full executable names, but Update strips the extension first, so
    /// "FSX.exe" is checked as "FSX" and that text becomes the device's address.
    /// </summary>
    private readonly string[] _foresightSimProcessNames = ["Foresight.exe", "FSX.exe"];

    /// <summary>
    /// Holds the process watchers and the settings subscription so that Dispose releases them
    /// together.
    /// </summary>
    private readonly DisposableGroup _sub = new();

    private bool _isDisposed;

    public LaunchMonitorTypeEnum[] Types { get; } = [LaunchMonitorTypeEnum.ForesightSim];

    public ConnectivityService(
        Initializer initializer,
        LaunchMonitorSettings settings,
        DebugSettings debugSettings
    )
    {
        _initializer = initializer ?? throw new ArgumentNullException(nameof(initializer));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _debugSettings = debugSettings;

        // Maps each cached address to its identifier and drops the keys, giving a live list of
        // identifiers that follows every cache edit.
        Devices = _devices
            .Connect()
            .Transform(AddressToIdentifier)
            .RemoveKey()
            .AsObservableList();

        // If initialization fails, nothing is subscribed and Update returns early, so Devices
        // stays empty.
        if (initializer.Initialize())
        {
            foreach (var processName in _foresightSimProcessNames)
            {
                _sub.Add(ProcessUtils.WatchForProcessStart(processName, ForesightProcessStarted));
                _sub.Add(ProcessUtils.WatchForProcessEnd(processName, ForesightProcessEnded));
            }

            // Changing the fake-device setting runs Update again, so the test device appears or
            // disappears without any process event.
            _sub.Add(debugSettings.GetReactiveProperty(v => v.UseFakeLaunchMonitorDevices).SubCatchLog(_ => Update()));
        }
    }

    public IObservableList<LaunchMonitorIdentifier> Devices { get; }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // The subscriptions are released first so that no watcher callback can run Update
            // against a cache that is already disposed.
            _sub.Dispose();
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
    {
        // Returns null when the identifier is not currently listed, for example after its process
        // has ended.
        var address = TryGetAddress(identifier);
        if (address == null)
            return null;

        var metadata = new LaunchMonitorMetadata(identifier);

        // Only Update in fake-device mode adds the test shot file path, and that path selects the
        // test receiver; any other address is a process name.
        if (Equals(address.Value.Address, TestReceiver.TestShotFilePath))
            return new TestReceiver(identifier, address.Value, metadata);

        // Always return the receiver as we're polling the main process for liveness.
        // Need to do this due to moment of initialization in the process being hard to catch without too much of
        // a drag on the watcher.
        return new Receiver(
            _settings.ForesightSimWaitForShotFile,
            identifier,
            address.Value,
            metadata
        );
    }

    /// <summary>
    /// Scans the cache linearly and derives each entry's identifier again; the nullable cast makes
    /// FirstOrDefault return null instead of a default struct when nothing matches.
    /// </summary>
    public LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
    {
        // Uses the same lock as Update, so a lookup never sees a half-applied diff.
        lock (_devices)
        {
            return _devices.Items
                .Where(v => AddressToIdentifier(v).Equals(identifier))
                .Select(v => (LaunchMonitorAddress?)v)
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// Does nothing until the initializer has succeeded.
    /// </summary>
    public void Update()
    {
        if (!_initializer.Initialized)
            return;

        // The query is lazy and is only evaluated inside EditDiff under the lock; with only
        // FSX.exe running, it yields a single address, "FSX".
        var addresses = _foresightSimProcessNames
            .Select(Path.GetFileNameWithoutExtension)
            .Where(ProcessUtils.IsProcessRunning)
            .Select(ProcessNameToAddress);

        // The test device needs both the debug setting and an existing file, and deleting the file
        // removes the device on the next Update.
        if (_debugSettings.UseFakeLaunchMonitorDevices && File.Exists(TestReceiver.TestShotFilePath))
        {
            addresses = addresses.Concat(new LaunchMonitorAddress(
                TestReceiver.TestShotFilePath!,
                LaunchMonitorTypeEnum.ForesightSim));
        }

        lock (_devices)
        {
            // Comparing by derived identifier keeps unchanged devices, removes missing ones and
            // adds new ones, so Devices receives only the real changes.
            _devices.EditDiff(addresses, (a, b) => AddressToIdentifier(a).Equals(AddressToIdentifier(b)));
        }
    }

    /// <summary>
    /// Always uses the simulator type, whatever type the address carries, and throws when Address
    /// is null.
    /// </summary>
    private static LaunchMonitorIdentifier AddressToIdentifier(LaunchMonitorAddress address)
    {
        return new LaunchMonitorIdentifier(
            address.Address ?? throw new InvalidOperationException(),
            LaunchMonitorTypeEnum.ForesightSim);
    }

    private static LaunchMonitorAddress ProcessNameToAddress(string processName)
    {
        return new LaunchMonitorAddress(processName, LaunchMonitorTypeEnum.ForesightSim);
    }

    /// <summary>
    /// Each process callback resyncs the whole device set instead of editing a single entry.
    /// </summary>
    private void ForesightProcessEnded()
    {
        Update();
    }

    private void ForesightProcessStarted()
    {
        Update();
    }
}
