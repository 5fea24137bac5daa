/*
 * Holds one frame's ArUco detections and turns each marker into a single calibration point at the
 * center of its four corners. The three Emgu vectors belong to this record and are released
 * together on Dispose.
 */
using Emgu.CV;
using Emgu.CV.Util;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace MelraLin.Video.Filtering.CV;

public sealed record MarkersCurrentFrameAruco(
    VectorOfInt MarkerIDs,
    VectorOfMat MarkerCorners,
    VectorOfVectorOfPointF RejectedMarkers) : IMarkersCurrentFrame
{
    public MarkersCurrentFrameAruco() :
        this(new VectorOfInt(), new VectorOfMat(), new VectorOfVectorOfPointF()) { }

    public void Dispose()
    {
        MarkerIDs?.Dispose();
        MarkerCorners?.Dispose();
        RejectedMarkers?.Dispose();
    }

    public IEnumerable<(int Id, Vector2 Point)> GetCalibrationPoints()
    {
        for (int i = 0; i < MarkerCorners.Size; i++)
        {
            System.Drawing.PointF[] corners = new System.Drawing.PointF[4];
            MarkerCorners[i].CopyTo(corners);

            // Averages the four corners, so (0,0),(2,0),(2,2),(0,2) gives (1,1); the ID is taken
            // from MarkerIDs at the same index.
            Vector2 center = new(corners.Average(p => p.X), corners.Average(p => p.Y));
            int     id = MarkerIDs[i];

            yield return (id, center);
        }
    }
}
