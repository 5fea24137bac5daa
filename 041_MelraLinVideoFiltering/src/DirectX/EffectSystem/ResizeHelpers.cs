/*
 * Computes where a source image lands inside a target frame, either stretched to fill the frame or
 * scaled to keep its aspect ratio, with the spare space split evenly on both sides when centered.
 */
using MelraLin.Utils.Types;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public static class ResizeHelpers
{
    public static System.Drawing.RectangleF CalculateSize( Size srcSize, Size targetSize, bool keepAspect, bool center )
    {
        // Without aspect keeping, the whole target is filled and center is ignored.
        if ( !keepAspect )
        {
            return new System.Drawing.RectangleF( 0, 0, targetSize.Width, targetSize.Height );
        }

        int x;
        int y;
        int width;
        int height;


        // Aspect ratio of the given rectangle
        double originalAspect = ( double )srcSize.Width / srcSize.Height;
        double targetAspect   = ( double )targetSize.Width / targetSize.Height;

        // Example: fitting 1600x900 into 800x800 gives aspects of about 1.78 and 1.0, so the image
        // is fitted to the width. That gives width 800, height 450 and y = (800-450)/2 = 175.
        if ( originalAspect > targetAspect )
        {
            // Fit to width
            width  =  targetSize.Width;
            height =  ( int )Math.Round( targetSize.Width / originalAspect );
            x      =  0;
            y      =  ( targetSize.Height - height ) / 2;
        }
        else
        {
            // Fit to height
            height = targetSize.Height;
            width  = ( int )Math.Round( targetSize.Height * originalAspect );
            y      = 0;
            x      = ( targetSize.Width - width ) / 2;
        }

        // The size is the same either way. Without centering, the rectangle sits at the top-left
        // corner.
        if ( center )
        {
            return new System.Drawing.RectangleF( x, y, width, height );
        }

        return new System.Drawing.RectangleF( 0, 0, width, height );
    }
}
