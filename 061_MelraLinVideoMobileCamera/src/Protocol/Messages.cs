using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Base class for all control messages.
/// </summary>
public abstract class ControlMessage
{
   /// <summary>
   /// Gets the message type identifier.
   /// </summary>
   public abstract ControlMessageType MessageType { get; }

   /// <summary>
   /// Serializes the message to bytes (without the length prefix).
   /// Format: 1 byte type + 4 bytes payload length + JSON payload
   /// </summary>
   public abstract byte[] Serialize();

   /// <summary>
   /// Deserializes a control message from bytes.
   /// </summary>
   /// <param name="data">The complete message data including type byte.</param>
   /// <returns>The deserialized message, or null if parsing fails.</returns>
   public static ControlMessage? Deserialize(ReadOnlySpan<byte> data)
   {
      // An empty buffer has no type byte and yields null.
      if (data.Length < 1)
      {
         return null;
      }

      // The first byte picks the parser. Any value without a case falls to the default and yields
      // null.
      var type = (ControlMessageType)data[0];
      // Everything after the type byte is handed to the parser as the payload.
      var payload = data[1..];

      return type switch
      {
         ControlMessageType.Command => CommandMessage.DeserializePayload(payload),
         ControlMessageType.Status => StatusMessage.DeserializePayload(payload),
         ControlMessageType.Event => EventMessage.DeserializePayload(payload),
         ControlMessageType.Settings => SettingsMessage.DeserializePayload(payload),
         ControlMessageType.PairingRequest => PairingRequestMessage.DeserializePayload(payload),
         ControlMessageType.PairingResponse => PairingResponseMessage.DeserializePayload(payload),
         ControlMessageType.PairingComplete => PairingCompleteMessage.DeserializePayload(payload),
         _ => null
      };
   }

   /// <summary>
   /// Creates a serialized message with type and length prefix.
   /// </summary>
   protected static byte[] SerializeWithType(ControlMessageType type, byte[] payload)
   {
      // Layout is type, then the big-endian Int32 length, then the JSON. For example, a 10-byte
      // payload gives 15 bytes, with bytes 1 to 4 equal to 00 00 00 0A.
      var data = new byte[1 + 4 + payload.Length];
      data[0] = (byte)type;
      BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(1, 4), payload.Length);
      payload.CopyTo(data, 5);
      return data;
   }
}

/// <summary>
/// Command message sent from desktop to iOS device.
/// </summary>
public sealed class CommandMessage : ControlMessage
{
   private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
   {
      PropertyNamingPolicy = JsonNamingPolicy.CamelCase
   };

   public override ControlMessageType MessageType => ControlMessageType.Command;

   /// <summary>
   /// The command to execute.
   /// </summary>
   public CommandType Command { get; set; }

   /// <summary>
   /// Optional parameter for known commands (e.g., quality preset).
   /// </summary>
   public string? Parameter
   {
      get;
      set;
   }

   public override byte[] Serialize()
   {
      var cmdData = new
      {
         type = "command",
         command = Command.ToString().Substring(0,1).ToLowerInvariant()+ Command.ToString().Substring(1,Command.ToString().Length -1),
         version = 3,
         parameter = Parameter,
         timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
      };
      var payload = JsonSerializer.SerializeToUtf8Bytes(cmdData, JsonOptions);
      return SerializeWithType(MessageType, payload);
   }

   internal static CommandMessage? DeserializePayload(ReadOnlySpan<byte> payload)
   {
      try
      {
         using var doc = JsonDocument.Parse(payload.ToArray());
         var root = doc.RootElement;

         if (!root.TryGetProperty("command", out var commandProp))
         {
            return null;
         }

         var commandStr = commandProp.GetString();
         // An unrecognised command string yields null instead of a message.
         if (!Enum.TryParse<CommandType>(commandStr, true, out var command))
         {
            return null;
         }

         string? parameter = null;
         if (root.TryGetProperty("parameter", out var paramProp))
         {
            // A parameter that is present but not a JSON string throws and is caught below, so the
            // whole message becomes null.
            parameter = paramProp.GetString();
         }

         return new CommandMessage { Command = command, Parameter = parameter };
      }
      catch
      {
         // Malformed JSON or a wrong value kind never escapes this method; it always yields null.
         return null;
      }
   }
}

/// <summary>
/// Status response message sent from iOS device to desktop.
/// </summary>
public sealed class StatusMessage : ControlMessage
{
   public override ControlMessageType MessageType => ControlMessageType.Status;

   /// <summary>
   /// Protocol version.
   /// </summary>
   public int ProtocolVersion { get; set; }

   /// <summary>
   /// Unique device identifier for identification across reconnections.
   /// </summary>
   public string DeviceId { get; set; } = string.Empty;

   /// <summary>
   /// User-visible device name.
   /// </summary>
   public string DeviceName { get; set; } = string.Empty;

   /// <summary>
   /// Device model name.
   /// </summary>
   public string DeviceModel { get; set; } = string.Empty;

   /// <summary>
   /// Current device state.
   /// </summary>
   public string State { get; set; } = "idle";

