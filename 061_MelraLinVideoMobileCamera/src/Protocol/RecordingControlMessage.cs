using System.Text.Json;
using TelnoRen.Model.Interfaces.Capture;

namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Recording pre/post-trigger buffer parameters.
/// </summary>
public sealed class RingBufferParams
{
    public double BeforeTriggerSeconds { get; set; }
    public double AfterTriggerSeconds { get; set; }
}

/// <summary>
/// Sets recording pre/post-trigger buffer parameters.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class SetRingBufferParamsMessage : ControlMessage
{
    /// <summary>
    /// Several command classes share this one type byte; the receiver tells them apart by the
    /// "command" string in the JSON payload.
    /// </summary>
    public override ControlMessageType MessageType => ControlMessageType.Command;

    public RingBufferParams RingBufferParams { get; set; } = new();
    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "setRingBufferParams",
            version = 3,
            timestamp = Timestamp,
            ringBufferParams = new
            {
                beforeTriggerSeconds = RingBufferParams.BeforeTriggerSeconds,
                afterTriggerSeconds = RingBufferParams.AfterTriggerSeconds
            }
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// TimeSpan is flattened to fractional seconds, e.g. 1.5 s before and 3 s after are sent as 1.5
    /// and 3.0.
    /// </summary>
    public static SetRingBufferParamsMessage Create(TimeSpan beforeTrigger, TimeSpan afterTrigger)
        => new()
        {
            RingBufferParams = new RingBufferParams
            {
                BeforeTriggerSeconds = beforeTrigger.TotalSeconds,
                AfterTriggerSeconds = afterTrigger.TotalSeconds
            }
        };
}

/// <summary>
/// Starts a recording session.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class StartRecordingMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    /// <summary>Unique session identifier for file correlation.</summary>
    public string SessionId { get; set; } = string.Empty;

    /// <summary>
    /// Direct desktop monotonic time (µs, System.Diagnostics.Stopwatch) that frame 0
    /// of this session corresponds to. Mobile subtracts its local clock offset
    /// to derive a phone-monotonic anchor.
    /// </summary>
    public long StartDesktopTimeUs { get; set; }

    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "startRecording",
            version = 3,
            sessionId = SessionId,
            startDesktopTimeUs = StartDesktopTimeUs,
            timestamp = Timestamp
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// A start time of 0 is sent as-is when the caller gives no desktop time.
    /// </summary>
    public static StartRecordingMessage Create(string sessionId, long startDesktopTimeUs = 0)
        => new()
        {
            SessionId = sessionId,
            StartDesktopTimeUs = startDesktopTimeUs
        };
}

/// <summary>
/// Triggers save of ring buffer contents to file.
/// Type 0x14 (desktop → mobile).
/// <para>
/// Carries the desktop's <c>Stopwatch</c>-monotonic time (µs) at the moment the
/// user pressed trigger. The phone converts this to a phone-local µs offset and
/// uses it to decide where to cut the recording.
/// </para>
/// </summary>
public sealed class TriggerMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    public string SessionId { get; set; } = string.Empty;

    /// <summary>
    /// Desktop monotonic time (µs, <see cref="System.Diagnostics.Stopwatch"/>) at
    /// which the trigger button was pressed. Mobile uses its current
    /// <see cref="ClockSyncTimingData.PhoneMinusDesktopOffsetUs"/> to compute the
    /// equivalent phone-time anchor.
    /// </summary>
    public long TriggerDesktopTimeUs { get; set; }

    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "trigger",
            version = 3,
            sessionId = SessionId,
            triggerDesktopTimeUs = TriggerDesktopTimeUs,
            timestamp = Timestamp
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// The trigger time should come from the same Stopwatch-based microsecond clock as the start
    /// time, since the phone maps both through one clock offset.
    /// </summary>
    public static TriggerMessage Create(string sessionId, long triggerDesktopTimeUs)
        => new()
        {
            SessionId = sessionId,
            TriggerDesktopTimeUs = triggerDesktopTimeUs
        };
}

