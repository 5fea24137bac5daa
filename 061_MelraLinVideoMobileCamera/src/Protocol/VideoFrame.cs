namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Encoded video frame received over the protocol.
/// </summary>
public sealed class EncodedVideoFrame
{
    public ushort DeviceId { get; set; }
    /// <summary>
    /// Sequence and FrameNumber are 16-bit and wrap after 65535, so ordering comparisons must allow
    /// for wraparound.
    /// </summary>
    public ushort Sequence { get; set; }
    public ulong Timestamp { get; set; }
    public ushort FrameNumber { get; set; }
    public bool IsKeyframe { get; set; }
    /// <summary>
    /// Device orientation at the time the frame was captured (0–4).
    /// Lets Desktop stamp the per-session CSV's Orientation column with the
    /// phone's actual capture-time orientation rather than the live value at
    /// file-arrival.
    /// </summary>
    public byte Orientation { get; set; }
    /// <summary>
    /// Frame flags. Bit 0 (0x01) = <c>HFR</c> — this frame is part of a high-frame-rate
    /// (e.g. 240 fps) segment rather than 30 fps.
    /// </summary>
    public byte Flags { get; set; }
    public byte[] Data { get; set; } = Array.Empty<byte>();
}

/// <summary>
/// Event args for encoded video frame received.
/// </summary>
public sealed class EncodedVideoFrameEventArgs : EventArgs
{
    public EncodedVideoFrameEventArgs(EncodedVideoFrame frame)
    {
        // Frame is required; null is rejected here so handlers can read Frame without a check.
        Frame = frame ?? throw new ArgumentNullException(nameof(frame));
    }

    public EncodedVideoFrame Frame { get; }
}

/// <summary>
/// Event args for per-chunk transfer progress.
/// </summary>
public sealed class FileTransferProgressEventArgs : EventArgs
{
    public FileTransferProgressEventArgs(string deviceId, string filename, long totalBytes, long bytesReceived)
    {
        DeviceId = deviceId;
        Filename = filename;
        TotalBytes = totalBytes;
        BytesReceived = bytesReceived;
    }

    public string DeviceId { get; }
    public string Filename { get; }
    public long TotalBytes { get; }
    public long BytesReceived { get; }
    /// <summary>
    /// A zero or negative total gives 0 instead of dividing by zero; 512 of 2048 bytes gives 0.25.
    /// </summary>
    public double Progress => TotalBytes > 0 ? (double)BytesReceived / TotalBytes : 0;
}

/// <summary>
/// Event args for file transfer failure.
/// </summary>
public sealed class FileTransferFailedEventArgs : EventArgs
{
    public FileTransferFailedEventArgs(string deviceId, string code, string message)
    {
        DeviceId = deviceId;
        Code = code;
        Message = message;
    }

    public string DeviceId { get; }
    public string Code { get; }
    public string Message { get; }
}

/// <summary>
/// Clock synchronization data for multi-device timing alignment.
/// This is the minimal timing payload carried by the "file received" event.
/// </summary>
/// <param name="Frame0AbsoluteTimeUs">Phone-monotonic time (µs) of intra-file frame 0.</param>
/// <param name="TriggerReceivedPhoneTimeUs">Phone-monotonic time (µs) at which the
/// recording-start message from desktop arrived.</param>
/// <param name="TriggerDesktopTimeUs">Desktop-monotonic time (µs) at which the user
/// pressed start-recording.</param>
/// <param name="PhoneMinusDesktopOffsetUs">Phone-desktop monotonic offset (µs) at session
/// start.</param>
/// <param name="PtsSystemOffsetUs">Phone-side constant offset (µs) between the camera's
/// sensor PTS domain and the phone's monotonic clock.</param>
/// <param name="OffsetUncertaintyUs">Current offset-estimate error in µs.</param>
/// <param name="SkewPpm">Current oscillator skew estimate in parts per million.</param>
public sealed record ClockSyncTimingData(
    long   Frame0AbsoluteTimeUs           = 0,
    long   TriggerReceivedPhoneTimeUs     = 0,
    long   TriggerDesktopTimeUs           = 0,
    long   PhoneMinusDesktopOffsetUs      = 0,
    long   PtsSystemOffsetUs              = 0,
    long   OffsetUncertaintyUs            = 0,
    double SkewPpm                        = 0);

/// <summary>
/// Event args for file transfer completion.
/// </summary>
public sealed class FileTransferCompleteEventArgs : EventArgs
{
    public FileTransferCompleteEventArgs(string deviceId, string filename, string filePath, long fileSize, ClockSyncTimingData? clockSync = null)
    {
        DeviceId = deviceId;
        Filename = filename;
        FilePath = filePath;
        FileSize = fileSize;
        // A missing timing block becomes all zeros, so consumers never see null but must treat
        // zero offsets as possibly absent data.
        ClockSync = clockSync ?? new ClockSyncTimingData();
    }

    public string DeviceId { get; }
    public string Filename { get; }
    public string FilePath { get; }
    public long FileSize { get; }

    /// <summary>
    /// Clock synchronization data for multi-device timing alignment.
    /// </summary>
    public ClockSyncTimingData ClockSync { get; }

    // Backward-compatible accessors
    public long Frame0AbsoluteTimeUs => ClockSync.Frame0AbsoluteTimeUs;
    /// <summary>
    /// These just forward to ClockSync, so they always match it and cannot be set separately.
    /// </summary>
    public long TriggerReceivedPhoneTimeUs => ClockSync.TriggerReceivedPhoneTimeUs;
    public long TriggerDesktopTimeUs => ClockSync.TriggerDesktopTimeUs;
    public long PhoneMinusDesktopOffsetUs => ClockSync.PhoneMinusDesktopOffsetUs;
    public long PtsSystemOffsetUs => ClockSync.PtsSystemOffsetUs;
    public long OffsetUncertaintyUs => ClockSync.OffsetUncertaintyUs;
    public double SkewPpm => ClockSync.SkewPpm;
}
