using MelraLin.Video.MobileCamera.Protocol;

using MelraLin.Video.MobileCamera.Transport;

using MotionCatalyst.Logging;



namespace MelraLin.Video.MobileCamera.Services;



/// <summary>

/// Service that handles ring-buffer and recording operations on mobile devices.
/// Controls when ring buffer recording starts and stops, and when recorded
/// sessions are triggered.

/// </summary>

public sealed class RecordingService

{

    private readonly ConnectivityService _connectivityService;

    private readonly Connectivity _connectivity;

    /// <summary>
    /// Fixed at construction; the directory is created only when EnsureOutputDirectoryExists is
    /// called.
    /// </summary>
    private readonly string _outputDirectory;



    /// <summary>

    /// Gets the directory where video files are downloaded from devices.

    /// </summary>

    public string OutputDirectory => _outputDirectory;



    /// <summary>

    /// Creates a recording service for a device connection set.

    /// </summary>

    /// <param name="connectivityService">Service that tracks live device connections.</param>

    /// <param name="connectivity">Connectivity state exposing connected devices.</param>

    /// <param name="outputDirectory">Directory for downloaded videos, or null to use shared MobileCamera storage.</param>

    /// <exception cref="ArgumentNullException"><paramref name="connectivityService"/> or <paramref name="connectivity"/> is null.</exception>

    public RecordingService(ConnectivityService connectivityService, Connectivity connectivity, string? outputDirectory = null)

    {

        _connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));

        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));

        // Null, empty or whitespace falls back to the shared MobileCamera folder.
        _outputDirectory = MobileCameraStorage.ResolveOutputDirectory(outputDirectory);

    }



    /// <summary>

    /// Creates the download directory used for iOS video captures.

    /// </summary>

    public void EnsureOutputDirectoryExists() => Directory.CreateDirectory(_outputDirectory);



    /// <summary>

    /// Sends ring buffer parameters to all connected devices.

    /// </summary>

    public async Task SetRingBufferParamsAsync(TimeSpan beforeTrigger, TimeSpan afterTrigger)

    {

        var tasks = new List<Task>();

        foreach (var deviceId in GetConnectedDeviceIds())

        {

            // Readiness is cleared before sending, so a device does not count as ready with the
            // old parameters until it confirms the new ones.
            _connectivityService.UpdateRingBufferReady(deviceId, false);

            // A device can be listed as connected but have no live connection. It then has its
            // readiness cleared but gets no parameters.
            var conn = _connectivityService.GetConnectionByDeviceId(deviceId);

            if (conn != null)

            {

                tasks.Add(conn.SendSetRingBufferParamsAsync(beforeTrigger, afterTrigger));

            }

        }

        if (tasks.Count > 0)

        {

            // Sends run in parallel. If one fails, the exception comes out here once all have
            // finished, and the summary log is skipped.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            Log.Video.Info(string.Create(System.Globalization.CultureInfo.InvariantCulture,

                $"Ring buffer params sent to {tasks.Count} device(s): " +

                $"before={beforeTrigger.TotalSeconds:F1}s, " +

                $"after={afterTrigger.TotalSeconds:F1}s"));

        }

    }



    /// <summary>

    /// Sends ring buffer parameters to a specific device.

    /// </summary>

    public async Task SetRingBufferParamsAsync(string deviceId, TimeSpan beforeTrigger, TimeSpan afterTrigger, CancellationToken ct = default)

    {

        var conn = _connectivityService.GetConnectionByDeviceId(deviceId);

        if (conn == null)

        {

            Log.Video.Warn(FormattableString.Invariant(

                $"SetRingBufferParamsAsync: Device not connected: {deviceId}"));

            return;

        }

        // Cleared only after the connection is found, so a device that is not connected keeps its
        // previous readiness state.
        _connectivityService.UpdateRingBufferReady(deviceId, false);

        Log.Video.Debug(FormattableString.Invariant(

            $"Ring buffer ready reset for {deviceId}, waiting for iOS confirmation"));

        // If this send fails or is cancelled, readiness stays false.
        await conn.SendSetRingBufferParamsAsync(beforeTrigger, afterTrigger, ct).ConfigureAwait(false);

        Log.Video.Info(string.Create(System.Globalization.CultureInfo.InvariantCulture,

            $"Ring buffer params sent to {deviceId}: " +

            $"before={beforeTrigger.TotalSeconds:F1}s, " +

            $"after={afterTrigger.TotalSeconds:F1}s"));

    }



    /// <summary>

    /// Starts recording on a specific device.

    /// </summary>

    public async Task StartRecordingAsync(string deviceId, string sessionId)

    {

        var conn = _connectivityService.GetConnectionByDeviceId(deviceId);

        // A device that is not connected is logged and skipped; the caller gets no error.
        if (conn == null)

        {

            Log.Video.Warn(FormattableString.Invariant(

                $"StartRecordingAsync: Device not connected: {deviceId}"));

            return;

        }

        await conn.SendStartRecordingAsync(sessionId).ConfigureAwait(false);

    }



    /// <summary>

    /// Starts recording on all connected devices.

    /// </summary>

    public async Task StartRecordingAllAsync(string sessionId)

    {

        var tasks = new List<Task>();

        // Devices without a live connection are skipped without a log, so the logged count can be
        // lower than the number listed as connected.
        foreach (var deviceId in GetConnectedDeviceIds())

        {

            var conn = _connectivityService.GetConnectionByDeviceId(deviceId);

            if (conn != null)

            {

                tasks.Add(conn.SendStartRecordingAsync(sessionId));

            }

        }

        if (tasks.Count > 0)

        {

            await Task.WhenAll(tasks).ConfigureAwait(false);

            Log.Video.Info(FormattableString.Invariant(

                $"Start recording sent to {tasks.Count} device(s): sessionId={sessionId}"));

        }

    }



    /// <summary>

    /// Stops recording on a specific device.

    /// </summary>

    public async Task StopRecordingAsync(string deviceId)

    {

        var conn = _connectivityService.GetConnectionByDeviceId(deviceId);

        if (conn == null)

        {

            Log.Video.Warn(FormattableString.Invariant(

                $"StopRecordingAsync: Device not connected: {deviceId}"));

            return;

        }

        await conn.SendCommandAsync(CommandType.StopRecording).ConfigureAwait(false);

    }



    /// <summary>

    /// Triggers a recorded session on a device.
    /// </summary>
    /// <param name="deviceId">The connected device identifier.</param>
    /// <param name="sessionId">The iOS session identifier that owns the trigger.</param>
    /// <param name="triggerDesktopTimeUs">An optional anchored desktop trigger timestamp in microseconds.</param>

    public async Task TriggerAsync(string deviceId, string sessionId, long? triggerDesktopTimeUs = null)

    {

        var conn = _connectivityService.GetConnectionByDeviceId(deviceId);

        if (conn == null)

        {

            Log.Video.Warn(FormattableString.Invariant(

                $"TriggerAsync: Device not connected: {deviceId}"));

            return;

        }

        await conn.SendTriggerAsync(sessionId, triggerDesktopTimeUs).ConfigureAwait(false);

    }



    /// <summary>
    /// Lazy: reads the device list while the caller loops over it.
    /// </summary>
    private IEnumerable<string> GetConnectedDeviceIds()

    {

        var connectedDevices = _connectivity.ConnectedDevices;

        foreach (var device in connectedDevices.Items)

        {

            yield return device.DeviceId;

        }

    }

}
