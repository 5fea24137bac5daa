/*
 * Resamples a Frame into an output array of another size. Values are either replicated over a
 * block of output pixels or blended bilinearly from neighbouring source values. Both paths chosen
 * by zoom walk the source row by row, starting one step early at index -1, which shifts the grid
 * by half a block. Each source pixel writes a block of roughly ratio by ratio output pixels. The
 * fractional leftover of each block is carried into the next, so block sizes alternate and average
 * out to the ratio. zoom1 is a further bilinear variant that walks only pairs of real neighbours,
 * with no half-block shift.
 */
using System;

namespace MeXCore
{
    public class Zoom
    {
        public static void zoom(Frame frm, int[,] output, int height, int width, bool interpolate)
        {
            // interpolate selects the bilinear path; otherwise values are copied blockwise.
            if (interpolate) zoomNeighbourInterpolation(frm, output, height, width);
            else zoomPlainUnsafe(frm, output, height, width);
        }

        /// <summary>
        /// Increases or decreases the size of the image.
        /// </summary>
        /// <param name="frm">Input frame</param>
        /// <param name="output">Output image</param>
        /// <param name="height">New height</param>
        /// <param name="width">New width</param>
        public static void zoomPlainUnsafe(Frame frm, int[,] output, int height, int width)
        {
            // height and width are used only for these scale factors; the writes themselves are
            // limited by output's actual bounds.
            double xRatio = (double)width / (double)frm.Width;
            double yRatio = (double)height / (double)frm.Height;
            double writePixelsXBegin = 0;
            double writePixelsYBegin = 0;
            double writePixelsX = 0;
            double writePixelsY = 0;

            int curFrmWidth = 0;
            int curFrmHeight = 0;
            int outputImHeight = 0;
            int outputImWidth = 0;

            double writePixXL, writePixXR, writePixYL, writePixYR;
            writePixXL = writePixXR = writePixYL = writePixYR = 0;
            int curDat = 0;
            // The passes with i = -1 or j = -1 add a leading strip about half a block wide,
            // written with 0 because curDat is 0 whenever either index is -1.
            for (int i = -1; i < frm.Height; i++)
            {
                for (int j = -1; j < frm.Width; j++)
                {
                    curDat = i == -1 || j == -1? 0 : frm.getData(i, j);
                    writePixYL = i == -1 ? yRatio / 2 : 0;
                    // This is the last offset to fill: a full block plus the carried remainder,
                    // only half a block for the last source row, and never past the rows left in
                    // output.
                    writePixYR = Math.Min(output.GetLength(0) - outputImHeight - 1, i == frm.Height - 1 ? yRatio / 2 : yRatio + writePixelsY - 1);
                    writePixXL = j == -1 ? xRatio / 2 : 0;
                    // With remainder 0 and xRatio 2.5, a block covers offsets 0 and 1 and leaves
                    // 1.5 - 2 + 1 = 0.5. The next block then reaches 2.0, covers three pixels and
                    // leaves 0.
                    writePixXR = Math.Min(output.GetLength(1) - outputImWidth - 1, j == frm.Width -1 ? xRatio / 2 : xRatio + writePixelsX - 1);
                    writePixelsYBegin = writePixYL;

                    curFrmHeight = outputImHeight;
                    // Offsets step by 1 from the left bound up to and including the right bound.
                    while (writePixelsYBegin <= writePixYR)
                    {
                        writePixelsXBegin = writePixXL;
                        curFrmWidth = outputImWidth;
                        while (writePixelsXBegin <= writePixXR)
                        {
                            output[curFrmHeight, curFrmWidth] = curDat;
                            writePixelsXBegin++;
                            curFrmWidth++;
                        }
                        writePixelsYBegin++;
                        curFrmHeight++;
                    }
                    // rest portion of the pixels hit by the current original pixel
                    // it added to the next loop iteration to compensate rounding issues 
                    writePixelsX = writePixXR - writePixelsXBegin + 1;
                    outputImWidth = curFrmWidth;
                }
                // Each source row restarts at output column 0 with no horizontal carry; only the
                // vertical remainder passes to the next row.
                outputImWidth = 0;
                writePixelsX = 0;

                outputImHeight = curFrmHeight;
                writePixelsY = writePixYR - writePixelsYBegin + 1;
            }
        }

