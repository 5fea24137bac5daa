/*
 * Maps a point in a w-by-h frame through a quarter-turn rotation, then through an optional
 * horizontal mirror and vertical flip.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

public static class VideoTransformUtils
{
    public static double ComputeEffectiveRotation(
        double deltaRotation,
        bool isMirrored,
        bool isFlipped)
    {
        // Exactly one of mirror or flip reverses the rotation direction; both together cancel,
        // since mirroring and flipping together equal a 180° turn.
        return (isMirrored ^ isFlipped) ? -deltaRotation : deltaRotation;
    }

    public static (double x, double y) TransformPoint(
        double x,
        double y,
        double w,
        double h,
        double deltaRotation,
        bool isMirrored,
        bool isFlipped)
    {
        var rotation = ComputeEffectiveRotation(deltaRotation, isMirrored, isFlipped);

        // Rounds and wraps the angle into 0..359, so -90 gives 270; any angle other than 90, 180
        // or 270 leaves the point unrotated.
        var r = (int)Math.Round(rotation) % 360;
        if (r < 0) r += 360;

        switch (r)
        {
            case 90:
                (x, y) = (w - y, x);
                break;

            case 180:
                x = w - x;
                y = h - y;
                break;

            case 270:
                (x, y) = (y, h - x);
                break;
        }

        if (isMirrored) x = w - x;
        if (isFlipped) y = h - y;

        return (x, y);
    }
}
