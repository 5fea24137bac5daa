using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.MobileCamera.Protocol;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.MobileCamera.Services;

/// <summary>
/// Service that manages frame delivery: routes encoded frames to per-device decoders,
/// decodes them, and delivers decoded frames to observers via Streamer.
/// </summary>
public sealed class FrameDeliveryService : IDisposable
{


    /// <summary>
    /// Keyed by device id. Holds at most one decoder per device; a codec switch disposes the old
    /// one before the new one is stored.
    /// </summary>
    private readonly ConcurrentDictionary<string, IVideoStreamDecoder> _decoders = new();
    /// <summary>
    /// Codec each device's decoder was built for. Compared with every frame's HEVC flag to spot an
    /// H.264/HEVC switch.
    /// </summary>
    private readonly ConcurrentDictionary<string, AVCodecID> _decoderCodecs = new();
    private readonly ConcurrentDictionary<string, Streamer> _streamers = new();
    /// <summary>
    /// Locks are never removed, so Dispose can wait on every device that ever delivered a frame.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lock> _deviceLocks = new();
    private volatile bool _isDisposed;

    /// <summary>
    /// Number of frames the decoder may drop while waiting for a keyframe before asking for
    /// one again. At ~30 fps this is roughly one request every 10 seconds.
    /// </summary>
    internal const int KeyframeRequestInterval = 300;

    /// <summary>
    /// Decoders waiting for a keyframe, and how many frames they have dropped while waiting.
    /// </summary>
    private readonly ConditionalWeakTable<IVideoStreamDecoder, StrongBox<int>> _framesDroppedAwaitingKeyframe = [];

    /// <summary>
    /// The connection a decoder last decoded a keyframe from. Lets frames that come from a
    /// different connection than it was synced to be dropped until that connection's next keyframe.
    /// </summary>
    private readonly ConditionalWeakTable<IVideoStreamDecoder, string> _keyframeSources = [];

    /// <summary>
    /// Raised when a device has to push a new keyframe because its video decoder has just started
    /// waiting for one. The argument is the device id.
    /// </summary>
    public event EventHandler<string>? KeyframeNeeded;

    /// <summary>
    /// Raised with the connection id for every frame offered to <see cref="ProcessFrame(string, EncodedVideoFrame, string?)"/>, including
    /// frames dropped for a shut-down stream or an unknown device. Lets tests watch frame offers
    /// without depending on video payloads that can actually be decoded.
    /// </summary>
    internal Action<string?>? FrameOfferedForTesting { get; set; }

    /// <summary>
    /// Remembers a streamer under a device id, so decoded frames can be delivered to it.
    /// </summary>
    /// <param name="deviceId">The device id of the connection.</param>
    /// <param name="streamer">The streamer to remember.</param>
    public void RegisterStreamer(string deviceId, Streamer streamer)
    {

        _streamers[deviceId] = streamer;
        Log.Video.Info(FormattableString.Invariant(
            $"Registered streamer for device: {deviceId}. Total streamers: {_streamers.Count}"));
    }

    /// <summary>
    /// Forgets the streamer of a device.
    /// </summary>
    /// <param name="deviceId">The device id of the connection.</param>
    public void UnregisterStreamer(string deviceId)
    {

        _streamers.TryRemove(deviceId, out _);
        Log.Video.Info(FormattableString.Invariant(
            $"Unregistered streamer for device: {deviceId}"));
    }

    /// <summary>
    /// Gets the streamer for a device, if there is one.
    /// </summary>
    /// <param name="deviceId">The device id of the connection.</param>
    /// <returns>The streamer, or null if the device has none.</returns>
    public Streamer? GetStreamer(string deviceId)
    {
        _streamers.TryGetValue(deviceId, out var streamer);
        return streamer;
    }

    /// <summary>
    /// Decodes an encoded frame from a device and delivers the decoded frame to its streamer.
    /// </summary>
    /// <param name="deviceId">The device id the frame belongs to.</param>
    /// <param name="frame">The encoded frame from the connection.</param>
    /// <returns>True if the frame produced a decoded frame; false if it was dropped or could not be decoded.</returns>
    public bool ProcessFrame(string deviceId, EncodedVideoFrame frame)
    {
        return ProcessFrame(deviceId, frame, sourceId: null);
    }

