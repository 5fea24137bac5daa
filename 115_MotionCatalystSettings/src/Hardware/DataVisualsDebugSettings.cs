using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Settings for Data Visuals Debug Window
/// </summary>
public sealed class DataVisualsDebugSettings
{
    /// <summary>
    /// Camera type which specifies the viewport
    /// </summary>
    public CameraTypeEnum CameraType { get; set; }

    /// <summary>
    /// Camera mode name used by selected viewport settings.
    /// Defaults to FixedPosition.
    /// </summary>
    public string CameraMode { get; set; } = "FixedPosition";

    /// <summary>
    /// HelixViewport and Debug GUI Settings
    /// </summary>
    public ViewPortDebugSettings ViewPortDebugSettings { get; set; } = new();

    /// <summary>
    /// Plane axis toggle to show or hide the plane axis lines
    /// </summary>
    public bool ShowPlaneAxis { get; set; }

    /// <summary>
    /// Plane center toggle to show or hide the plane center
    /// </summary>
    public bool ShowPlaneCenter { get; set; }

    /// <summary>
    /// Pose key point show/hide keypoint
    /// </summary>
    public bool ShowPoseKeyPoint { get; set; }

    /// <summary>
    /// Pose key point show/hide keypoint name
    /// </summary>
    public bool ShowPoseKeyPointName { get; set; }

    /// <summary>
    /// Pose key point show/hide keypoint score
    /// </summary>
    public bool ShowPoseKeyPointScore { get; set; }

    /// <summary>
    /// Pose person bounding box show/hide
    /// </summary>
    public bool ShowPersonBoundingBox { get; set; }

    /// <summary>
    /// Pose person bounding box with max score only show/hide
    /// </summary>
    public bool ShowPersonBoundingBoxMaxScore { get; set; }

    /// <summary>
    /// Show or hide cut-off keypoints.
    /// </summary>
    public bool ShowCutoffKeypoints { get; set; }
}
