namespace MelraLin.Collect.Core.ForcePlate;

/// <summary>
/// Extension methods for <see cref="AxioForceDeviceModel"/> providing device-specific information.
/// </summary>
public static class AxioForceDeviceModelExtensions
{
    /// <summary>
    /// Gets the human-readable display name for the device model.
    /// </summary>
    /// <param name="model">The Axio Force device model.</param>
    /// <returns>Display-friendly device name (e.g., "Launch Pad Lite", "Launch Pad XL").</returns>
    public static string GetDisplayName(this AxioForceDeviceModel model) => model switch
    {
        AxioForceDeviceModel.LaunchPadLite => "Launch Pad Lite",
        AxioForceDeviceModel.LaunchPad => "Launch Pad",
        AxioForceDeviceModel.LaunchPadXL => "Launch Pad XL",
        AxioForceDeviceModel.LaunchPadLiteV12 => "Launch Pad Lite v1.2",
        AxioForceDeviceModel.LaunchPadV12 => "Launch Pad v1.2",
        AxioForceDeviceModel.LaunchPadXLV12 => "Launch Pad XL v1.2",
        _ => "Unknown"
    };

    /// <summary>
    /// Gets the sample rate in Hz for the device model.
    /// </summary>
    /// <param name="model">The Axio Force device model.</param>
    /// <returns>Sample rate in Hz (464 or 1000).</returns>
    public static int GetSampleRateHz(this AxioForceDeviceModel model) => model switch
    {
        AxioForceDeviceModel.LaunchPadLite => 464,
        AxioForceDeviceModel.LaunchPad => 464,
        AxioForceDeviceModel.LaunchPadXL => 464,
        AxioForceDeviceModel.LaunchPadLiteV12 => 1000,
        AxioForceDeviceModel.LaunchPadV12 => 1000,
        AxioForceDeviceModel.LaunchPadXLV12 => 1000,
        _ => 1000
    };

    /// <summary>
    /// Checks whether the device model is a v1.2 device.
    /// </summary>
    /// <param name="model">The Axio Force device model.</param>
    /// <returns>True if the model is a 1kHz v1.2 device.</returns>
    public static bool IsV12(this AxioForceDeviceModel model) => model switch
    {
        AxioForceDeviceModel.LaunchPadLiteV12 => true,
        AxioForceDeviceModel.LaunchPadV12 => true,
        AxioForceDeviceModel.LaunchPadXLV12 => true,
        _ => false
    };

    /// <summary>
    /// Gets the device size category for the model.
    /// </summary>
    /// <param name="model">The Axio Force device model.</param>
    /// <returns>The device size category (Lite, Standard, or XL).</returns>
    public static AxioForceBaseModel GetBaseModel(this AxioForceDeviceModel model) => model switch
    {
        AxioForceDeviceModel.LaunchPadLite => AxioForceBaseModel.Lite,
        AxioForceDeviceModel.LaunchPad => AxioForceBaseModel.Standard,
        AxioForceDeviceModel.LaunchPadXL => AxioForceBaseModel.XL,
        AxioForceDeviceModel.LaunchPadLiteV12 => AxioForceBaseModel.Lite,
        AxioForceDeviceModel.LaunchPadV12 => AxioForceBaseModel.Standard,
        AxioForceDeviceModel.LaunchPadXLV12 => AxioForceBaseModel.XL,
        _ => AxioForceBaseModel.Unknown
    };
}
