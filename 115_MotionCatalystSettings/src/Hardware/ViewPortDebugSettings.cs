namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// HelixViewport and Debug GUI Settings
/// </summary>
public sealed record ViewPortDebugSettings
{
    /// <summary>
    /// Use an orthographic camera in the viewport.
    /// </summary>
    public bool IsOrthographicViewport { get; set; } = true;

    /// <summary>
    /// Allow rotating the viewport camera.
    /// </summary>
    public bool IsRotationEnabled { get; set; }

    /// <summary>
    /// Allow moving the viewport camera.
    /// </summary>
    public bool IsMoveEnabled { get; set; }

    /// <summary>
    /// Allow panning the viewport camera.
    /// </summary>
    public bool IsPanEnabled { get; set; }

    /// <summary>
    /// Allow zooming the viewport camera.
    /// </summary>
    public bool IsZoomEnabled { get; set; }

    /// <summary>
    /// Allow changing the field of view.
    /// </summary>
    public bool IsChangeFieldOfViewEnabled { get; set; }

    /// <summary>
    /// Show the view cube.
    /// </summary>
    public bool ShowViewCube { get; set; }

    /// <summary>
    /// Show the coordinate system.
    /// </summary>
    public bool ShowCoordinateSystem { get; set; }

    /// <summary>
    /// Show camera information.
    /// </summary>
    public bool ShowCameraInfo { get; set; }

    /// <summary>
    /// Show the camera target.
    /// </summary>
    public bool ShowCameraTarget { get; set; }

    /// <summary>
    /// Show the frame rate.
    /// </summary>
    public bool ShowFrameRate { get; set; }

    /// <summary>
    /// Show the field of view.
    /// </summary>
    public bool ShowFieldOfView { get; set; }

    /// <summary>
    /// Show the triangle count.
    /// </summary>
    public bool ShowTriangleCountInfo { get; set; }
}
