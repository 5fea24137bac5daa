using Collections = System.Collections;
using Diagnostics = System.Diagnostics;
using Runtime = System.Runtime;
using Text = System.Text;
using Reflection = System.Reflection;
using Threading = System.Threading;
using MelraLin.Utils.Extensions;
using MelraLin.Collect.Core.Video;
namespace MelraLin.Video.Spinnaker;

using System.Linq;
using global::MotionCatalyst.Logging;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using MelraLin.DomainModel.Video;
using MelraLin.Collect.Core;
using DynamicData;
using System.Collections.Generic;
using MelraLin.Video.Utilities;
using System.Reactive.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

/// <summary>
/// Spinnaker (GenICam) implementation of <see cref="IHardwareSystemConnectivityServiceVideo"/>. Wraps a Spinnaker
/// <c>ManagedSystem</c>, enumerates Spinnaker cameras, opens one when asked, and tears the system down on <see cref="Dispose"/>.
/// </summary>
/// <remarks>
/// Implements <see cref="IDisposable"/>: <see cref="Dispose"/> unregisters the event and logging handlers and disposes the
/// <c>ManagedSystem</c>, releasing its background threads.
/// </remarks>
public sealed class HardwareSystemConnectivityServiceVideoSpinnaker
    : IHardwareSystemConnectivityServiceVideo, IDisposable
{
    private readonly ManagedSystem _system;
    private readonly SystemEventListener _systemEventListener;
    private readonly bool _systemEventHandlerRegistered;
    private bool _isDisposed;
    private readonly DynamicData.SourceList<VideoSourceIdentifier> _devices = new();
    private readonly LogEventListener _logEventListener;
    private readonly object _enumerationGate = new();
    private readonly object _rebuildSchedule = new();
    private volatile bool _teardownStarted;
    private TimeProvider _timeProvider = TimeProvider.System;

    /// <summary>
    /// Incremented under <see cref="_enumerationGate"/> on every arrival and removal, and compared there before a rebuild's
    /// snapshot is applied: a snapshot walked before a camera event is discarded and the walk repeated, so the list can only
    /// ever end up as the complete set of cameras on the bus.
    /// </summary>
    private int _cameraEventGeneration;

    /// <summary>
    /// How many times a rebuild walks the bus before settling, once a camera event keeps overtaking the walk.
    /// </summary>
    private const int MaxRebuildWalks = 3;

    /// <summary>
    /// True when somebody owes a rebuild walk of the bus — the initial enumeration, or one per camera event whose own walk
    /// could not finish. Owed walks run one at a time, however many cameras are plugged in at once.
    /// </summary>
    private bool _rebuildOwed;

    /// <summary>The rebuild walk currently running, if any.</summary>
    private Task? _rebuildRunner;

    /// <summary>True while the cameras that left are owed an enumeration that really returned every camera still on the bus.</summary>
    private bool _removalUnconfirmed;

    /// <summary>The unconfirmed removal retries made so far, walking <see cref="UnconfirmedRemovalRetryDelays"/>.</summary>
    private int _unconfirmedRemovalRetries;

    /// <summary>
    /// Bumped under <see cref="_rebuildSchedule"/> by every unconfirmed removal: a walk's completion only retires the
    /// unconfirmed set when no removal is newer than the one the walk began after.
    /// </summary>
    private int _unnamedRemovalGeneration;

    /// <summary>The retry waiting, if any, to walk the bus again after a camera left without its serial number.</summary>
    private PendingRetry? _pendingRetry;

    private sealed class PendingRetry
    {
        public Task Completion { get; set; } = Task.CompletedTask;
        public CancellationTokenSource Cancellation { get; } = new();
    }

    /// <summary>
    /// The delays between a camera leaving without a serial number and another walk of the bus, until a walk can
    /// finally confirm it.
    /// </summary>
    internal static readonly TimeSpan[] UnconfirmedRemovalRetryDelays =
    {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(4),
        TimeSpan.FromSeconds(8),
        TimeSpan.FromSeconds(16),
    };

    /// <summary>
    /// Test seam for walking the camera bus: replaces <see cref="FindCameras"/>. Lets a test drive the schedule — camera
    /// events racing a walk — without needing an SDK or a camera.
    /// </summary>
    internal Func<CameraWalk>? EnumerateCamerasOverride { get; set; }

    /// <summary>
    /// Test seam for the clock behind <see cref="UnconfirmedRemovalRetryDelays"/> and a pending retry. Defaults to the
    /// system timer; a test swaps in a clock it can advance.
    /// </summary>
    internal TimeProvider TimeProvider
    {
        get => _timeProvider;
        set => _timeProvider = value;
    }

    /// <summary>
    /// Test seam: invoked once a pending retry fires and its walk has been scheduled, so a test awaits that walk's
    /// completion without guessing how long the clock takes to fire.
    /// </summary>
    internal Action? RetryRebuildRequested { get; set; }

    /// <summary>
    /// The completion of the retry currently waiting, or null. Returns the completion rather than the retry itself, so the
    /// pending retry — which carries a cancellation source that must be disposed at teardown — is never handed out.
    /// </summary>
    internal Task? PendingRetryCompletion
    {
        get
        {
            lock (_rebuildSchedule)
            {
                return _pendingRetry?.Completion;
            }
        }
    }

    /// <summary>The initial camera discovery started by the constructor.</summary>
    internal Task InitialEnumeration { get; } = Task.CompletedTask;

    public HardwareSystemConnectivityServiceVideoSpinnaker(HardwareSystemInitializerVideoSpinnaker initializer)
        : this(initializer, static (system, handler) => system.RegisterEventHandler(handler), static enumerate => Task.Run(enumerate))
    {
    }

    /// <summary>
    /// Test seam: builds the service without Spinnaker, and with the work an SDK-backed build does through two seams.
    /// <paramref name="registerEventHandler"/> runs where the SDK-backed build registers the <c>CameraConnect</c> /
    /// <c>CameraDisconnect</c> handler — with the SDK calls that construct the <c>ManagedSystem</c>, so a test drives the
    /// whole order. <paramref name="runEnumeration"/> runs the initial camera discovery; the SDK-backed build pushes it onto
    /// the threadpool, as it calls into the SDK.
    /// </summary>
    internal HardwareSystemConnectivityServiceVideoSpinnaker(
        HardwareSystemInitializerVideoSpinnaker initializer,
        Action<ManagedSystem, ManagedEventHandler> registerEventHandler,
        Func<Action, Task> runEnumeration)
    {
        // On any early return, _system stays null. Every member checks for that and yields null,
        // an empty walk or an exception instead of using the SDK.
        if (!initializer.Initialize())
        {
            Log.Video.Warn("Initializer failed, unable to proceed");
            return;
        }
        try
        {
            _system = new ManagedSystem();
        }
        catch (SpinnakerException ex)
        {
            // The initializer is told the SDK is unusable as well as logging it, before the
            // constructor gives up with no system.
            initializer.ReportSdkUnusable();
            ReportUnusableSdk(ex);
            return;
        }
        var libraryVersion = _system.GetLibraryVersion();
        Log.Video.Info($"Spinnaker library version: {libraryVersion.major}.{libraryVersion.minor}.{libraryVersion.type}.{libraryVersion.build}");
        _logEventListener = new LogEventListener();
        _system.RegisterLoggingEventHandler(_logEventListener);
        // Only warnings and more severe SDK messages reach the logging listener.
        _system.SetLoggingEventPriorityLevel(ManagedLoggingLevel.LogLevelWarn);
        CheckGevEnabled(_system);
        _systemEventListener = new SystemEventListener(this);
        // A single failed register must not cost the whole hardware service the cameras it already found: cameras attached
        // from now on will not arrive as events, but the bus can still be walked on purpose and what at startup is an
        // enumeration still works.
        try
        {
            // Publish the handler before it is registered: a listener that is already registered can run before the
            // registration call returns, so registering first left both producers — which build the whole camera tree, off
            // the UI thread — looking at a field that could still be null.
            registerEventHandler(_system, _systemEventListener);
            // This is set only after the register call returns without throwing. Dispose relies on
            // it to decide whether to dispose the listener.
            _systemEventHandlerRegistered = true;
        }
        catch (SpinnakerException ex)
        {
            // Its finalizer would unregister the very handler that just failed to register.
            GC.SuppressFinalize(_systemEventListener);
            Log.Video.Warn(ex,
                "Could not register for camera arrival and removal events; Spinnaker cameras plugged in or unplugged from now on may not be detected until the application restarts");
        }
        // Kick off the initial camera discovery in the background so startup is not blocked walking every interface and
        // reading every camera's serial before the first view renders.
        InitialEnumeration = runEnumeration(InitializeCameraList);
        // The task is not awaited: faults are left to ForgetAsync, and tests await
        // InitialEnumeration directly.
        InitialEnumeration.ForgetAsync();
    }

    private static void ReportUnusableSdk(SpinnakerException ex)
    {
        try
        {
            Log.Video.Error(ex, "Spinnaker SDK could not give out a system; disabling Spinnaker cameras");
        }
        catch (Exception)
        {
            // The error above already records the SDK reason; a follow-up failure here should not abort startup.
        }
    }

    public DynamicData.IObservableList<VideoSourceIdentifier> Devices => _devices;
    
    /// <summary>True while cameras that arrive and leave are being forwarded into <see cref="Devices"/> as events.</summary>
    internal bool ForwardsCameraEvents => _systemEventListener is { IsAttached: true };

    public VideoSourceTypeEnum[] Types => new[] { VideoSourceTypeEnum.Spinnaker };

    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier) => null;

    public static void CheckGevEnabled(ManagedSystem pSystem)
    {
        var nodeMapTL = pSystem.GetTLNodeMap();
        var gevEnabled = nodeMapTL.GetNode<IBool>("EnumerateGEVInterfaces");

        // A missing or unreadable node is only logged. Enumeration goes on either way.
        if (gevEnabled is { IsReadable: true })
        {
            if (!gevEnabled.Value)
            {
                Log.Video.Warn("WARNING: GEV Enumeration is disabled.");
                Log.Video.Warn("If you intend to use GigE cameras please run the EnableGEVInterfaces shortcut");
                Log.Video.Warn("or set EnumerateGEVInterfaces to true and relaunch your application.");
            }
        }
        else
        {
            Log.Video.Warn("EnumerateGEVInterfaces node is unavailable");
        }
    }

    public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
    {
        if (_system is null)
        {
            return null;
        }

        try
        {
            // Look the camera up by serial number among the cameras on the bus.
            var camera = SpinnakerCameraLookup.Find(_system.GetCameras(), ReadSerialNumber, identifier.Identifier);
            if (camera is null)
            {
                Log.Video.Warn("Could not find camera with serial: " + identifier.Identifier);
                return null;
            }

            var name = $"{camera.TLDevice.DeviceVendorName} {camera.TLDevice.DeviceModelName}";
            return new VideoSourceSpinnaker(identifier, name);
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed");
        }

        return null;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // _teardownStarted is set under the schedule lock so no new retry or runner loop iteration
        // can begin after this point. The _enumerationGate below then waits out a walk already in
        // progress.
        lock (_rebuildSchedule)
        {
            _teardownStarted = true;
            CancelPendingRetry();
        }

        // Wait for an in-flight rebuild before disposing the camera objects it is reading.
        Threading.Monitor.Enter(_enumerationGate);
        try
        {
            try
            {
                _system?.UnregisterEventHandler(_systemEventListener!);
            }
            catch (SpinnakerException)
            {
                // Teardown goes on even if the SDK refuses.
            }

            try
            {
                _system?.UnregisterLoggingEventHandler(_logEventListener!);
            }
            catch (SpinnakerException)
            {
                // Teardown goes on even if the SDK refuses.
            }

            _systemEventListener?.Detach();
            _logEventListener?.Dispose();
            // The listener is disposed only when registration succeeded. After a failed register
            // its finalizer was suppressed, and its dispose would unregister a handler that was
            // never registered.
            if (_systemEventHandlerRegistered)
            {
                _systemEventListener?.Dispose();
            }

            // Release the ManagedSystem (native log/event threads) before the camera list.
            _system?.Dispose();
            // The SourceList is disposed last, after no event handler or walk can edit it any
            // more.
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
            Threading.Monitor.Exit(_enumerationGate);
        }
    }

    /// <summary>The result of walking the camera bus: the identifiers walked, and whether the walk saw the whole bus.</summary>
    internal sealed record CameraWalk(IReadOnlyList<VideoSourceIdentifier> Found, bool IsComplete);

    public Task UpdateVideoSourceAsync(VideoSource vs, bool deepUpdate)
    {
        if (vs is not VideoSourceSpinnaker videoSrcSpin)
        {
            throw new ArgumentException("Videosource is not of type VideoSourceSpinnaker");
        }

        // Profiles saved before the current default settings get one deep update.
        if (videoSrcSpin.SettingsSpinnaker.DeepUpdateVersion < 2)
        {
            deepUpdate = true;
            videoSrcSpin.SettingsSpinnaker.DeepUpdateVersion = 2;
        }

        if (deepUpdate)
        {
            // If the system or camera is missing, defaults are still applied, with an empty model
            // name.
            var modelName = string.Empty;
            if (_system is not null)
            {
                var videoSourceIdentifier = new VideoSourceIdentifier(videoSrcSpin.Identifier, videoSrcSpin.Type);
                var camera = SpinnakerCameraLookup.Find(_system.GetCameras(), ReadSerialNumber, videoSourceIdentifier.Identifier);
                if (camera is not null)
                {
                    modelName = camera.TLDevice.DeviceModelName.Value;
                }
                else
                {
                    Log.Video.Warn($"Could not find camera for identifier: {videoSourceIdentifier.Identifier}");
                }
            }

            VideoSourceDefaults.ApplyDefaultFiltersForRawBayerCamera(videoSrcSpin, modelName);
        }

        videoSrcSpin.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    internal IManagedCamera GetCamera(VideoSourceIdentifier id)
    {
        if (_system is null)
        {
            throw new InvalidOperationException("Hardware system failed to initialize, no system available");
        }
        // The camera is searched for afresh among GetCameras on every call. Nothing is cached
        // between lookups.
        return SpinnakerCameraLookup.FindToOpen(
            _system.GetCameras(),
            ReadSerialNumber,
            id.Identifier);
    }

    private static string ReadSerialNumber(IManagedCamera camera) => camera.TLDevice.DeviceSerialNumber.Value;

    /// <summary>
    /// Updates the camera list for a camera that arrived.
    /// </summary>
    internal void HandleCameraAdded(IManagedCamera camera)
    {
        if (camera is null)
        {
            return;
        }

        // The serial is read lazily inside OnCameraEvent, so a device already gone throws where it
        // can be caught and turned into a rebuild.
        OnCameraEvent(() => camera.TLDevice.DeviceSerialNumber.Value, arrived: true)
            .ForgetAsync(e => ReportQuietly(() => Log.Video.Error(e,
                "Rebuilding the camera list after an arrival failed")));
    }

    /// <summary>
    /// Updates the camera list for a camera that left.
    /// </summary>
    internal void HandleCameraRemoved(IManagedCamera camera)
    {
        if (camera is null)
        {
            return;
        }

        OnCameraEvent(() => camera.TLDevice.DeviceSerialNumber.Value, arrived: false)
            .ForgetAsync(e => ReportQuietly(() => Log.Video.Error(e,
                "Rebuilding the camera list after a removal failed")));
    }

    internal Task OnCameraEvent(Func<string> readSerialNumber, bool arrived)
    {
        var what = arrived ? "arrived" : "left";
        string cameraSerial;
        try
        {
            cameraSerial = readSerialNumber();
        }
        catch (SpinnakerException ex)
        {
            // The camera already left, and its TLDevice is gone.
            ReportQuietly(() => Log.Video.Info(ex,
                $"A camera {what} but the SDK could not read its serial number; rebuilding the camera list"));
            // When the serial cannot be read, the list cannot be edited by name, so the bus is
            // walked instead. Only a departure marks a removal as unconfirmed.
            return RequestRebuild(removal: !arrived);
        }
        catch (Exception ex)
        {
            ReportQuietly(() => Log.Video.Error(ex,
                $"Could not read the serial number of a camera that {what}; rebuilding the camera list"));
            return RequestRebuild(removal: !arrived);
        }

        try
        {
            // A blank serial is ignored outright. It could neither be added nor matched for
            // removal.
            if (string.IsNullOrEmpty(cameraSerial))
            {
                return Task.CompletedTask;
            }

            if (arrived)
            {
                AddCamera(cameraSerial);
            }
            else
            {
                RemoveCamera(cameraSerial);
            }
        }
        catch (SpinnakerException ex)
        {
            ReportQuietly(() => Log.Video.Warn(ex, $"The SDK faulted after a camera {what} and the list was updated"));
        }
        catch (Exception ex)
        {
            ReportQuietly(() => Log.Video.Error(ex, $"Could not apply a camera that {what}"));
        }

        return Task.CompletedTask;
    }

    private static void ReportQuietly(Action write)
    {
        try
        {
            write();
        }
        catch (Exception)
        {
            // Reporting is best effort; it must not turn a warning into a second failure.
        }
    }

    private void AddCamera(string serialNumber)
    {
        Log.Video.Debug($"Camera {serialNumber} connected");

        var cameraIdForEvent = ToIdentifier(serialNumber);
        _devices.Edit(list =>
        {
            if (!list.Contains(cameraIdForEvent))
            {
                list.Add(cameraIdForEvent);
            }

            // See RebuildCameraList: the rebuild must not go on applying a walk that predates this camera.
            Threading.Interlocked.Increment(ref _cameraEventGeneration);
        });
    }

    private void RemoveCamera(string serialNumber)
    {
        Log.Video.Debug($"Camera {serialNumber} disconnected");

        var cameraIdForEvent = ToIdentifier(serialNumber);
        _devices.Edit(list =>
        {
            list.Remove(cameraIdForEvent);
            // Bumped even when the serial was not listed: a walk begun before this removal may
            // still hold the camera, and must not be applied.
            Threading.Interlocked.Increment(ref _cameraEventGeneration);
        });

        // The SDK camera list is cleared so the departed camera's object is not handed out by the
        // next GetCameras call.
        _system?.GetCameras().Clear(); // so we regenerate list on next access
    }

    /// <summary>
    /// Walks every interface and every camera on the bus, to either confirm something is there or find something new.
    /// The ids are identifiers, not devices: no camera is opened here.
    /// </summary>
    private CameraWalk FindCameras(bool refreshInterfaces)
    {
        if (_system is null)
        {
            return new CameraWalk(Array.Empty<VideoSourceIdentifier>(), IsComplete: true);
        }

        // refreshInterfaces from the initializer: the first walk at startup; false on every rebuild afterwards.
        var system = _system;
        return WalkCameraBus<IManagedInterface, IManagedCamera>(() => system.GetInterfaces(refreshInterfaces), lf => lf.GetCameras(), ReadSerialNumber);
    }

    /// <summary>
    /// Walks a camera bus for its cameras' identifiers. A camera that cannot be looked at during the walk is skipped and the
    /// walk noted as incomplete: announcing a complete bus the walk did not finish looking at would make a removing caller
    /// clear the whole list on the strength of a camera it merely failed to count.
    /// </summary>
    internal static CameraWalk WalkCameraBus<TInterface, TCamera>(
        Func<IEnumerable<TInterface>> getInterfaces,
        Func<TInterface, IEnumerable<TCamera>> getCameras,
        Func<TCamera, string> readSerialNumber)
    {
        var found = new List<VideoSourceIdentifier>();
        var isComplete = true;

        IEnumerable<TInterface> interfaces;
        try
        {
            // ToList forces the interface list now, so an SDK failure is caught here rather than
            // inside the loop.
            interfaces = getInterfaces().ToList();
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Cameras enumeration failed: could not list the camera interfaces");
            // A walk that could not even list interfaces is incomplete with nothing found, so a
            // rebuild removes nothing.
            return new CameraWalk(found, IsComplete: false);
        }

        foreach (var cameraInterface in interfaces)
        {
            List<TCamera> cameras;
            try
            {
                cameras = getCameras(cameraInterface).ToList();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Skipping a camera interface whose cameras could not be listed");
                isComplete = false;
                continue;
            }

            foreach (var camera in cameras)
            {
                string serialNumber;
                try
                {
                    serialNumber = readSerialNumber(camera);
                }
                catch (Exception ex)
                {
                    Log.Video.Info(ex, "Skipping a camera whose serial number could not be read");
                    isComplete = false;
                    continue;
                }

                if (string.IsNullOrWhiteSpace(serialNumber))
                {
                    // The device cannot be found, named, or started from an empty serial number: dropping it quietly would
                    // let a removing caller announce a complete bus on the strength of a camera it never looked at.
                    Log.Video.Info("Skipping a camera that reported a blank serial number");
                    isComplete = false;
                    continue;
                }

                var identifier = new VideoSourceIdentifier(serialNumber, VideoSourceTypeEnum.Spinnaker);
                // The same serial seen on two interfaces is listed once.
                if (!found.Contains(identifier))
                {
                    found.Add(identifier);
                }
            }
        }

        return new CameraWalk(found, isComplete);
    }

    private void InitializeCameraList()
    {
        // refreshInterfaces is true only here, for the first walk. If it was overtaken by camera
        // events, the runner owes another walk instead.
        if (!BuildCameraList(refreshInterfaces: true, out _))
        {
            RequestRebuild().ForgetAsync(e => ReportQuietly(() => Log.Video.Error(e,
                "Rebuilding the camera list after the initial enumeration failed")));
        }
    }

    /// <remarks>
    /// A removal bumps the schedule's counter in the same critical section that records it: a walk's completion only retires
    /// the unconfirmed set when no removal is newer than the one that walk began after, so fewer walks than cameras that
    /// left are enough — rather than one finished walk apiece.
    /// </remarks>
    private Task RequestRebuild(bool removal = false)
    {
        lock (_rebuildSchedule)
        {
            // Only a removal whose serial could not be read lands here with removal set. It
            // restarts the retry ladder at 1 s and bumps the generation, so a walk begun earlier
            // cannot retire it.
            if (removal)
            {
                _removalUnconfirmed = true;
                _unconfirmedRemovalRetries = 0;
                _unnamedRemovalGeneration++;
            }

            _rebuildOwed = true;
            // Only one runner task exists at a time. A request while it runs just sets
            // _rebuildOwed, so many simultaneous events collapse into one more walk.
            return _rebuildRunner ??= Task.Run(RunOwedRebuilds);
        }
    }

    /// <remarks>
    /// The next walk does not start until this one is done, so only one thread is driving the Spinnaker bus at a time.
    /// </remarks>
    private void RunOwedRebuilds()
    {
        while (true)
        {
            int removalGeneration;
            lock (_rebuildSchedule)
            {
                // Clearing _rebuildRunner under the same lock that RequestRebuild checks means a
                // request arriving now either sees the runner still set, and its owed flag is
                // picked up on the next loop, or starts a new runner.
                if (!_rebuildOwed || _teardownStarted)
                {
                    _rebuildRunner = null;
                    return;
                }
                _rebuildOwed = false;
                // This is the removal generation the walk begins after. FollowUpUnconfirmedRemoval
                // compares against it to tell whether a removal arrived mid-walk.
                removalGeneration = _unnamedRemovalGeneration;
            }

            bool walkWasComplete;
            bool built;
            try
            {
                built = BuildCameraList(refreshInterfaces: false, out walkWasComplete);
            }
            catch (Exception ex)
            {
                ReportQuietly(() => Log.Video.Error(ex, "Rebuilding the camera list failed"));
                // A failed walk counts as built and complete, so the loop neither spins on a
                // persistent fault nor starts retries for it.
                built = true;
                walkWasComplete = true;
            }

            if (!built)
            {
                // Every walk was overtaken by a camera event: walk once more.
                lock (_rebuildSchedule)
                {
                    // The loop continues only when no teardown has started: the check at the top
                    // of the loop ends it otherwise.
                    _rebuildOwed = true;
                }
                continue;
            }

            FollowUpUnconfirmedRemoval(walkWasComplete, removalGeneration);
        }
    }

    /// <summary>
    /// A removal can leave without taking its serial number with it, and <see cref="FindCameras"/> skips what it cannot read.
    /// A walk with a skipped camera must not retire a removal it cannot account for, so the bus is walked again, on a small
    /// wait, until one walk is complete or the retries in <see cref="UnconfirmedRemovalRetryDelays"/> run out.
    /// </summary>
    private void FollowUpUnconfirmedRemoval(bool walkWasComplete, int removalGeneration)
    {
        PendingRetry? retry = null;
        TimeSpan retryDelay = default;
        lock (_rebuildSchedule)
        {
            if (!_removalUnconfirmed || _teardownStarted)
            {
                return;
            }
            if (walkWasComplete)
            {
                // A complete walk retires the unconfirmed removals only if no unreadable removal
                // was recorded after it began.
                if (removalGeneration != _unnamedRemovalGeneration)
                {
                    // A camera left while this walk was running: that removal was recorded after the walk began and
                    // its serial number may have been lost. This walk cannot account for it, so neither may it retire it.
                    return;
                }
                _removalUnconfirmed = false;
                CancelPendingRetry();
                return;
            }
            if (_rebuildOwed)
            {
                // A camera event arrived during this walk and already schedules a walk of its own.
                return;
            }
            // At most one retry waits at a time; its own walk will report back here.
            if (_pendingRetry is not null)
            {
                return;
            }
            // The retries count 0 to 4 and take the delays 1, 2, 4, 8 and 16 s in turn. After the
            // fifth incomplete walk the removal is dropped as unconfirmed, and a warning is
            // logged.
            if (_unconfirmedRemovalRetries < UnconfirmedRemovalRetryDelays.Length)
            {
                retryDelay = UnconfirmedRemovalRetryDelays[_unconfirmedRemovalRetries++];
                retry = new PendingRetry();
                _pendingRetry = retry;
            }
            else
            {
                _removalUnconfirmed = false;
            }
        }

        if (retry is null)
        {
            ReportQuietly(() => Log.Video.Warn(
                "No walk of the camera bus was complete after a camera left; it may stay listed until the next camera event"));
            return;
        }

        // Completion is set after _pendingRetry is published but outside the lock. Until then,
        // PendingRetryCompletion can report the initial Task.CompletedTask.
        retry.Completion = RebuildAfterAsync(retryDelay, retry);
        retry.Completion.ForgetAsync(e => ReportQuietly(() => Log.Video.Error(e,
            "Walking the camera bus again after a camera left failed")));
    }

    /// <remarks>
    /// The delay waits on this retry's own cancellation token, which <see cref="Dispose"/> cancels, so teardown never
    /// waits out the pause.
    /// </remarks>
    private async Task RebuildAfterAsync(TimeSpan delay, PendingRetry retry)
    {
        try
        {
            // The delay runs on _timeProvider, so a test clock controls when a retry fires.
            await Task.Delay(delay, _timeProvider, retry.Cancellation.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        Task rebuild;
        lock (_rebuildSchedule)
        {
            // A retry cancelled or replaced while it was sleeping finds another retry, or none, in
            // the field and does nothing.
            if (!ReferenceEquals(_pendingRetry, retry))
            {
                return;
            }
            _pendingRetry = null;
            if (!_removalUnconfirmed || _teardownStarted)
            {
                return;
            }
            // RequestRebuild takes the same lock again. It is re-entrant for Monitor, so calling
            // it here is fine, and it runs without removal, so the retry ladder is not reset.
            rebuild = RequestRebuild();
        }
        RetryRebuildRequested?.Invoke();
        await rebuild.ConfigureAwait(false);
    }

    private void CancelPendingRetry()
    {
        // Must be called under _rebuildSchedule. The field is cleared before cancelling so a
        // waking retry fails the ReferenceEquals check.
        var retry = _pendingRetry;
        _pendingRetry = null;
        retry?.Cancellation.Cancel();
    }

    /// <remarks>
    /// A complete walk replaces the list with what it found, so a camera that is no longer on the bus can no longer linger.
    /// An incomplete walk only adds what it found: removing by an absence it never fully looked for is what used to make a
    /// routine rebuild clear every camera at once.
    /// Returns false when every walk over the bus was running while camera events kept arriving (see
    /// <see cref="RebuildCameraList"/>).
    /// </remarks>
    private bool BuildCameraList(bool refreshInterfaces, out bool complete)
    {
        complete = true;
        lock (_enumerationGate)
        {
            // Never start a walk the teardown will not wait for.
            if (_teardownStarted)
            {
                return true;
            }

            try
            {
                return RebuildCameraList(refreshInterfaces, out complete);
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Walking the camera list failed");
                complete = true;
                return true;
            }
        }
    }

    private bool RebuildCameraList(bool refreshInterfaces, out bool complete)
    {
        complete = true;
        // At most MaxRebuildWalks (3) walks. For example, if camera events overtake all three, the
        // method returns false and RunOwedRebuilds owes another walk instead of spinning here.
        for (var walk = 0; walk < MaxRebuildWalks; walk++)
        {
            // Read before the walk begins. Any event counted after this read means the snapshot
            // may miss it, so the Edit below compares against this value.
            var generationBefore = Threading.Volatile.Read(ref _cameraEventGeneration);
            var snapshot = EnumerateCamerasOverride?.Invoke() ?? FindCameras(refreshInterfaces);

            var applied = false;
            _devices.Edit(list =>
            {
                // Checked inside the Edit, under the same list lock that AddCamera and
                // RemoveCamera bump the counter in, so no camera event can slip in between this
                // check and applying the snapshot. If the generation moved, this walk predates an
                // event and is thrown away unapplied.
                if (Threading.Volatile.Read(ref _cameraEventGeneration) != generationBefore)
                {
                    return;
                }

                if (snapshot.IsComplete)
                {
                    // Only a complete walk may remove: a camera missing from an incomplete walk
                    // may simply not have been read. ToList materialises the difference before
                    // RemoveMany, because Except is lazy over the list being edited.
                    list.RemoveMany(list.Except(snapshot.Found).ToList());
                }
                // Adds only what the list lacks, so a walk never duplicates a camera an arrival
                // event already added.
                list.AddRange(snapshot.Found.Except(list).ToList());
                applied = true;
            });

            if (applied)
            {
                complete = snapshot.IsComplete;
                if (!snapshot.IsComplete)
                {
                    Log.Video.Warn(
                        "The camera list walk was incomplete; cameras it found were added and none were removed");
                }
                return true;
            }
        }

        Log.Video.Warn("Camera events kept overtaking the rebuild of the camera list; walking it again once they settle");
        return false;
    }

    private VideoSourceIdentifier ToIdentifier(string cameraSerial) => new(cameraSerial, VideoSourceTypeEnum.Spinnaker);

    private VideoSourceIdentifier ToIdentifier(ulong cameraSerial) =>
        new(cameraSerial.ToString(CultureInfo.InvariantCulture), VideoSourceTypeEnum.Spinnaker);
}
