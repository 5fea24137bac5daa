/*
 * Builds an error text from the integration name and the exception's type and message, and hands
 * it to a private initializer that never initializes. Because of this, IsAvailable only ever
 * yields false. One private connectivity service serves as both the connectivity service and the
 * receiver factory. Its device list stays empty, and its address lookups and receiver creation
 * always return null. Dispose disposes only that service, and only on the first call.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

using DynamicData;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;

/// <summary>Stub launch monitor for when the real SDK failed to load</summary>
/// <remarks>
///     This no-op implementation reports itself as unavailable and exposes the load failure
///     as an initializer error so the UI can explain what happened.
/// </remarks>
public sealed class UnavailableHardwareSystemLaunchMonitor
    : IHardwareSystemLaunchMonitor,
      IDisposable
{
    private readonly UnavailableInitializer _initializer;
    private readonly UnavailableConnectivityService _connectivityService;
    private bool _isDisposed;

    public UnavailableHardwareSystemLaunchMonitor(
        string integrationName,
        Exception loadFailure,
        params LaunchMonitorTypeEnum[] supportedTypes)
    {
        ArgumentNullException.ThrowIfNull(integrationName);
        ArgumentNullException.ThrowIfNull(loadFailure);

        // The supported types array is kept by reference and shared with the connectivity service,
        // so both Types properties report the same array.
        Types = supportedTypes;
        // For example, a FileNotFoundException with message "X" for integration "Foo" gives "Foo
        // could not be loaded (FileNotFoundException): X".
        _initializer = new UnavailableInitializer($"{integrationName} could not be loaded ({loadFailure.GetType().Name}): {loadFailure.Message}");
        _connectivityService = new UnavailableConnectivityService(supportedTypes);
    }

    public LaunchMonitorTypeEnum[] Types { get; }

    public IHardwareSystemInitializer Initializer => _initializer;

    public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress> ConnectivityService => _connectivityService;

    public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => _connectivityService;

    /// <summary>
    /// Initialized is constant false and never raises a change, so this emits false once and
    /// nothing further.
    /// </summary>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    /// <summary>
    /// Initialize only returns false, so calling this changes no state, however often it is called.
    /// </summary>
    public void StartInitialization() => Initializer.Initialize();

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the instance disposed even if the service's Dispose throws, so a
        // second call returns early.
        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private sealed class UnavailableInitializer : ReactiveObject, IHardwareSystemInitializer
    {
        public UnavailableInitializer(string reason)
        {
            Error = reason;
        }

        public string? Error { get; }

        public string? Warning => null;

        public bool Initialized => false;

        public bool Initialize() => false;
    }

    private sealed class UnavailableConnectivityService
        : IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>,
          IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>
    {
        private readonly LaunchMonitorTypeEnum[] _types;
        /// <summary>
        /// Nothing is ever added, so subscribers to Devices see an empty list; it is disposed
        /// together with the service.
        /// </summary>
        private readonly SourceList<LaunchMonitorIdentifier> _devices = new();
        private bool _isDisposed;

        public UnavailableConnectivityService(LaunchMonitorTypeEnum[] types)
        {
            _types = types;
        }

        public IObservableList<LaunchMonitorIdentifier> Devices => _devices;

        public LaunchMonitorTypeEnum[] Types => _types;

        public LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier) => null;

        public ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier) => null;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _devices.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
