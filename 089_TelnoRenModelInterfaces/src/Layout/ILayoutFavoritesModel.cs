using MotionCatalyst.Settings.Gui;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.Model.Interfaces.Layout;

/// <summary>
/// Interface for managing favorite layouts
/// </summary>
public interface ILayoutFavoritesModel
{
    /// <summary>
    /// Adds a saved layout with the specified configuration
    /// </summary>
    /// <param name="name">Layout name</param>
    /// <param name="viewMode">View mode</param>
    /// <param name="dataBoxEntries">DataBox entries for all positions</param>
    /// <param name="angleMode">Viewport layout angle mode</param>
    /// <param name="cameraOrder">Camera index order for assigning cameras to data boxes</param>
    /// <returns>True if layout added successfully</returns>
    bool AddSavedLayout(string name, ViewMode viewMode, IEnumerable<object> dataBoxEntries, ViewAnglesEnum angleMode, CameraAngleEnum[] cameraOrder = null);

    /// <summary>
    /// Removes a saved layout by ID
    /// </summary>
    bool RemoveSavedLayout(string layoutId);

    /// <summary>
    /// Gets all saved layouts
    /// </summary>
    IReadOnlyList<SavedLayout> GetSavedLayouts();

    /// <summary>
    /// Currently selected layout ID
    /// </summary>
    string SelectedLayoutId { get; set; }

    /// <summary>
    /// Saves changes to persistent storage
    /// </summary>
    void SaveChanges();

    /// <summary>
    /// Track layout added event with analytics
    /// </summary>
    Task TrackLayoutAddedAsync(string name, ViewMode viewMode, ViewAnglesEnum angleMode, IEnumerable<object> dataBoxEntries, CameraAngleEnum[] cameraOrder = null);

    /// <summary>
    /// Track layout applied event with analytics
    /// </summary>
    Task TrackLayoutAppliedAsync();

    /// <summary>
    /// Track layout deleted event with analytics
    /// </summary>
    Task TrackLayoutDeletedAsync();

    /// <summary>
    /// Observable that emits when a layout should be applied to the GUI.
    /// </summary>
    IObservable<SavedLayout> LayoutToApply { get; }

}
