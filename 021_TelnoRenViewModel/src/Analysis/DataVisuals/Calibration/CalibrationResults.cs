using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;

/// <summary>
/// Represents the results of a calibration process, including pixel-to-meter conversion, origin point, camera
/// position, and calibration corners.
/// </summary>
public sealed record CalibrationResults(
     double PixelsPerMeter,
     PointF Origin,
     Vector3 CameraPosition,
     Vector3 CalibrationBottomRight,
     Vector3 CalibrationBottomLeft,
     Vector3? VectorStartPosition = null,
     int VideoRotation = 0
     ) : ICalibrationResults
{
}
