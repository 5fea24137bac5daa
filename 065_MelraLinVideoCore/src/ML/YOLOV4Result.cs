/*
 * Converts a detection box given as fractions of the image into pixel coordinates, keeping its
 * confidence and timing.
 */
using System.Drawing;

using MelraLin.Utils.Types;

namespace MelraLin.Video.Core.ML;

public sealed record YOLOV4Result
{
    public YOLOV4Result(float[] result, float confidence, MelraLin.Utils.Types.Size orgImageSize, long elapsedMilliseconds)
    {
        Result = result;
        Confidence = confidence;
        // result needs at least four values, x1, y1, x2, y2, scaled by the image size: for [0.1,
        // 0.2, 0.5, 0.6] on 1000×500, X=100, Y=100, Width=400, Height=200.
        X = result[0] * orgImageSize.Width;
        Y = result[1] * orgImageSize.Height;
        Width = (result[2] - result[0]) * orgImageSize.Width;
        Height = (result[3] - result[1]) * orgImageSize.Height;
        ElapsedMilliseconds = elapsedMilliseconds;
    }

    public YOLOV4Result() { }

    public float[] Result { get; init; } = [];
    public float Confidence { get; init; }
    public float X { get; init; }
    public float Y { get; init; }
    public float Height { get; init; }
    public float Width { get; init; }
    public long ElapsedMilliseconds { get; init; }

    public static implicit operator RectangleF(YOLOV4Result v)
        => new(v.X, v.Y, v.Width, v.Height);
}
