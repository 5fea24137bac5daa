/*
 * Computes the frame size left after an optional crop and then an optional rotation are applied to
 * an image size.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;

namespace MelraLin.Video.ML;

public static class ImageSizeHelpers
{
    public static Size GetImageSizeAfterTransforms(this Size imageSize, ImageProcessingTransforms imageProcessingTransforms)
    {
        var result = imageSize;
        
        // With null transforms or no crop filter, the input size passes through unchanged.
        if (imageProcessingTransforms?.CropFilter != null)
        {
            // Apply crop first (crop happens before rotation in the pipeline)
            var cropWidth = imageProcessingTransforms.CropFilter.GetCropWidth(result.Width);
            var cropHeight = imageProcessingTransforms.CropFilter.GetCropHeight(result.Height);
            
            // The crop amounts are subtracted from each side length and the difference is
            // truncated to int, so 1920x1080 with 100 and 80 removed gives 1820x1000.
            result = new Size(
                (int)(result.Width - cropWidth), 
                (int)(result.Height - cropHeight));
        }
        
        if (imageProcessingTransforms?.RotateFilter != null && imageProcessingTransforms.RotateFilter.Degrees != 0)
        {
            // The remainder keeps the sign of the input, so -270 stays -270 and 450 becomes 90;
            // both still match the check below.
            var degrees = imageProcessingTransforms.RotateFilter.Degrees % 360f;
            
            // Check if dimensions need to be swapped (90° or 270° rotations)
            if(Math.Abs(degrees) == 90 || Math.Abs(degrees) == 270)
            {
                return new Size(result.Height, result.Width);
            }
        }
        
        return result;
    }
}
