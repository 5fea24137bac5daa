using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Pairing response from desktop to mobile device.
/// Includes the desktop's certificate thumbprint for TLS-PSK.
/// Type 0x10 (desktop → mobile).
/// </summary>
public sealed class PairingResponseMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.PairingResponse;

    public string DeviceId { get; set; } = string.Empty;

    /// <summary>
    /// Whether pairing was approved.
    /// </summary>
    public bool Approved { get; set; }

    /// <summary>
    /// SHA-256 thumbprint of desktop's TLS-PSK identity.
    /// Present only if Approved is true.
    /// </summary>
    public string? Thumbprint { get; set; }

    /// <summary>
    /// Desktop server's display name for mDNS advertisement.
    /// </summary>
    public string? ServerName { get; set; }

    /// <summary>
    /// Stamped when the object is constructed, not when it is serialized, so a reused instance
    /// sends its original creation time.
    /// </summary>
    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>
    /// The 2-byte numericDeviceId to use for all subsequent data frames. Desktop owns
    /// identifier allocation; mobile rekeys every DataMessage/ClockSyncMessage/GPS/IMU
    /// frame to this id after receiving the approval. Without allocation, multiple phones
    /// would all default to 0x0000, fan into the same camera slot, and silently corrupt
    /// the UI. Present only when Approved is true.
    /// </summary>
    public ushort NumericDeviceId { get; set; }

    /// <summary>
    /// Whether the phone must present a valid pairing code (first pairing, no PSK yet).
    /// True for normal first-pairing approval. False for reconnect (PSK already stored,
    /// skip pairing code). When true and Approved is false, phone enters code-prompt
    /// state and retries with pairingCode field.
    /// </summary>
    public bool PairingCodeRequired { get; set; }

    /// <summary>
    /// Reason when Approved is false.
    /// </summary>
    public string? RejectionReason { get; set; }

    public override byte[] Serialize()
    {
        // Approval wins over the code prompt, so a response with both Approved and
        // PairingCodeRequired set goes out as "pairingApproved"; only an unapproved response
        // checks the code flag, and everything else is "pairingRejected".
        var status = Approved ? "pairingApproved" : (PairingCodeRequired ? "pairingCodeRequired" : "pairingRejected");

        // All fields are written whatever the status, so nulls such as thumbprint and
        // rejectionReason reach the wire as JSON null, and numericDeviceId is 0 when not approved.
        var payload = new
        {
            type = "command",
            command = status,
            version = 3,
            deviceId = DeviceId,
            approved = Approved,
            thumbprint = Thumbprint,
            serverName = ServerName,
            timestamp = Timestamp,
            pairingCodeRequired = PairingCodeRequired,
            rejectionReason = RejectionReason,
            numericDeviceId = NumericDeviceId
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// The numeric id given here is what the phone rekeys its data frames to, so each approved
    /// phone needs its own value.
    /// </summary>
    public static PairingResponseMessage CreateApproved(string deviceId, string thumbprint, string serverName, ushort numericDeviceId)
        => new() { Approved = true, DeviceId = deviceId, Thumbprint = thumbprint, ServerName = serverName, NumericDeviceId = numericDeviceId };

    /// <summary>
    /// Prompt phone for a pairing code (first pairing, no PSK stored).
    /// </summary>
    public static PairingResponseMessage CreateCodeRequired(string deviceId)
        => new() { Approved = false, PairingCodeRequired = true, DeviceId = deviceId };

    public static PairingResponseMessage CreateRejected(string deviceId, string? reason = null)
        => new() { Approved = false, DeviceId = deviceId, RejectionReason = reason };

    /// <summary>
    /// Reads back only approved, deviceId, thumbprint and serverName; the numeric id, code flag,
    /// rejection reason and timestamp keep their defaults.
    /// </summary>
    internal static PairingResponseMessage? DeserializePayload(ReadOnlySpan<byte> payload)
    {
        // Malformed JSON or a property of the wrong kind makes the whole parse return null rather
        // than throw.
        try
        {
            using var doc = JsonDocument.Parse(payload.ToArray());
            var root = doc.RootElement;
            return new PairingResponseMessage
            {
                Approved = root.TryGetProperty("approved", out var ap) && ap.GetBoolean(),
                DeviceId = root.TryGetProperty("deviceId", out var did) ? did.GetString() ?? "" : "",
                Thumbprint = root.TryGetProperty("thumbprint", out var tp) ? tp.GetString() : null,
                ServerName = root.TryGetProperty("serverName", out var sn) ? sn.GetString() : null
            };
        }
        catch
        {
            return null;
        }
    }
}

/// <summary>
/// Final confirmation from mobile after receiving thumbprint and saving bonded device.
/// Type 0x1F (mobile → desktop).
/// </summary>
public sealed class PairingCompleteMessage : ControlMessage
{
    public override ControlMessageType MessageType => ControlMessageType.PairingComplete;

    public bool Success { get; set; }

    public override byte[] Serialize()
    {
        var payload = new
        {
            success = Success
        };

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        return SerializeWithType(MessageType, jsonBytes);
    }

    /// <summary>
    /// A missing "success" property reads as false; unparseable JSON yields null.
    /// </summary>
    internal static PairingCompleteMessage? DeserializePayload(ReadOnlySpan<byte> payload)
    {
        try
        {
            using var doc = JsonDocument.Parse(payload.ToArray());
            var root = doc.RootElement;
            return new PairingCompleteMessage
            {
                Success = root.TryGetProperty("success", out var s) && s.GetBoolean()
            };
        }
        catch
        {
            return null;
        }
    }
}
