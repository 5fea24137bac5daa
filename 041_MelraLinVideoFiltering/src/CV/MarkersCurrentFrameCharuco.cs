/*
 * Holds one frame's ChArUco detections; calibration points come from the CharucoCorners and
 * CharucoIDS mats rather than from marker centers. All five native buffers belong to this record
 * and are freed on Dispose.
 */
using Emgu.CV;
using Emgu.CV.Util;

using System;
using System.Collections.Generic;
using System.Numerics;

namespace MelraLin.Video.Filtering.CV;

public sealed record MarkersCurrentFrameCharuco(
    VectorOfInt MarkerIDs,
    VectorOfMat MarkerCorners,
    Mat CharucoIDS,
    Mat CharucoCorners,
    VectorOfMat MarkerRejected) : IMarkersCurrentFrame
{
    public MarkersCurrentFrameCharuco() :
        this(new VectorOfInt(), new VectorOfMat(), new Mat(), new Mat(), new VectorOfMat()) { }

    public IEnumerable<(int Id, Vector2 Point)> GetCalibrationPoints()
    {
        Array? corners = CharucoCorners.GetData(true);
        Array? ids = CharucoIDS.GetData(true);
        // Yields nothing when either mat returns no data.
        if (corners is null || ids is null)
        {
            yield break;
        }

        for (int i = 0; i < corners.GetLength(0); i++)
        {
            // Row i holds one corner, and the last index picks x (0) or y (1); ids is read at the
            // same row, so both mats must have equal row counts.
            float x = (float)corners.GetValue(i, 0, 0)!;
            float y = (float)corners.GetValue(i, 0, 1)!;
            int   id = (int)ids.GetValue(i, 0)!;
            yield return (id, new Vector2(x, y));
        }
    }

    public void Dispose()
    {
        MarkerIDs?.Dispose();
        MarkerCorners?.Dispose();
        CharucoIDS?.Dispose();
        CharucoCorners?.Dispose();
        MarkerRejected?.Dispose();
    }
}
