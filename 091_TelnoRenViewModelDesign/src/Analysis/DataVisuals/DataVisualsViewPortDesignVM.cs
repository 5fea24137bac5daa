/*
 * Gives the 3D data-visuals viewport an empty scene: every child view model reads as null, while
 * data and hit testing are reported as available. The coordinate visual, transform and camera are
 * default WPF instances built once per object, so repeated reads return the same objects.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using System.Reactive.Disposables;
using System.Windows.Media.Media3D;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals;

public sealed class DataVisualsViewPortDesignVM : ReactiveObject, IDataVisualsViewPortVM
{
    public event Action<ModelVisual3D, bool>? UpdateModelVisual3DVisibility;

    public IVideoForceVectorVM? ForceVectorVM => null;

    public IForceVectorDecompositionVM? ForceVectorDecompositionVM => null;

    public IVideoPressureDistributionVM? PressureDistributionVM => null;
    public ICalibrationViewPortVM? CalibrationViewPortVM => null;
    public IMotionCaptureViewPortVM? MotionCaptureViewPortVM => null;
    public IDataVisualsDebugSettingsVM? DataVisualsDebugSettingsVM => null;
    public IFrontalPlaneMomentArmVM? FrontalPlaneMomentArmVM => null;
    public ModelVisual3D CoordinateSystemVisual { get; } = new();
    /// <summary>
    /// An empty Transform3DGroup has the identity as its value, so video content is drawn
    /// untransformed.
    /// </summary>
    public Transform3D VideoTransform { get; } = new Transform3DGroup();
    public Camera HelixCamera { get; } = new OrthographicCamera();

    public bool IsDataAvailable => true;

    public bool IsHitTestVisible => true;

    /// <summary>
    /// The parameters are ignored, so VideoTransform stays the empty group whatever mirror, flip or
    /// rotation angle is passed.
    /// </summary>
    public void UpdateVideoTransforms(bool isVideoMirrored, bool isVideoFlipped, double videoRotateAngle)
    {
    }

    public void Dispose()
    {
    }
}
