/*
 * Provides a video hardware system that stays unusable after its SDK failed to load. The
 * constructor turns the load exception into the initializer's error text and builds a connectivity
 * service whose device list is never filled and whose lookups return null. Because Initialize
 * always returns false, the base class never runs its post-initialization hook and availability
 * stays false.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using LiquidState;
using ReactiveUI;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Stand-in <see cref="IHardwareSystemVideo"/> used instead of a real hardware system
/// when the underlying SDK fails to load.
/// <para>
/// Discovery is permanently empty, the initializer reports the load failure as its
/// <see cref="IHardwareSystemInitializer.Error"/>, and the streamer factory returns
/// <c>null</c> for every identifier.
/// </para>
/// <para>
/// Lifecycle: <see cref="Dispose"/> tears down the placeholder connectivity service.
/// Idempotent.
/// </para>
/// </summary>
public sealed class UnavailableHardwareSystemVideo : HardwareSystemVideoBase
{
    private readonly UnavailableInitializer _initializer;
    private readonly UnavailableConnectivityService _connectivityService;
    private readonly UnavailableStreamerFactory _streamerFactory = new();
    private bool _isDisposed;

    public UnavailableHardwareSystemVideo(
        string integrationName,
        Exception loadFailure,
        params VideoSourceTypeEnum[] supportedTypes)
        : base(supportedTypes)
    {
        ArgumentNullException.ThrowIfNull(integrationName);
        ArgumentNullException.ThrowIfNull(loadFailure);

        // The message combines name, exception type and message: for integration "Foo" and a
        // FileNotFoundException with message "x" it reads "Foo could not be loaded
        // (FileNotFoundException): x".
        _initializer = new UnavailableInitializer(
            $"{integrationName} could not be loaded ({loadFailure.GetType().Name}): {loadFailure.Message}");
        // Receives the same array the base stores as Types, so both report identical supported
        // types.
        _connectivityService = new UnavailableConnectivityService(supportedTypes);
    }

    public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> ConnectivityService =>
        _connectivityService;

    public override IHardwareSystemInitializer Initializer => _initializer;

    public override IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory =>
        _streamerFactory;

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            // Set in finally so that a disposal which throws is not retried on the next call.
            _isDisposed = true;
        }
    }

    private sealed class UnavailableInitializer : ReactiveObject, IHardwareSystemInitializer
    {
        public UnavailableInitializer(string error)
        {
            Error = error;
        }

        public string? Error { get; }

        public string? Warning => null;

        public bool Initialized => false;

        /// <summary>
        /// Fails without attempting anything, leaving Initialized false for the lifetime of the
        /// object.
        /// </summary>
        public bool Initialize() => false;
    }

    private sealed class UnavailableConnectivityService : IHardwareSystemConnectivityServiceVideo
    {
        private readonly VideoSourceTypeEnum[] _types;
        /// <summary>
        /// Nothing adds to this list, so Devices stays empty; the list is owned here and released
        /// by Dispose.
        /// </summary>
        private readonly SourceList<VideoSourceIdentifier> _devices = new();
        private bool _isDisposed;

        public UnavailableConnectivityService(VideoSourceTypeEnum[] types)
        {
            _types = types;
        }

        public IObservableList<VideoSourceIdentifier> Devices => _devices;

        public VideoSourceTypeEnum[] Types => _types;

        public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier) => null;

        /// <summary>
        /// Callers get null rather than an exception for any identifier, matching TryGetAddress.
        /// </summary>
        public VideoSource CreateVideoSource(VideoSourceIdentifier identifier) => null;

        /// <summary>
        /// There is nothing to refresh, so the task completes at once without touching the source.
        /// </summary>
        public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate) =>
            Task.CompletedTask;

        public void Dispose()
        {
            if (_isDisposed)
                return;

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

    private sealed class UnavailableStreamerFactory : IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer>
    {
        public IVideoSourceStreamer? TryCreateStreamer(VideoSourceIdentifier identifier) => null;
    }
}
