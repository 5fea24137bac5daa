using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for hardware-related features and capabilities.
/// Manages access to launch monitors, lighting control, sensor platforms, and other hardware devices.
/// </summary>
public interface IHardwareFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Gets the number of video cameras supported by the license.
    /// Controls the "CAMERAS" task UI elements and camera management functionality.
    /// </summary>
    IObservableProperty<int> NumberOfVideoCameras { get; }

    /// <summary>
    /// Enables access to the "SENSOR PLATES" task.
    /// Controls display of sensor plate hardware tab and add button in various forms and menus.
    /// Also enables Accuforce device integration.
    /// </summary>
    IObservableProperty<bool> AreSensorPlatesSupported { get; }

    /// <summary>
    /// Enables access to the "LIGHTING" task.
    /// Controls lighting control functionality including bulb colors and power settings.
    /// Affects acquisition UI and lighting control device integration.
    /// </summary>
    IObservableProperty<bool> IsLightingControlSupported { get; }

    /// <summary>
    /// Enables TrackMan functionality for spin axis.
    /// </summary>
    IObservableProperty<bool> IsTrackManagerSupported { get; }

    /// <summary>
    /// Enables dual pressure plate functionality.
    /// </summary>
    IObservableProperty<bool> IsDualPressurePlateSupported { get; }

    /// <summary>
    /// Enables mobile cameras via phone capture functionality.
    /// </summary>
    IObservableProperty<bool> AreMobileCamerasSupported { get; }

    /// <summary>
    /// Enables multi-station functionality for multiple capture stations.
    /// </summary>
    IObservableProperty<bool> IsMultiStationSupported { get; }
}
