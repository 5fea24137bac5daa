using System;
using System.Windows.Media;

namespace TelnoRen.Common.Types
{
    /// <summary>
    /// A fixed list of frozen solid brushes; GetBrush maps an intensity from 0 (first brush) to 1 (last brush).
    /// Frozen brushes can be shared between threads and drawings.
    /// </summary>
    public sealed class BrushPalette
    {
        private readonly SolidColorBrush[] _brushes;

        private BrushPalette(SolidColorBrush[] brushes)
        {
            _brushes = brushes;
        }

        /// <summary>
        /// Steps evenly spaced colors from <paramref name="from"/> to <paramref name="to"/> (both included; at least two).
        /// </summary>
        public static BrushPalette CreateLinear(Color from, Color to, int steps)
        {
            if (steps < 2)
                throw new ArgumentOutOfRangeException(nameof(steps), steps, "A palette needs at least two steps.");

            var brushes = new SolidColorBrush[steps];
            for (var i = 0; i < steps; i++)
            {
                var t = (double)i / (steps - 1);
                var color = Color.FromArgb(Lerp(from.A, to.A, t), Lerp(from.R, to.R, t), Lerp(from.G, to.G, t), Lerp(from.B, to.B, t));
                var brush = new SolidColorBrush(color);
                brush.Freeze();
                brushes[i] = brush;
            }
            return new BrushPalette(brushes);
        }

        /// <summary>The brush nearest to the intensity; intensities outside 0..1 (or NaN, as 0) give the end brushes.</summary>
        public SolidColorBrush GetBrush(double intensity)
        {
            if (double.IsNaN(intensity) || intensity < 0)
                intensity = 0;
            else if (intensity > 1)
                intensity = 1;
            return _brushes[(int)Math.Round(intensity * (_brushes.Length - 1))];
        }

        private static byte Lerp(byte from, byte to, double t) => (byte)Math.Round(from + (to - from) * t);
    }
}