    /// <summary>
    /// Decodes an encoded frame and delivers the decoded frame to its streamer, remembering which
    /// connection it came from so a later keyframe can be tracked.
    /// </summary>
    /// <param name="deviceId">The device id the frame belongs to.</param>
    /// <param name="frame">The encoded frame from the connection.</param>
    /// <param name="sourceId">The id of the connection the frame came from, for tracking keyframes.</param>
    /// <returns>True if the frame produced a decoded frame; false if it was dropped or could not be decoded.</returns>
    public bool ProcessFrame(string deviceId, EncodedVideoFrame frame, string? sourceId)
    {
        // Invoked before any check, so tests see frames that are dropped for a disposed service, a
        // bad id or a missing streamer.
        FrameOfferedForTesting?.Invoke(sourceId);

        // Early check: if disposed, don't process (avoid accessing disposed objects)
        if (_isDisposed || string.IsNullOrEmpty(deviceId))
        {
            return false;
        }

        // Only GUID device ids are decoded; anything else is dropped before a lock or decoder is
        // created.
        if (!Guid.TryParse(deviceId, out _))
        {
            return false;
        }

        // Without a registered streamer the frame is dropped before decoding, so no decoder exists
        // yet for that device.
        if (!_streamers.TryGetValue(deviceId, out var streamer))
        {
            return false;
        }

        // Use per-device lock to ensure video stream isn't consumed concurrently
        // Get or create device-specific lock atomically to prevent race conditions
        // where two threads create separate locks for the same device
        var deviceLock = _deviceLocks.GetOrAdd(deviceId, _ => new Lock());
        // Dispose takes each of these locks once, so a frame that holds one finishes before the
        // decoders are disposed.
        lock (deviceLock)
        {
            // Re-check after acquiring lock
            if (_isDisposed)
            {
                return false;
            }

            // Decode frame and deliver to streamer
            return DecodeAndDeliver(deviceId, frame, sourceId, streamer);
        }
    }