   /// <summary>
   /// Current recording duration in seconds (null if not recording).
   /// </summary>
   public double? RecordingDuration
   {
      get;
      set;
   }

   /// <summary>
   /// Remaining storage in kilobytes.
   /// </summary>
   public long StorageRemaining
   {
      get;
      set;
   }

   /// <summary>
   /// Battery level (0.0-1.0).
   /// </summary>
   public double BatteryLevel
   {
      get;
      set;
   }

   /// <summary>
   /// Whether ring buffer is ready with complete GOP.
   /// </summary>
   public bool RingBufferReady
   {
      get;
      set;
   }

   /// <summary>
   /// Server timestamp in milliseconds since Unix epoch.
   /// </summary>
   public long Timestamp
   {
      get;
      set;
   }

   /// <summary>
   /// Current thermal state (nominal, fair, serious, critical).
   /// </summary>
   public string? ThermalState
   {
      get;
      set;
   }

   /// <summary>
   /// Whether the device has throttled recording due to thermal conditions.
   /// </summary>
   public bool IsThrottled
   {
      get;
      set;
   }

   /// <summary>
   /// List of codecs the device's hardware encoder supports.
   /// Null if not reported (desktop should assume H.264 only).
   /// </summary>
   public List<string>? SupportedCodecs
   {
      get;
      set;
   }

   /// <summary>
   /// Current recording frame rate (fps) on the iOS device.
   /// The desktop's playback rate multiplier is derived from this so slow-motion
   /// footage plays back at real speed. Null when not reported by an older device.
   /// </summary>
   public int? RecordingFps
   {
      get;
      set;
   }

   /// <summary>
   /// Whether the device is currently recording video.
   /// </summary>
   public bool IsRecording => State == "recording";

   /// <summary>
   /// Whether the device is actively streaming video.
   /// </summary>
   public bool IsStreaming => State != "idle" && State != "error";

   public override byte[] Serialize()
   {
      var payload = JsonSerializer.SerializeToUtf8Bytes(
          new
          {
             type = "status",
             deviceId = DeviceId,
             deviceName = DeviceName,
             deviceModel = DeviceModel,
             state = State,
             recordingDuration = RecordingDuration,
             storageRemaining = StorageRemaining,
             batteryLevel = BatteryLevel,
             ringBufferReady = RingBufferReady,
             timestamp = Timestamp
          });
      return SerializeWithType(MessageType, payload);
   }

   internal static StatusMessage? DeserializePayload(ReadOnlySpan<byte> payload)
   {
      try
      {
         using var doc = JsonDocument.Parse(payload.ToArray());
         var root = doc.RootElement;

         var msg = new StatusMessage
         {
            ProtocolVersion = root.TryGetProperty("protocolVersion", out var pvProp) ? pvProp.GetInt32() : 1,
            DeviceId = root.TryGetProperty("deviceId", out var idProp) ? idProp.GetString() ?? "" : "",
            DeviceName = root.TryGetProperty("deviceName", out var nameProp) ? nameProp.GetString() ?? "" : "",
            DeviceModel = root.TryGetProperty("deviceModel", out var modelProp) ? modelProp.GetString() ?? "" : "",
            State = root.TryGetProperty("state", out var stateProp) ? stateProp.GetString() ?? "idle" : "idle",
            RecordingDuration = root.TryGetProperty("recordingDuration", out var durProp) && durProp.ValueKind != JsonValueKind.Null
                 ? durProp.GetDouble() : null,
            StorageRemaining = root.TryGetProperty("storageRemaining", out var storProp) ? storProp.GetInt64() : 0,
            BatteryLevel = root.TryGetProperty("batteryLevel", out var batProp) ? batProp.GetDouble() : 0,
            RingBufferReady = root.TryGetProperty("ringBufferReady", out var ringProp) && ringProp.GetBoolean(),
            Timestamp = root.TryGetProperty("timestamp", out var tsProp) ? tsProp.GetInt64() : 0,
            ThermalState = root.TryGetProperty("thermalState", out var thermalProp) ? thermalProp.GetString() : null,
            IsThrottled = root.TryGetProperty("isThrottled", out var throttleProp) && throttleProp.ValueKind == JsonValueKind.True,
            RecordingFps = root.TryGetProperty("recordingFps", out var fpsProp) && fpsProp.ValueKind == JsonValueKind.Number
                 ? fpsProp.GetInt32() : null
         };

         // SupportedCodecs stays null unless an array is sent. An empty array gives an empty list,
         // which is different from null. Null and empty strings in the array are dropped.
         if (root.TryGetProperty("supportedCodecs", out var codecsProp) && codecsProp.ValueKind == JsonValueKind.Array)
         {
            msg.SupportedCodecs = new List<string>();
            foreach (var codec in codecsProp.EnumerateArray())
            {
               var codecStr = codec.GetString();
               if (!string.IsNullOrEmpty(codecStr))
               {
                  msg.SupportedCodecs.Add(codecStr);
               }
            }
         }

         return msg;
      }
      catch
      {
         // Any field of the wrong kind rejects the entire status rather than just that field.
         return null;
      }
   }
}

