using Emgu.CV;
using Emgu.CV.CvEnum;
using MelraLin.Utils.Types;

namespace MelraLin.Video.ML.Utils;

/// <summary>
/// Scales so the longer side equals targetLength while keeping the aspect ratio.
/// </summary>
public sealed class ResizeLongestSide
{
	private readonly int targetLength;

	public ResizeLongestSide(int targetLength)
	{
		this.targetLength = targetLength;
	}

    /// <summary>
    /// Resizes in place; skipped when the image already has the target size.
    /// </summary>
    public void ApplyImage(Mat image, Inter interpolation = Inter.Linear)
    {
        Size targetSize = GetPreprocessShape(image.Width, image.Height, targetLength);

        var imageTargetSize = new System.Drawing.Size(targetSize.Width, targetSize.Height);
        if (imageTargetSize != image.Size)
            CvInvoke.Resize(image, image, imageTargetSize, 0, 0, interpolation);
    }

    public PointF[] ApplyCoords(PointF[] coords, Size originalSize)
    {
        int oldWidth = originalSize.Width;
        int oldHeight = originalSize.Height;
        
        // Get the expected output size (same as ApplyImage)
        Size targetSize = GetPreprocessShape(oldWidth, oldHeight, targetLength);
        
        // Calculate scale factors based on the resize operation
        // ApplyImage uses cv.Resize with target size determined by GetPreprocessShape
        PointF[] transformedPoints = new PointF[coords.Length];
        // Scales each axis by the rounded target size, the same size ApplyImage produces, so
        // points line up with the resized pixels rather than with the exact scale.
        for (int i = 0; i < coords.Length; i++)
        {
            // Scale factors: how much the image dimensions changed
            float scaleX = (float)targetSize.Width / oldWidth;
            float scaleY = (float)targetSize.Height / oldHeight;
            
            // Apply the same scaling to coordinates
            transformedPoints[i] = new PointF(
                coords[i].X * scaleX,
                coords[i].Y * scaleY);
        }
        
        return transformedPoints;
    }

    /// <summary>
    /// Example: 1920x1080 with 1024 gives scale 0.5333 and 1024x576; +0.5 then truncation rounds
    /// halves up for positive sizes.
    /// </summary>
    public Size GetPreprocessShape(int oldWidth, int oldHeight, int longSideLength)
    {
        var scale = longSideLength * 1.0f / Math.Max(oldWidth, oldHeight);
        var newWidth = (int)(oldWidth * scale + 0.5);
        var newHeight = (int)(oldHeight * scale + 0.5);
        return new Size(newWidth, newHeight);
    }
}