/// <summary>
/// Audio trigger parameters sent to mobile device.
/// </summary>
public sealed class AudioTriggerParams
{
    public bool Enabled { get; set; }
    public double ThresholdPercent { get; set; }
}

/// <summary>
/// Sets audio trigger parameters for audio-based recording triggers.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class SetAudioTriggerParamsMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    public AudioTriggerParams AudioTriggerParams { get; set; } = new();
    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "setAudioTriggerParams",
            version = 3,
            timestamp = Timestamp,
            audioTriggerParams = new
            {
                enabled = AudioTriggerParams.Enabled,
                thresholdPercent = AudioTriggerParams.ThresholdPercent
            }
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    public static SetAudioTriggerParamsMessage Create(bool enabled, double thresholdPercent)
        => new()
        {
            AudioTriggerParams = new AudioTriggerParams
            {
                Enabled = enabled,
                ThresholdPercent = thresholdPercent
            }
        };
}

/// <summary>
/// Audio event from mobile (e.g., trigger or non-trigger level update).
/// Type 0x13 (mobile → desktop).
/// Payload is JSON, broadcast to all subscribers.
/// </summary>
public sealed class AudioEventMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Event;

    /// <summary>
    /// Event type: "audioTrigger" or "audioLevelUpdate".
    /// </summary>
    public string EventType { get; set; } = string.Empty;

    /// <summary>
    /// Device that sent the event.
    /// </summary>
    public string DeviceId { get; set; } = string.Empty;

    /// <summary>
    /// Audio level (0.0 to 1.0).
    /// </summary>
    public double Level { get; set; }

    /// <summary>
    /// Trigger timestamp (mobile local UTC millis). Only set for audioTrigger events.
    /// Desktop must convert to desktop-local time via ClockSynchronizer before correlating.
    /// </summary>
    public long? TriggerTimestamp { get; set; }

    /// <summary>
    /// Event timestamp (mobile local UTC millis).
    /// </summary>
    public long Timestamp { get; set; }

    // Facade properties for disambiguation
    public bool IsAudioTrigger => EventType == "audioTrigger";
    /// <summary>
    /// Exact, case-sensitive comparison against the two names accepted by DeserializePayload.
    /// </summary>
    public bool IsAudioLevelUpdate => EventType == "audioLevelUpdate";

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "event",
            @event = EventType,
            deviceId = DeviceId,
            level = Level,
            triggerTimestamp = TriggerTimestamp,
            timestamp = Timestamp
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    internal static AudioEventMessage? DeserializePayload(ReadOnlySpan<byte> payload)
    {
        try
        {
            using var doc = JsonDocument.Parse(payload.ToArray());
            var root = doc.RootElement;
            var eventType = root.TryGetProperty("event", out var ev) ? ev.GetString() ?? "" : "";

            // Any other event name is rejected with null, so unknown events never reach
            // subscribers as AudioEventMessage.
            if (eventType != "audioTrigger" && eventType != "audioLevelUpdate")
                return null;

            return new AudioEventMessage
            {
                EventType = eventType,
                DeviceId = root.TryGetProperty("deviceId", out var did) ? did.GetString() ?? "" : "",
                Level = root.TryGetProperty("level", out var lv) ? lv.GetDouble() : 0.0,
                TriggerTimestamp = root.TryGetProperty("triggerTimestamp", out var tt)
                    && tt.ValueKind != JsonValueKind.Null
                    ? tt.GetInt64() : null,
                Timestamp = root.TryGetProperty("timestamp", out var ts) ? ts.GetInt64() : 0
            };
        }
        catch
        {
            return null;
        }
    }
}

/// <summary>
/// Ping message for device-health monitoring.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class PingMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    public long T1 { get; set; }

    /// <summary>
    /// Unlike most commands this payload has no version field, and its timestamp is taken at
    /// serialization time.
    /// </summary>
    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "ping",
            t1 = T1,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    public static PingMessage Create(long t1)
        => new() { T1 = t1 };
}

