using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for launch monitor devices and swing capture functionality.
/// Controls availability of various launch monitor types and their integration features.
/// </summary>
public interface ILaunchMonitorFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Controls the visibility and accessibility of launch monitor related features in the application.
    /// When true, enables swing capture, launch monitor integration, and related device functionality.
    /// </summary>
    IObservableProperty<bool> AreSupported { get; }

    /// <summary>
    /// Enables TrackMan launch monitor functionality.
    /// TrackMan is a Doppler radar-based launch monitor for golf analysis.
    /// </summary>
    IObservableProperty<bool> IsTrackManSupported { get; }

    /// <summary>
    /// Enables GaldaRio launch monitor functionality.
    /// GaldaRio is a golf launch monitor for ball flight analysis.
    /// </summary>
    IObservableProperty<bool> IsGaldaRioSupported { get; }

    /// <summary>
    /// Enables TruGolf E6 launch monitor functionality.
    /// TruGolf E6 is a simulator-enabled golf launch monitor.
    /// </summary>
    IObservableProperty<bool> IsTruGolfE6Supported { get; }

    /// <summary>
    /// Enables ForeSight launch monitor functionality.
    /// ForeSight is a golf launch monitor for swing and ball analysis.
    /// </summary>
    IObservableProperty<bool> IsForesightSupported { get; }

    /// <summary>
    /// Enables SkyTrak launch monitor functionality.
    /// SkyTrak is a portable golf launch monitor for ball flight and swing analysis.
    /// </summary>
    IObservableProperty<bool> IsSkyTrakSupported { get; }

    /// <summary>
    /// Enables BriteTix Kit launch monitor functionality.
    /// BriteTix Kit is a golf simulator launch monitor for virtual golf experience.
    /// </summary>
    IObservableProperty<bool> IsBriteTixKitSupported { get; }
}
