/*
 * Read-only result of a camera calibration: scale in pixels per meter, a 2D origin, the camera and
 * bottom corner positions in 3D, and the video rotation.
 */
using MelraLin.Utils.Types;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

public interface ICalibrationResults
{
    double PixelsPerMeter { get; }
    PointF Origin { get; }
    Vector3 CameraPosition { get; }
    /// <summary>
    /// Unlike the other positions, this one is nullable, so a result can come without a vector
    /// start position.
    /// </summary>
    Vector3? VectorStartPosition { get; }
    Vector3 CalibrationBottomRight { get; }
    Vector3 CalibrationBottomLeft { get; }
    int VideoRotation { get; }
}
