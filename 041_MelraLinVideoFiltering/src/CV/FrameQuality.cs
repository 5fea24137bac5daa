/*
 * Estimates the board pose for one frame. Given the detected ArUco markers or ChArUco corners, it
 * collects the board's 3D object points and their 2D image points, solves PnP with the camera
 * matrix and no distortion, and turns the rotation into yaw, pitch and roll and the translation's
 * Z into a distance. The working Mats are fields reused on every call, so one instance must not
 * serve two calls at once.
 */
using Emgu.CV;
using Emgu.CV.Aruco;
using Emgu.CV.Structure;
using MelraLin.Video.Core;
using UnitsNet;
using UnitsNet.Units;
using Matrix4x4 = System.Numerics.Matrix4x4;

namespace MelraLin.Video.Filtering.CV;

public sealed class FrameQuality : IDisposable
{
    /// <summary>
    /// An empty Mat as distortion coefficients makes solvePnP assume no lens distortion.
    /// </summary>
    private readonly Mat _distCoeffs = new(); // keine

    // Arbeitsmatrizen / Vektoren – einmal allokiert
    private readonly Mat _imgPoints = new();
    private readonly Mat _objPoints = new();
    private readonly Mat _r = new();
    private readonly Mat _rVec = new();
    private readonly Mat _tVec = new();

    public CalibrationFrameQuality? Calculate(IBoard board, IMarkersCurrentFrame markersCurrentFrame, Mat cameraMatrix)
    {
        switch (markersCurrentFrame)
        {
            // Fewer than three markers or corners give no pose and return null; an unknown frame
            // type throws.
            case MarkersCurrentFrameAruco ma when ma.MarkerIDs.Size < 3:
                return null;
            case MarkersCurrentFrameAruco ma:
                ArucoInvoke.GetBoardObjectAndImagePoints(board, ma.MarkerCorners, ma.MarkerIDs, _objPoints, _imgPoints); // berechnet für den aktuellen Frame die 3D-Punkte & 2D-Projektionen
                break;
            case MarkersCurrentFrameCharuco ch when ch.CharucoIDS.Rows < 3:
                return null;
            case MarkersCurrentFrameCharuco ch:
                ArucoInvoke.GetBoardObjectAndImagePoints(board, ch.CharucoCorners, ch.CharucoIDS, _objPoints, _imgPoints); // berechnet für den aktuellen Frame die 3D-Punkte & 2D-Projektionen
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(markersCurrentFrame));
        }

        // Returns null when the solver finds no pose.
        if (CvInvoke.SolvePnP(_objPoints, _imgPoints, cameraMatrix, _distCoeffs, _rVec, _tVec) == false)
            return null;

        // Rodrigues turns the rotation vector into a 3x3 rotation matrix for the Euler conversion.
        CvInvoke.Rodrigues(_rVec, _r);
        (Angle yaw, Angle pitch, Angle roll) = MathHelper.RotationMatrixToEulerAngles(_r);

        // Element (0,2) of the 3x1 translation is its Z component, the distance along the camera
        // axis, in the units of the board's object points.
        var distanceMeters = _tVec.GetValue(0, 2);
        var distance = new Length(distanceMeters, LengthUnit.Meter);

        return new CalibrationFrameQuality(yaw, pitch, roll, distance);
    }

    public void Dispose()
    {
        _r.Dispose();
        _distCoeffs.Dispose();
        _rVec.Dispose();
        _tVec.Dispose();
        _objPoints.Dispose();
        _imgPoints.Dispose();
    }
}
