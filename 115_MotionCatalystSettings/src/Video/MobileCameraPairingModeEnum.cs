namespace MotionCatalyst.Settings.Video;

/// <summary>
/// The mode that will be used for pairing mobile cameras.
/// </summary>
public enum MobileCameraPairingModeEnum
{
    /// <summary>
    /// Auto is value 0 and is the default.
    /// </summary>
    Auto,
    /// <summary>
    /// Requires users to input the code provided by the app.
    /// </summary>
    RequireCode
}
