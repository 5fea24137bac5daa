/*
 * Captures glyph images for a small digit-and-punctuation alphabet and stamps them into 32-bit
 * pixel buffers. Each Symbol renders its character once and keeps the coordinates and ARGB colors
 * of its non-transparent pixels. printSymbol later copies only those pixels to a given position.
 * getSymbols builds one Symbol per character in input order, so an array built from alphabet lines
 * up with getAlphabetInd.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MeXCore
{
    class Symbol
    {
        int[] coordsX, coordsY, consistsColor;
        int Count;
        int Width;
        public static char[] alphabet = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', '%', '-' };
        public Symbol(Font font, char symbol)
        {
            // The canvas is a square two font sizes wide. A new Bitmap starts fully transparent,
            // so any nonzero ARGB pixel after drawing belongs to the glyph.
            Bitmap symbImage = new Bitmap((int)(font.SizeInPoints*2), (int)(font.SizeInPoints*2));
            coordsX = new int[symbImage.Width * symbImage.Height];
            coordsY = new int[symbImage.Width * symbImage.Height];
            consistsColor = new int[symbImage.Width * symbImage.Height];
            Count = 0;
            Width = 0;

            Graphics gr = Graphics.FromImage(symbImage);
            TextRenderer.DrawText(gr, new string(symbol, 1),
                                                    font, new Point(), Color.Black);
            int indent = 0;
            // For '.', a margin of 20% of the canvas width is skipped on every side before
            // scanning.
            if (symbol == '.') indent = (int)((double)symbImage.Width * 0.2);

            for (int i = indent; i < symbImage.Width - indent; i++)
                for (int j = indent; j < symbImage.Height - indent; j++)
                {
                    Color curPixCol = symbImage.GetPixel(i, j);
                    if (curPixCol.ToArgb() != 0)
                    {
                        coordsX[Count] = i;
                        coordsY[Count] = j;

                        consistsColor[Count] = (symbImage.GetPixel(i, j).ToArgb());
                        Count++;
                        // Width records the largest occupied column, not a pixel count.
                        if (i > Width) Width = i;
                    }
                }
        }

        unsafe public void printSymbol(byte[] buf, int width, int height, int posX, int posY)
        {
            // The offset counts ints, since width is measured in 32-bit pixels. Each stored pixel
            // lands at (posX + x, posY + y), and nothing checks that this stays inside buf.
            int center = posY * width + posX;
            fixed (byte* ptr=buf)
            {
                int* dp = (int*)ptr;
                for (int i = 0; i < Count; i++)
                    dp[center + coordsY[i] * width + coordsX[i]] = consistsColor[i];
            }
        }

        public unsafe static Symbol[] getSymbols(Font font, char[] symbols)
        {
            Symbol[] res = new Symbol[symbols.Length];
            for (int i = 0; i < symbols.Length; i++)
            {
                res[i] = new Symbol(font, symbols[i]);
            }
            return res;
        }


        private static Dictionary<char, Int32> alphabetInd = null;
        public static int getAlphabetInd(char c)
        {
            if (alphabetInd == null)
            {
                alphabetInd = new Dictionary<char, Int32>();
                for (int i = 0; i < alphabet.Length; i++)
                    alphabetInd.Add(alphabet[i], i);
            }
            // The map is built on first use. A character outside alphabet makes the indexer throw
            // KeyNotFoundException.
            return alphabetInd[c];
        }
        public int getWidth()
        {
            return Width;
        }
    }
}