/// <summary>
/// Event message sent from iOS device to desktop.
/// </summary>
public sealed class EventMessage : ControlMessage
{
   public override ControlMessageType MessageType => ControlMessageType.Event;

   /// <summary>
   /// Event name (e.g., "recording_started", "thermal_warning").
   /// </summary>
   public string EventName { get; set; } = string.Empty;

   /// <summary>
   /// Optional event data (JSON, path, etc.).
   /// </summary>
   public string? EventData
   {
      get;
      set;
   }

   public override byte[] Serialize()
   {
      var payload = JsonSerializer.SerializeToUtf8Bytes(
          new { eventName = EventName, eventData = EventData }
      );
      return SerializeWithType(MessageType, payload);
   }

   internal static EventMessage? DeserializePayload(ReadOnlySpan<byte> payload)
   {
      try
      {
         using var doc = JsonDocument.Parse(payload.ToArray());
         var root = doc.RootElement;

         return new EventMessage
         {
            EventName = root.TryGetProperty("eventName", out var nameProp) ? nameProp.GetString() ?? "" : "",
            EventData = root.TryGetProperty("eventData", out var dataProp) ? dataProp.GetString() : null
         };
      }
      catch
      {
         return null;
      }
   }
}

/// <summary>
/// Settings message to adjust device settings.
/// </summary>
public sealed class SettingsMessage : ControlMessage
{
   public override ControlMessageType MessageType => ControlMessageType.Settings;

   /// <summary>
   /// Target frame rate (24, 30, 60, 120, 240).
   /// </summary>
   public int? TargetFps
   {
      get;
      set;
   }

   /// <summary>
   /// Resolution (e.g., "1920x1080", "1280x720", "3840x2160").
   /// </summary>
   public string? Resolution
   {
      get;
      set;
   }

   /// <summary>
   /// Quality (1-100).
   /// </summary>
   public int? Quality
   {
      get;
      set;
   }

   public override byte[] Serialize()
   {
      var payload = JsonSerializer.SerializeToUtf8Bytes(
          new { targetFps = TargetFps, resolution = Resolution, quality = Quality }
      );
      return SerializeWithType(MessageType, payload);
   }

   internal static SettingsMessage? DeserializePayload(ReadOnlySpan<byte> payload)
   {
      try
      {
         using var doc = JsonDocument.Parse(payload.ToArray());
         var root = doc.RootElement;

         return new SettingsMessage
         {
            TargetFps = root.TryGetProperty("targetFps", out var fpsProp) ? fpsProp.GetInt32() : null,
            Resolution = root.TryGetProperty("resolution", out var resProp) ? resProp.GetString() : null,
            Quality = root.TryGetProperty("quality", out var qualityProp) ? qualityProp.GetInt32() : null
         };
      }
      catch
      {
         return null;
      }
   }
}

/// <summary>
/// Pairing request from iOS device.
/// </summary>
public sealed class PairingRequestMessage : ControlMessage
{
   public override ControlMessageType MessageType => ControlMessageType.PairingRequest;

   /// <summary>
   /// Protocol version.
   /// </summary>
   public int ProtocolVersion { get; set; }

   /// <summary>
   /// Unique device identifier.
   /// </summary>
   public string DeviceId { get; set; } = string.Empty;

   /// <summary>
   /// Device name.
   /// </summary>
   public string DeviceName { get; set; } = string.Empty;

   /// <summary>
   /// Device model.
   /// </summary>
   public string DeviceModel { get; set; } = string.Empty;

   /// <summary>
   /// Pairing code (if code-based pairing).
   /// </summary>
   public string? PairingCode
   {
      get;
      set;
   }

   /// <summary>
   /// QR code token (if QR-based pairing).
   /// </summary>
   public string? QrCodeToken
   {
      get;
      set;
   }

   public override byte[] Serialize()
   {
      var payload = JsonSerializer.SerializeToUtf8Bytes(
          new
          {
             deviceId = DeviceId,
             deviceName = DeviceName,
             deviceModel = DeviceModel,
             pairingCode = PairingCode,
             qrCodeToken = QrCodeToken
          }
      );
      return SerializeWithType(MessageType, payload);
   }

   internal static PairingRequestMessage? DeserializePayload(ReadOnlySpan<byte> payload)
   {
      try
      {
         using var doc = JsonDocument.Parse(payload.ToArray());
         var root = doc.RootElement;

         return new PairingRequestMessage
         {
            ProtocolVersion = root.TryGetProperty("protocolVersion", out var pvProp) ? pvProp.GetInt32() : 1,
            DeviceId = root.TryGetProperty("deviceId", out var idProp) ? idProp.GetString() ?? "" : "",
            DeviceName = root.TryGetProperty("deviceName", out var nameProp) ? nameProp.GetString() ?? "" : "",
            DeviceModel = root.TryGetProperty("deviceModel", out var modelProp) ? modelProp.GetString() ?? "" : "",
            PairingCode = root.TryGetProperty("pairingCode", out var codeProp) ? codeProp.GetString() : null,
            QrCodeToken = root.TryGetProperty("qrCodeToken", out var tokenProp) ? tokenProp.GetString() : null
         };
      }
      catch
      {
         return null;
      }
   }
}