/// <summary>
/// Health update message.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class HealthUpdateMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    /// <summary>Round-trip time in ms.</summary>
    public long Rtt { get; set; }

    /// <summary>Health quality: excellent, good, fair, poor, bad.</summary>
    public string Quality { get; set; } = "good";

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "healthUpdate",
            rtt = Rtt,
            quality = Quality,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// Bands are exclusive upper bounds in ms: 29 is excellent, 30 is good, 150 is poor, and 300 or
    /// more (including any larger value) is bad.
    /// </summary>
    public static string QualityFromRtt(long rtt) => rtt switch
    {
        < 30 => "excellent",
        < 80 => "good",
        < 150 => "fair",
        < 300 => "poor",
        _ => "bad"
    };
}

/// <summary>
/// Camera exposure mode change.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class SetExposureMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    /// <summary>Exposure mode: "auto" or "manual".</summary>
    public string ExposureMode { get; set; } = "auto";

    /// <summary>Exposure duration in seconds (manual mode only).</summary>
    public double? ExposureDuration { get; set; }

    /// <summary>ISO (manual mode only).</summary>
    public float? Iso { get; set; }

    public override byte[] Serialize()
    {
        // Null duration or ISO is sent as JSON null, which is how auto mode leaves them unset.
        var payload = new
        {
            type = "command",
            command = "setExposure",
            exposureMode = ExposureMode,
            exposureDuration = ExposureDuration,
            iso = Iso,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }
}

/// <summary>
/// Camera white balance mode change.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class SetWhiteBalanceMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    /// <summary>White balance mode: "auto" or "manual".</summary>
    public string WhiteBalanceMode { get; set; } = "auto";

    /// <summary>Color temperature in Kelvin (manual mode only).</summary>
    public float? Temperature { get; set; }

    /// <summary>Tint value (manual mode only).</summary>
    public float? Tint { get; set; }

    public override byte[] Serialize()
    {
        // Null temperature or tint goes out as JSON null when the mode is auto.
        var payload = new
        {
            type = "command",
            command = "setWhiteBalance",
            whiteBalanceMode = WhiteBalanceMode,
            temperature = Temperature,
            tint = Tint,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }
}

/// <summary>
/// Preferred codec selection from desktop to mobile.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class SelectCodecMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    /// <summary>Preferred codec: "h264", "hevc", "prores422", "prores422HQ".</summary>
    public string Codec { get; set; } = "h264";

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "selectCodec",
            codec = Codec,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// The codec string is passed through unchecked; the phone decides what it accepts.
    /// </summary>
    public static SelectCodecMessage Create(string codec) => new() { Codec = codec };
}

/// <summary>
/// Health thresholds sent from desktop to mobile.
/// Type 0x12 (desktop → mobile).
/// </summary>
public sealed class SetHealthThresholdsMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.Command;

    public double BatteryWarning { get; set; }
    public double BatteryCritical { get; set; }
    /// <summary>
    /// Storage thresholds are integers while battery thresholds are fractional, matching the types
    /// of DeviceHealthThresholds.Default.
    /// </summary>
    public long StorageWarning { get; set; }
    public long StorageCritical { get; set; }
    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public override byte[] Serialize()
    {
        var payload = new
        {
            type = "command",
            command = "setHealthThresholds",
            version = 3,
            timestamp = Timestamp,
            thresholds = new
            {
                batteryWarning = BatteryWarning,
                batteryCritical = BatteryCritical,
                storageWarning = StorageWarning,
                storageCritical = StorageCritical
            }
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// Always sends the shared default thresholds; callers wanting other values set the properties
    /// directly.
    /// </summary>
    public static SetHealthThresholdsMessage Create()
    {
        var defaults = DeviceHealthThresholds.Default;
        return new SetHealthThresholdsMessage
        {
            BatteryWarning = defaults.BatteryWarning,
            BatteryCritical = defaults.BatteryCritical,
            StorageWarning = defaults.StorageWarning,
            StorageCritical = defaults.StorageCritical
        };
    }
}
