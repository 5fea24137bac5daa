using System;
using System.Drawing;

namespace MeXCore
{
    /// <summary>
    /// Maps pressure values 0..MaxValue to colours: white for no pressure, then blue, cyan, green,
    /// yellow and red for the highest values. Values above MaxValue take the top colour and
    /// negative values the bottom one. One value outside the data range stands for the auxiliary
    /// colour (grid lines).
    /// </summary>
    [Serializable]
    public class ColorPalette
    {
        private const int AuxiliaryValue = -1;
        private static readonly Color[] stops = new Color[] { Color.Blue, Color.Cyan, Color.Lime, Color.Yellow, Color.Red };

        private int maxValue;
        private int[] colors;
        private int auxiliaryColor;

        public ColorPalette()
            : this(255)
        {
        }

        public ColorPalette(int maxValue)
        {
            this.maxValue = Math.Max(1, maxValue);
            auxiliaryColor = Color.Gray.ToArgb();
            colors = new int[this.maxValue + 1];
            colors[0] = Color.White.ToArgb();
            for (int v = 1; v <= this.maxValue; v++)
            {
                // Position of v along the stops, 0 for value 1 and stops.Length - 1 for maxValue.
                double pos = (this.maxValue == 1) ? stops.Length - 1 : (double)(v - 1) / (this.maxValue - 1) * (stops.Length - 1);
                int k = Math.Min((int)pos, stops.Length - 2);
                double t = pos - k;
                Color a = stops[k];
                Color b = stops[k + 1];
                colors[v] = Color.FromArgb(
                    (int)(a.R + (b.R - a.R) * t + 0.5),
                    (int)(a.G + (b.G - a.G) * t + 0.5),
                    (int)(a.B + (b.B - a.B) * t + 0.5)).ToArgb();
            }
        }

        public int MaxValue
        {
            get { return maxValue; }
        }

        /// <summary>
        /// Colour used for values equal to getValueForAuxiliaryColor.
        /// </summary>
        public Color AuxiliaryColor
        {
            get { return Color.FromArgb(auxiliaryColor); }
            set { auxiliaryColor = value.ToArgb(); }
        }

        public int getArgbColor(int value)
        {
            if (value == AuxiliaryValue)
            {
                return auxiliaryColor;
            }
            return colors[Math.Max(0, Math.Min(maxValue, value))];
        }

        /// <summary>
        /// The value that getArgbColor turns into the auxiliary colour.
        /// </summary>
        public int getValueForAuxiliaryColor()
        {
            return AuxiliaryValue;
        }
    }
}