    /// <summary>
    /// Decodes one encoded frame and delivers the decoded frame to the device's streamer.
    /// Must be called while holding the per-device lock.
    /// </summary>
    /// <param name="deviceId">The device id the frame belongs to.</param>
    /// <param name="frame">The encoded frame from the connection.</param>
    /// <param name="sourceId">The id of the connection the frame came from, if known.</param>
    /// <param name="streamer">The streamer the decoded frame is delivered to.</param>
    /// <returns>True if the frame produced a decoded frame; false if it was dropped or could not be decoded.</returns>
    private bool DecodeAndDeliver(string deviceId, EncodedVideoFrame frame, string? sourceId, Streamer streamer)
    {
        // Determine codec from frame flags
        bool isHevc = (frame.Flags & VideoFrameFlags.IsHevc) != 0;
        AVCodecID codecId = isHevc ? AVCodecID.AV_CODEC_ID_HEVC : AVCodecID.AV_CODEC_ID_H264;

        // Get or create VideoStreamDecoder for this device
        bool isNew = false;

        // The factory can run on more than one thread even though only one result is stored. Here
        // the per-device lock serialises calls for a device, so isNew is set only by the call
        // whose decoder is kept.
        var decoder = _decoders.GetOrAdd(deviceId, _ =>
        {
            string codecName = isHevc ? "HEVC" : "H.264";
            Log.Video.Info(FormattableString.Invariant(
                $"Creating VideoStreamDecoder ({codecName}) for device {deviceId}"));
            isNew = true;
            _decoderCodecs[deviceId] = codecId;

            return new VideoStreamDecoder(codecId);
        });

        // If codec type changed (H264 ↔ HEVC), recreate the decoder with the correct codec
        if (!isNew && _decoderCodecs.TryGetValue(deviceId, out var existingCodec) && existingCodec != codecId)
        {
            Log.Video.Info(FormattableString.Invariant(
                $"Codec changed to {(isHevc ? "HEVC" : "H.264")}, recreating decoder for device {deviceId}"));
            if (_decoders.TryRemove(deviceId, out var oldDecoder))
            {
                oldDecoder.Dispose();
            }

            decoder = new VideoStreamDecoder(codecId);
            _decoders[deviceId] = decoder;
            _decoderCodecs[deviceId] = codecId;
            isNew = true;
        }

        // Start waiting for a keyframe before the first frame - there is nothing to decode
        // against until the stream's parameter sets (SPS/PPS/VPS) have been seen
        if (isNew)
        {
            // The counter starts at 0, so the first repeat request goes out after
            // KeyframeRequestInterval dropped frames (300, about 10 s at 30 fps).
            _framesDroppedAwaitingKeyframe.AddOrUpdate(decoder, new StrongBox<int>(0));
            // Raised on every new decoder, including after a codec switch, because the new decoder
            // has no parameter sets yet.
            KeyframeNeeded?.Invoke(this, deviceId);
        }

        // A keyframe always goes on to decode, even when it comes over another connection; that is
        // how a decoder re-syncs to the new connection.
        if (frame.IsKeyframe)
        {
            // A fresh keyframe means decoding can resume
            _framesDroppedAwaitingKeyframe.Remove(decoder);

            // And the frames now arriving can be tracked against the connection this keyframe is from
            if (sourceId is not null)
            {
                _keyframeSources.AddOrUpdate(decoder, sourceId);
            }
        }
        else if (IsFromAnotherStream(decoder, deviceId, frame, sourceId) ||
                 IsAwaitingKeyframe(decoder, deviceId, frame))
        {
            return false;
        }

        ulong? mediaTimeStart;
        long nativeTimestamp;
        bool anyFrameReceived = false;
        Ref<IVideoFrame>? decodedFrame = default;
        try
        {
            // The frame timestamp is in microseconds; the decoder works in HNS ticks.
            nativeTimestamp = (long)frame.Timestamp * 10;
            decoder.SendBytes(frame.Data, nativeTimestamp);

            // Keeps pulling until the decoder returns non-zero, because one packet can yield zero
            // or several frames.
            while (decoder.ReceiveVideoFrame(out decodedFrame) == 0)
            {
                if (decodedFrame.HasValue)
                {
                    // HNS ticks / 10 → microseconds
                    mediaTimeStart = (ulong)(decodedFrame.Value.Value.MediaTimeStart.Ticks / 10);
                    streamer.DeliverFrame(decodedFrame.Value, mediaTimeStart.Value);
                    anyFrameReceived = true;
                }
            }

            if (!anyFrameReceived && frame.IsKeyframe)
            {
                Log.Video.Warn(FormattableString.Invariant(
                    $"H.264 decoder produced no frames for KEYFRAME (seq={frame.Sequence})"));
            }

            return anyFrameReceived;
        }
        catch (ObjectDisposedException)
        {
            // Decoder was disposed (device disconnected mid-frame) - expected, not an error
            Log.Video.Debug(FormattableString.Invariant(
                $"Frame dropped for device {deviceId}; decoder disposed"));
            return false;
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, FormattableString.Invariant(
                $"Error delivering frame for device {deviceId}"));
            return false;
        }
    }

    /// <summary>
    /// Decides whether a frame has to be dropped while the decoder waits for a keyframe, and asks
    /// for one again at intervals. Must be called while holding the per-device lock.
    /// </summary>
    /// <param name="decoder">The decoder the frame is for.</param>
    /// <param name="deviceId">The device id the frame belongs to.</param>
    /// <param name="frame">The frame being offered.</param>
    /// <returns>True if the frame must be dropped; false if the decoder was not waiting for a keyframe.</returns>
    private bool IsAwaitingKeyframe(IVideoStreamDecoder decoder, string deviceId, EncodedVideoFrame frame)
    {
        if (!_framesDroppedAwaitingKeyframe.TryGetValue(decoder, out var dropCounter))
        {
            return false;
        }

        // The box is shared through the weak table, so incrementing it here updates the count for
        // later frames without writing it back.
        int droppedFrames = ++dropCounter.Value;
        Log.Video.Debug(FormattableString.Invariant(
            $"Dropped frame seq={frame.Sequence} for device {deviceId}; decoder is waiting for a keyframe"));

        // Ask again only at intervals, so a lost request is retried without requesting
        // an enormous number of keyframes
        if (droppedFrames % KeyframeRequestInterval == 0)
        {
            if (droppedFrames == KeyframeRequestInterval)
            {
                Log.Video.Warn(FormattableString.Invariant(
                    $"No keyframe from device {deviceId} after {droppedFrames} frames; asking again"));
            }
            else
            {
                Log.Video.Debug(FormattableString.Invariant(
                    $"Still no keyframe from device {deviceId} after {droppedFrames} frames; asking again"));
            }

            KeyframeNeeded?.Invoke(this, deviceId);
        }

        return true;
    }

    /// <summary>
    /// Decides whether a frame has to be dropped because the decoder was synced to frames coming
    /// over another connection: the stream would then mix two encodings.
    /// The drop lasts until a keyframe arrives over the new connection, which is also requested.
    /// Must be called while holding the per-device lock.
    /// </summary>
    /// <param name="decoder">The decoder the frame is for.</param>
    /// <param name="deviceId">The device id the frame belongs to.</param>
    /// <param name="frame">The frame being offered.</param>
    /// <param name="sourceId">The id of the connection the frame came from, if known.</param>
    /// <returns>True if the frame must be dropped; false if it came from the connection the decoder is synced to.</returns>
    private bool IsFromAnotherStream(IVideoStreamDecoder decoder, string deviceId, EncodedVideoFrame frame, string? sourceId)
    {
        // Frames without a source id, or arriving before any keyframe has set a source, are never
        // dropped here.
        if (sourceId is null || !_keyframeSources.TryGetValue(decoder, out var keyframeSourceId) ||
            keyframeSourceId == sourceId)
        {
            return false;
        }

        // Removing the source stops the check from firing again; until a keyframe from the new
        // connection arrives, IsAwaitingKeyframe handles the drops.
        _keyframeSources.Remove(decoder);
        _framesDroppedAwaitingKeyframe.AddOrUpdate(decoder, new StrongBox<int>(0));
        Log.Video.Info(string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Preview frames for device {deviceId} now come over connection {sourceId}, not " +
            $"{keyframeSourceId}; waiting for a keyframe (seq={frame.Sequence} dropped)"));
        KeyframeNeeded?.Invoke(this, deviceId);
        return true;
    }

    /// <summary>
    /// Removes and disposes the decoder for a device.
    /// </summary>
    /// <param name="deviceId">The device id of the decoder.</param>
    public void RemoveDecoder(string deviceId)
    {
        // Leaves the codec, lock and keyframe state in place. The weak tables let go of their
        // entries once the decoder is collected, and the next frame builds a fresh decoder.
        if (_decoders.TryRemove(deviceId, out var decoder))
        {
            decoder.Dispose();
        }
    }

    /// <summary>
    /// Forgets all streamers but leaves the frame delivery running.
    /// </summary>
    public void ClearStreamers() => _streamers.Clear();

    /// <summary>
    /// Disposes all decoders and forgets all streamers.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing; this check is not atomic against two threads calling Dispose
        // at once.
        if (_isDisposed)
        {
            return;
        }

        // Set before the locks are drained, so a frame that gets a lock afterwards sees the flag
        // in ProcessFrame's second check and stops.
        _isDisposed = true;

        // Wait for any in-flight frame delivery to drain before tearing decoders down, so a
        // contended frame can never run against a decoder that is being disposed
        foreach (var deviceLock in _deviceLocks.Values)
        {
            // An empty lock body is enough: getting the lock means the frame that held it has
            // finished.
            lock (deviceLock) { }
        }

        foreach (var decoder in _decoders.Values)
        {
            try
            {
                // A failing decoder is logged and skipped so the rest are still disposed.
                decoder.Dispose();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, (StringIfNotFormattableStringAdapter)"Failed to dispose decoder");
            }
        }

        _decoders.Clear();
        _streamers.Clear();
    }



}
