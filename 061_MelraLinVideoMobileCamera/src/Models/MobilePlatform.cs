namespace MelraLin.Video.MobileCamera.Models;

/// <summary>
/// The mobile operating platform.
/// </summary>
public enum MobilePlatform
{
    /// <summary>
    /// Platform is unknown or not identified.
    /// </summary>
    Unknown,

    /// <summary>
    /// Apple iOS and iPadOS devices.
    /// </summary>
    iOS,

    /// <summary>
    /// Google Android devices.
    /// </summary>
    Android
}
