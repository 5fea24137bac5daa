using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;

namespace TelnoRen.Model.Analysis.DataVisuals.Calibration;

/// <summary>
/// Settings for camera calibration; VideoRotation defaults to 0 when the caller gives none.
/// ForceVectorBehavior (read by CalibrationHelper for plates of different sizes) defaults to
/// FixedPosition; no caller sets it yet.
/// </summary>
public sealed record CalibrationResultsParams(
    CameraAngleEnum CameraAngle,
    PointF Origin,
    ISensorPlateVersionWithDeviceLayout SensorPlateVersionWithLayout,
    ICollection<PointF> Points,
    int MaxPointsForCalibration,
    int VideoRotation = 0,
    MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.ForceVectors.ForceVectorBehaviorEnum ForceVectorBehavior = MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.ForceVectors.ForceVectorBehaviorEnum.FixedPosition);
