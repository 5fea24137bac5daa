using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Debug settings for the BriteTix Kit.
/// </summary>
[Serializable]
public sealed class BriteTixKitSettings
{
    /// <summary>
    /// Create debug BriteTix Kit defaults.
    /// </summary>
    public BriteTixKitSettings()
    {
        // Defaults used when no file exists and for elements missing from the XML file.
        Location = BriteTixKitLocationSetting.Screen;
        NormalizationEnabled = true;
        IndoorBallType = BriteTixKitBallTypeSetting.Premium;
        OutdoorBallType = BriteTixKitBallTypeSetting.Premium;
    }

    /// <summary>
    /// The BriteTix Kit location.
    /// </summary>
    public BriteTixKitLocationSetting Location { get; set; }

    /// <summary>
    /// Enable normalization.
    /// </summary>
    public bool NormalizationEnabled { get; set; }

    /// <summary>
    /// Ball type used indoors.
    /// </summary>
    public BriteTixKitBallTypeSetting IndoorBallType { get; set; }

    /// <summary>
    /// Ball type used outdoors.
    /// </summary>
    public BriteTixKitBallTypeSetting OutdoorBallType { get; set; }
}
