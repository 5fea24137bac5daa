using System.Drawing;

namespace MeXCore
{
    public partial class FrameRasterizer2D
    {
        /// <summary>
        /// Draws grid lines lineWidth pixels wide, in the palette's auxiliary value, on the borders
        /// of the source cells: a zoomed image of size for a frame of frameSize cells has a line every
        /// size / frameSize pixels. Nothing is drawn unless drawGrid is set.
        /// </summary>
        private static void printGrid(int[,] outbuf, Size size, Size frameSize, bool drawGrid, int lineWidth, ColorPalette palette)
        {
            if (!drawGrid || frameSize.Width <= 0 || frameSize.Height <= 0)
            {
                return;
            }
            int aux = palette.getValueForAuxiliaryColor();
            int rows = System.Math.Min(size.Height, outbuf.GetLength(0));
            int cols = System.Math.Min(size.Width, outbuf.GetLength(1));

            double dh = (double)size.Height / frameSize.Height;
            for (int r = 0; r < frameSize.Height; r++)
            {
                int y0 = (int)(r * dh);
                for (int y = y0; y < y0 + lineWidth && y < rows; y++)
                {
                    for (int x = 0; x < cols; x++)
                    {
                        outbuf[y, x] = aux;
                    }
                }
            }

            double dw = (double)size.Width / frameSize.Width;
            for (int c = 0; c < frameSize.Width; c++)
            {
                int x0 = (int)(c * dw);
                for (int x = x0; x < x0 + lineWidth && x < cols; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        outbuf[y, x] = aux;
                    }
                }
            }
        }
    }
}
