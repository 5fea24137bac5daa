using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

/// <summary>
/// 3D overlay placed on top of one video viewport; it combines force vectors, pressure,
/// calibration, motion capture and moment arm.
/// </summary>
public interface IDataVisualsViewPortVM : IReactiveObject, IModelVisualUpdateService, IDisposable
{
    IVideoForceVectorVM ForceVectorVM { get; }
    IForceVectorDecompositionVM ForceVectorDecompositionVM { get; }
    IVideoPressureDistributionVM PressureDistributionVM { get; }
    ICalibrationViewPortVM CalibrationViewPortVM { get; }
    IMotionCaptureViewPortVM MotionCaptureViewPortVM { get; }

    IDataVisualsDebugSettingsVM DataVisualsDebugSettingsVM { get; }
    IFrontalPlaneMomentArmVM FrontalPlaneMomentArmVM { get; }

    bool IsDataAvailable { get; }
    /// <summary>
    /// Set to false so that mouse input reaches the video underneath, except while tools such as
    /// calibration need to capture clicks.
    /// </summary>
    bool IsHitTestVisible { get; }

    /// <summary>
    ///     The HelixCamera object.
    /// </summary>
    Camera HelixCamera { get; }

    /// <summary>
    ///     The coordinate system visual will move the the bottom left or bottom right corner of the 3d viewport
    /// </summary>
    ModelVisual3D CoordinateSystemVisual { get; }

    /// <summary>
    /// Applied to the overlays so that they line up with the video after it is rotated, flipped or
    /// mirrored.
    /// </summary>
    Transform3D VideoTransform { get; }

    /// <summary>
    /// Has to be called again whenever a window changes its mirror, flip or rotate state, or the
    /// overlays will drift from the video.
    /// </summary>
    void UpdateVideoTransforms(bool isVideoMirrored, bool isVideoFlipped, double videoRotateAngle);
}

/// <summary>
/// Implemented by overlays that need a host to show or hide their ModelVisual3D.
/// </summary>
public interface IModelVisualUpdateService
{
    /// <summary>
    ///     Represents an event to update the visibility of a ModelVisual3D and its corresponding coordinate system.
    /// </summary>
    /// <remarks>
    ///     The event triggers a synchronized update of visibility between the model and its coordinate system,
    ///     ensuring that both elements share the same visibility state based on specific conditions.
    ///     This event is typically invoked when a change in visibility occurs due to a property update
    ///     related to the associated data visualization.
    /// </remarks>
    event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;
}
