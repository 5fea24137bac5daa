/*
 * Pads person boxes to a model's aspect ratio, builds a crop-to-input warp matrix, and decodes
 * SimCC outputs into keypoints. PadRectangle chains BboxXyxyToCs and GetBboxScale: it scales the
 * box about its center by the padding ratio, then lengthens the short side until width over height
 * equals the aspect ratio. The two GetSimccMaximum overloads run the same per-axis argmax and
 * differ only in element type. Keypoints come out in model-input pixels, and PoseOutputF32 maps
 * them back into the padded box.
 */
using System.Drawing;
using System.Numerics;
using Microsoft.ML.OnnxRuntime;
using UnitsNet;

namespace MelraLin.Video.ML.Pose;

public static class PoseHelpers
{
    /// <summary>
    /// The center is the box midpoint, and the scale is the box size times the padding fraction,
    /// e.g. 80x160 with 1.25 gives 100x200.
    /// </summary>
    public static (PointF center, SizeF scale) BboxXyxyToCs(RectangleF bbox, Ratio padding)
    {
        var center = new PointF((bbox.Left + bbox.Right) / 2, (bbox.Top + bbox.Bottom) / 2);
        var scale = new SizeF((float)(bbox.Width * padding.DecimalFractions), (float)(bbox.Height * padding.DecimalFractions));
        return (center, scale);
    }

    /// <summary>
    /// Only the short side grows and nothing shrinks, so width over height ends at aspectRatio,
    /// e.g. 100x200 at 0.75 fails 100 &gt; 150 and becomes 150x200.
    /// </summary>
    public static SizeF GetBboxScale(SizeF scale, float aspectRatio)
    {
        if (scale.Width > scale.Height * aspectRatio)
        {
            var s = scale;
            s.Height = scale.Width / aspectRatio;
            return s;
        }
        else
        {
            var s = scale;
            s.Width = scale.Height * aspectRatio;
            return s;
        }
    }

    public static RectangleF PadRectangle(this RectangleF bbox, float aspectRatio, Ratio paddingRatio)
    {
        // Only RectangleF.Empty is returned unchanged, and a zero-size box at any other position
        // is padded like the rest.
        if (bbox == RectangleF.Empty) return bbox;

        var (center, scale) = BboxXyxyToCs(bbox, paddingRatio);
        var size = GetBboxScale(scale, aspectRatio);
        // Recenters the enlarged size, e.g. (0,0,80,160) becomes (-35,-20,150,200), so the result
        // can reach past the image edges.
        var x = center.X - size.Width / 2;
        var y = center.Y - size.Height / 2;
        return new RectangleF(x, y, size.Width, size.Height);
    }

    public static bool IsPointInsideBbox(Vector2 point, RectangleF bbox)
    {
        // All four edges count as inside.
        return point.X >= bbox.Left && point.X <= bbox.Right &&
               point.Y >= bbox.Top && point.Y <= bbox.Bottom;
    }

    /// <summary>
    /// On each axis the box edge center minus scale/2 maps to 0 and center plus scale/2 maps to the
    /// output size minus one, with no rotation term.
    /// </summary>
    public static Matrix3x2 GetUdpWarpMatrixWoRot(PointF center, SizeF scale, Size outputSize)
    {
        float scaleX = (outputSize.Width - 1) / scale.Width;
        float scaleY = (outputSize.Height - 1) / scale.Height;

        var tfRe = new Matrix3x2(
            scaleX, 0f,
            0f, scaleY,
            scaleX * (-center.X + 0.5f * scale.Width),
            scaleY * (-center.Y + 0.5f * scale.Height)
        );

        return tfRe;
    }

    /// <summary>
    /// Both spans are keypoint-major, so keypoint k owns width entries in simccX and height entries
    /// in simccY, and each half value is widened to float before comparing.
    /// </summary>
    public static void GetSimccMaximum(
        int numKeypoints,
        int width,
        int height,
        ReadOnlySpan<Float16> simccX,
        ReadOnlySpan<Float16> simccY,
        Vector2[] keypoints,
        float[] scores,
        float simccSplitRatio = 2.0f
    )
    {
        float invSplitRatio = 1.0f / simccSplitRatio;

        for (int keypointIndex = 0; keypointIndex < numKeypoints; keypointIndex++)
        {
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            int maxIdxX = -1;
            int maxIdxY = -1;

            int baseIdxX = keypointIndex * width;
            int baseIdxY = keypointIndex * height;

            // The strict comparison keeps the first index when two bins tie.
            for (int x = 0; x < width; x++)
            {
                float valueX = (float)simccX[baseIdxX + x];
                if (valueX > maxX)
                {
                    maxX = valueX;
                    maxIdxX = x;
                }
            }

            for (int y = 0; y < height; y++)
            {
                float valueY = (float)simccY[baseIdxY + y];
                if (valueY > maxY)
                {
                    maxY = valueY;
                    maxIdxY = y;
                }
            }

            // Dividing the bin index by the split ratio gives input pixels, e.g. bin 97 at ratio 2
            // gives 48.5.
            keypoints[keypointIndex] = new Vector2(maxIdxX * invSplitRatio, maxIdxY * invSplitRatio);
            scores[keypointIndex] = Math.Max(maxX, maxY);

            // A best score at or below zero marks the keypoint missing as (-1,-1), and so does the
            // case where both axes have zero length.
            if (scores[keypointIndex] <= 0f)
            {
                keypoints[keypointIndex] = new Vector2(-1f, -1f);
            }
        }
    }

    /// <summary>
    /// This is the single-precision twin of the overload above, and PoseOutputF32 calls it with one
    /// batch slice at a time.
    /// </summary>
    public static void GetSimccMaximum(
        int numKeypoints,
        int width,
        int height,
        ReadOnlySpan<float> simccX,
        ReadOnlySpan<float> simccY,
        Vector2[] keypoints,
        float[] scores,
        float simccSplitRatio = 2.0f
    )
    {
        float invSplitRatio = 1.0f / simccSplitRatio;

        for (int keypointIndex = 0; keypointIndex < numKeypoints; keypointIndex++)
        {
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            int maxIdxX = -1;
            int maxIdxY = -1;

            int baseIdxX = keypointIndex * width;
            int baseIdxY = keypointIndex * height;

            for (int x = 0; x < width; x++)
            {
                float valueX = simccX[baseIdxX + x];
                if (valueX > maxX)
                {
                    maxX = valueX;
                    maxIdxX = x;
                }
            }

            for (int y = 0; y < height; y++)
            {
                float valueY = simccY[baseIdxY + y];
                if (valueY > maxY)
                {
                    maxY = valueY;
                    maxIdxY = y;
                }
            }

            keypoints[keypointIndex] = new Vector2(maxIdxX * invSplitRatio, maxIdxY * invSplitRatio);
            scores[keypointIndex] = Math.Max(maxX, maxY);

            if (scores[keypointIndex] <= 0f)
            {
                keypoints[keypointIndex] = new Vector2(-1f, -1f);
            }
        }
    }
}
