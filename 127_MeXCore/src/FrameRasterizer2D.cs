/*
 * Turns a Frame of integer samples into a display-sized int raster. The steps run in this order:
 * optional Gaussian blur, resizing through Zoom, grid drawing through printGrid, then flip and
 * rotation. rasterize allocates the output and runs both stages. rasterizeWoFlipAndRotate can also
 * be called on its own with a caller-owned buffer. Arrays are indexed [row, column] throughout.
 */
using System.Drawing;
using System.Windows.Forms;


namespace MeXCore
{
    public partial class FrameRasterizer2D
    {

        public static int[,] rasterize(Frame f, DrawPreferences2D drawPrefs, Size size)
        {
            // Rows come first, so Size.Height is the first dimension; Zoom fills this buffer in
            // place.
            int[,] retval = new int[size.Height, size.Width];
            rasterizeWoFlipAndRotate(f, drawPrefs, size, retval);
            // Flip and rotation build a new array; for 90 or 270 degrees its dimensions are
            // swapped relative to size.
            return applyFlipAndRotate(retval, drawPrefs);
        }

        /// <summary>
        /// same as <c>rasterize</c>, but without flipping and rotation
        /// </summary>
        public static void rasterizeWoFlipAndRotate(Frame f, DrawPreferences2D drawPrefs, Size size, int[,] outbuf)
        {
            // Blurring writes into a fresh Frame of the same dimensions and rebinds f locally, so
            // the caller's frame keeps its values. A new GaussianBlur per call rebuilds its kernel
            // and scratch buffer each time.
            if (drawPrefs.UseBlur)
            {
                Frame g = new Frame(f.Height, f.Width);
                GaussianBlur gb = new GaussianBlur();
                gb.ubGaussSmoothing8u(f, g, drawPrefs.BlurCoefficient);
                f = g;
            }

            Zoom.zoom(f, outbuf, size.Height, size.Width, drawPrefs.UseInterpolation);

            // printGrid works on the already scaled buffer and is given both the output size and
            // the source frame's size.
            printGrid(outbuf, size, new Size(f.Width, f.Height), drawPrefs.DrawGrid, 1, drawPrefs.Palette);            
        }

        /// <summary>
        /// Apply flip and rotation
        /// </summary>
        unsafe private static int[,] applyFlipAndRotate(int[,] buf, DrawPreferences2D drawPrefs)
        {
            int height = buf.GetLength(0);
            int width = buf.GetLength(1);          

            // Quarter turns swap the dimensions, so a 2x3 buffer becomes 3x2. A RotateDegree other
            // than 0, 90, 180 or 270 matches no branch below, so the result stays an all-zero
            // array of swapped size.
            int[,] retval =
                (drawPrefs.RotateDegree == 0 || drawPrefs.RotateDegree == 180) ?
                new int[height, width] :
                new int[width, height];
            if (drawPrefs.Flip == false)
            {
                if (drawPrefs.RotateDegree == 0)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            retval[i, j] = buf[i, j];
                        }
                else if (drawPrefs.RotateDegree == 90)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            // Output row j takes source column width-1-j, a counterclockwise
                            // quarter turn: rows [a b c],[d e f] become [c f],[b e],[a d].
                            retval[j, i] = buf[i, width - j - 1];
                        }
                else if (drawPrefs.RotateDegree == 180)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            retval[i, j] = buf[height - i - 1, width - j - 1];
                        }
                else if (drawPrefs.RotateDegree == 270)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            // Output row j takes source column j read bottom-up, a clockwise
                            // quarter turn: [a b c],[d e f] become [d a],[e b],[f c].
                            retval[j, i] = buf[height-i-1, j];
                        }
            }
            else
            {
                // With Flip set, each case equals a left-right mirror followed by the same
                // rotation as in the branch above.
                if (drawPrefs.RotateDegree == 0)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            retval[i, j] = buf[i, width - j - 1];
                        }
                else if (drawPrefs.RotateDegree == 90)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            // Mirroring and then turning counterclockwise reduces to a plain
                            // transpose.
                            retval[j, i] = buf[i, j];
                        }
                else if (drawPrefs.RotateDegree == 180)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            // Mirroring plus a half turn reduces to reversing the row order only.
                            retval[i, j] = buf[height - i - 1, j];
                        }
                else if (drawPrefs.RotateDegree == 270)
                    for (int i = 0; i < height; i++)
                        for (int j = 0; j < width; j++)
                        {
                            retval[j, i] = buf[height - i - 1, width - j - 1];
                        }
            }
            return retval;
        }
       
    }
}