        public static void zoomNeighbourInterpolation(Frame frm, int[,] output, int height, int width)
        {
            double xRatio = (double)width / (double)frm.Width;
            double yRatio = (double)height / (double)frm.Height;
            double mulRatio = xRatio * yRatio;
            double writePixelsXBegin = 0;
            double writePixelsYBegin = 0;
            double writePixelsX = 0;
            double writePixelsY = 0;

            int curFrmWidth = 0;
            int curFrmHeight = 0;
            int outputImHeight = 0;
            int outputImWidth = 0;

            double writePixXL, writePixXR, writePixYL, writePixYR;
            writePixXL = writePixXR = writePixYL = writePixYR = 0;
            for (int i = -1; i < frm.Height; i++)
            {
                for (int j = -1; j < frm.Width; j++)
                {
                    // The four bilinear corners are the current pixel and its right, lower and
                    // lower-right neighbours. Any corner before index 0 or past the last row or
                    // column is taken as 0.
                    int topLeftDat = i == -1 || j == -1 ? 0 : frm.getData(i, j);
                    int topRightDat = i == -1 || j == frm.Width -1? 0 : frm.getData(i, j + 1);
                    int botLeftDat = i == frm.Height - 1 || j == -1 ? 0 : frm.getData(i + 1, j);
                    int botRightDat = i == frm.Height - 1 || j == frm.Width - 1 ? 0 : frm.getData(i + 1, j + 1);

                    writePixYL = i == -1? yRatio / 2 : 0;
                    writePixYR = Math.Min(output.GetLength(0) - outputImHeight - 1, i == frm.Height - 1? yRatio / 2 : yRatio + writePixelsY - 1);
                    // For j = -1 offsets start at xRatio / 2. The left-hand corners are then 0,
                    // and the first output column gives the right-hand corners only half weight.
                    writePixXL = j == -1? xRatio / 2 : 0;
                    writePixXR = Math.Min(output.GetLength(1) - outputImWidth - 1, j == frm.Width -1 ? xRatio / 2 : xRatio + writePixelsX - 1);

                    writePixelsYBegin = writePixYL;
                    curFrmHeight = outputImHeight;
                    while (writePixelsYBegin <= writePixYR)
                    {
                        writePixelsXBegin = writePixXL;
                        curFrmWidth = outputImWidth;
                        while (writePixelsXBegin <= writePixXR)
                        {
                            // Each corner is weighted by the product of the offset's distances
                            // from the opposite sides, divided by xRatio*yRatio so the weights sum
                            // to 1. With both ratios 2 and offset x = 1, y = 0, top-left gets
                            // (1*2)/4 = 0.5 and top-right gets (1*2)/4 = 0.5.
                            output[curFrmHeight, curFrmWidth] = 
                                (int)(
                                ((topLeftDat * (xRatio - writePixelsXBegin) * (yRatio - writePixelsYBegin)) +
                                (topRightDat * writePixelsXBegin * (yRatio - writePixelsYBegin)) +
                                (botLeftDat * (xRatio - writePixelsXBegin) * writePixelsYBegin) +
                                (botRightDat * writePixelsXBegin * writePixelsYBegin)) / mulRatio +
                                0.5);
                            writePixelsXBegin++;
                            curFrmWidth++;
                        }
                        writePixelsYBegin++;
                        curFrmHeight++;
                    }
                    // Same remainder carry as in zoomPlainUnsafe.
                    writePixelsX = writePixXR - writePixelsXBegin + 1;
                    outputImWidth = curFrmWidth;
                }
                outputImWidth = 0;
                writePixelsX = 0;

                outputImHeight = curFrmHeight;
                writePixelsY = writePixYR - writePixelsYBegin + 1;
            }
        }

        /// <summary>
        /// Increases or decreases the size of the image.
        /// </summary>
        /// <param name="frm">Input frame</param>
        /// <param name="output">Output image</param>
        /// <param name="height">New height</param>
        /// <param name="width">New width</param>
        public static void zoom1(Frame frm, int[,] output, int height, int width)
        {
            //Uses the neighbor interpolation. This means that the value of every pixel
            //was computed by the neighbors saved in the input frame

            double xRatio = (double)width / (double)frm.Width;
            // The loops stop one short of the last row and column, so every cell has four real
            // neighbours and nothing is zero-filled. Output then spans about (frm.Height - 1) *
            // yRatio rows and (frm.Width - 1) * xRatio columns.
            double yRatio = (double)height / (double)frm.Height;
            double mulRatio = xRatio * yRatio;
            int writePixelsXBegin = 0;
            int writePixelsYBegin = 0;
            double writePixelsX = 0;
            double writePixelsY = 0;

            int curFrmWidth = 0;
            int curFrmHeight = 0;
            int outputImHeight = 0;
            int outputImWidth = 0;

            for (int i = 0; i < frm.Height - 1; i++)
            {
                for (int j = 0; j < frm.Width - 1; j++)
                {
                    int topLeftDat = frm.getData(i, j);
                    int topRightDat = frm.getData(i, j + 1);
                    int botLeftDat = frm.getData(i + 1, j);
                    int botRightDat = frm.getData(i + 1, j + 1);

                    // Here outputImHeight and curFrmWidth are offsets inside the block, while
                    // curFrmHeight and outputImWidth are absolute output indices.
                    outputImHeight = 0;
                    curFrmHeight = writePixelsYBegin;
                    // Rows of the block continue while the offset stays within yRatio plus the
                    // carried remainder minus 1.
                    while (outputImHeight <= yRatio + writePixelsY - 1)
                    {
                        curFrmWidth = 0;
                        outputImWidth = writePixelsXBegin;
                        while (curFrmWidth <= xRatio + writePixelsX - 1)
                        {
                            output[curFrmHeight, outputImWidth] = 
                                (int)(
                                ((topLeftDat * (xRatio - curFrmWidth) * (yRatio - outputImHeight)) +
                                (topRightDat * curFrmWidth * (yRatio - outputImHeight)) +
                                (botLeftDat * (xRatio - curFrmWidth) * outputImHeight) +
                                (botRightDat * curFrmWidth * outputImHeight)) / mulRatio +
                                0.5);
                            curFrmWidth++;
                            outputImWidth++;
                        }
                        outputImHeight++;
                        curFrmHeight++;
                    }
                    // The new remainder is the block size plus the old remainder minus the pixels
                    // written. With xRatio 2.5 and no carry, 2 pixels leave 0.5; the next block
                    // then writes 3 and leaves 0.
                    writePixelsX = xRatio + writePixelsX - curFrmWidth;
                    writePixelsXBegin = outputImWidth;
                }
                writePixelsXBegin = 0;
                writePixelsX = 0;
                // The next source row starts just below the last output row this one wrote.
                writePixelsYBegin = curFrmHeight;

                writePixelsY = yRatio + writePixelsY - outputImHeight;
            }
        }
    }
}
