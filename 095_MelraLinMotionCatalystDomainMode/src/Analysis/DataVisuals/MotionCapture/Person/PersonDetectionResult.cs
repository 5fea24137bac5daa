/*
 * Holds one detected person's box as corner coordinates, with a score and a class value.
 * CreateWithScaling maps the corners from the model's input resolution back to the original image
 * size, then the constructor derives width and height. An implicit conversion turns the result
 * into a RectangleF.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using System.Drawing;
using SizeF = System.Drawing.SizeF;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;

public sealed record PersonDetectionResult
{
    public static PersonDetectionResult CreateWithScaling(float x1, float y1, float x2, float y2, float maxScore,
        float maxClass, SizeF inputResolution, Size orgImageSize)
    {
        // Ratio of original to input size, computed in double. For example, a 1920-wide image with
        // a 640-wide input gives 3, so x1 = 100 becomes 300.
        var scaleX = (double)orgImageSize.Width / (double)inputResolution.Width;
        var scaleY = (double)orgImageSize.Height / (double)inputResolution.Height;

        return new(
            (float)(x1 * scaleX),
            (float)(y1 * scaleY),
            (float)(x2 * scaleX),
            (float)(y2 * scaleY),
            maxScore,
            maxClass);
    }

    public PersonDetectionResult(
        float x1,
        float y1,
        float x2,
        float y2,
        float maxScore,
        float maxClass)
    {
        X1 = x1;
        Y1 = y1;
        X2 = x2;
        Y2 = y2;
        // Width and height come out negative if the corners arrive in reversed order.
        Width = x2 - x1;
        Height = y2 - y1;
        MaxScore = maxScore;
        MaxClass = maxClass;
    }

    public float X1 { get; }
    public float Y1 { get; }
    public float X2 { get; }
    public float Y2 { get; }
    public float Height { get; }
    public float Width { get; }
    public float MaxScore { get; }
    public float MaxClass { get; }

    public static implicit operator RectangleF(PersonDetectionResult v) => new RectangleF(v.X1, v.Y1, v.Width, v.Height);
}
