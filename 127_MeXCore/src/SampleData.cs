using System;

namespace MeXCore
{
    /// <summary>
    /// Sample frames for the virtual device.
    /// </summary>
    public static class SampleData
    {
        [ThreadStatic]
        private static Random random;

        /// <summary>
        /// A 32 x 32 standing image of two feet, [row, column], values 0 to 200: each foot an
        /// upright ellipse 26 rows long and 8 columns wide, loaded most under heel and ball.
        /// </summary>
        public static readonly int[,] feet2 = makeFeet(32, 32);

        private static int[,] makeFeet(int height, int width)
        {
            int[,] result = new int[height, width];
            double cy = (height - 1) / 2.0;
            double[] centersX = new double[] { width * 0.3, width * 0.7 - 1 };
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    foreach (double cx in centersX)
                    {
                        double dx = (j - cx) / 4.0;
                        double dy = (i - cy) / 13.0;
                        double r2 = dx * dx + dy * dy;
                        if (r2 <= 1)
                        {
                            // Heel (dy near 0.6) and ball (dy near -0.5) carry more than the arch.
                            double load = 0.5 + 0.5 * Math.Max(Math.Exp(-Math.Pow((dy - 0.6) / 0.25, 2)),
                                Math.Exp(-Math.Pow((dy + 0.5) / 0.25, 2)));
                            result[i, j] = (int)(200 * load * (1 - r2) + 0.5);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds random noise of up to +-amplitude to every loaded cell (value above 0); no value
        /// drops below 0.
        /// </summary>
        public static void addNoise(Frame frame, int amplitude)
        {
            if (random == null)
            {
                random = new Random();
            }
            for (int i = 0; i < frame.Height; i++)
            {
                for (int j = 0; j < frame.Width; j++)
                {
                    int v = frame.getData(i, j);
                    if (v > 0)
                    {
                        frame.setData(i, j, Math.Max(0, v + random.Next(-amplitude, amplitude + 1)));
                    }
                }
            }
        }
    }
}
