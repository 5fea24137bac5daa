/*
 * Declares the calibration result record and the per-frame marker contract shared by the ArUco and
 * ChArUco detection paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using Emgu.CV;
using Emgu.CV.Util;

namespace MelraLin.Video.Filtering.CV;

public sealed record CameraIntrinsicsCalibrationResult(
    double ReprojectionError,
    Mat CameraMatrix,
    Mat DistCoeffs) : IDisposable
{
    /// <summary>
    /// Disposes both matrices, so the record owns the Mats it is given.
    /// </summary>
    public void Dispose()
    {
        CameraMatrix?.Dispose();
        DistCoeffs?.Dispose();
    }
}

public interface IMarkersCurrentFrame : IDisposable
{
    VectorOfInt MarkerIDs { get; }
    VectorOfMat MarkerCorners { get; }
    /// <summary>
    /// Pairs the i-th corner Mat with the i-th ID, copying each marker's four corners into a new
    /// array.
    /// </summary>
    IEnumerable<(int Id, PointF[] Points)> GetMarkersWithId()
    {
        for (var i = 0; i < MarkerCorners.Size; i++)
        {
            var markerPoints = new PointF[4];
            MarkerCorners[i].CopyTo(markerPoints);
            var currentId = MarkerIDs[i];
            yield return (currentId, markerPoints);
        }
    }

    IEnumerable<(int Id, Vector2 Point)> GetCalibrationPoints();
}
