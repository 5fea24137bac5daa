using Newtonsoft.Json;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;

/// <summary>
/// Object received from the online service, should hold the calibration file
/// being requested, with the <see cref="Url"/> property.
/// </summary>
public sealed class HardwareCalibrationResponseVersion1
{
    /// <summary>Return code of the request.</summary>
    [JsonProperty("ReturnCode")]
    public HardwareCalibrationRequestReturnCode ReturnCode { get; set; }

    /// <summary>The URL to access the calibration file at.</summary>
    [JsonProperty("Url")]
    public string? Url { get; set; }

    /// <summary>Message associated with the operation.</summary>
    [JsonProperty("Message")]
    public string? Message { get; set; }

    /// <summary>The version of this object, should always be 1.</summary>
    public readonly int Version = 1;

    /// <summary>Initializes a new instance of the class.</summary>
    /// <remarks>Used for serialization.</remarks>
    public HardwareCalibrationResponseVersion1()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="HardwareCalibrationResponseVersion1"/> class.</summary>
    /// <param name="returnCode">Return code to include.</param>
    /// <param name="message">Message to include.</param>
    /// <param name="url">URL to include.</param>
    public HardwareCalibrationResponseVersion1(HardwareCalibrationRequestReturnCode returnCode, string? message, string? url)
    {
        // Version is not a JsonProperty property but a readonly field fixed at 1, independent of
        // the payload.
        ReturnCode = returnCode;
        // Url and Message may be null; callers should check ReturnCode before using Url.
        Url = url;
        Message = message;
    }
}
