using System;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Helpers;

public static class ColorUtils
{
    /// <summary>
    /// Convert a confidence probability score (from 0 to 1) to a color (from red to green) by way of yellow.
    /// </summary>
    /// <param name="score">A confidence probability score between 0 and 1</param>
    public static Color ConvertScoreToColor(float score)
    {
        // Ensure score is between 0 and 1
        score = Math.Max(0, Math.Min(1, score));

        float R, G;
        if (score <= 0.3f) // Red
        {
            R = 1;
            G = 0;
        }
        else if (score <= 0.7f) // From red to yellow R is 1
        {
            // Squared so green rises slowly at first; at score 0.5, G = (0.2/0.4)^2 = 0.25.
            G = (float)Math.Pow((score - 0.3f) / 0.4f, 2);
            R = 1;
        }
        else  // From yellow to green G is 1
        {
            G = 1;
            R = (float)Math.Pow((1 - score) / 0.3f, 2);
        }

        // Adds extra red that fades toward 1; at 0.85, R = (0.15/0.3)^2 + 0.15*0.3 = 0.25 + 0.045
        // = 0.295.
        R = Math.Min(1, R + (1 - score) * .3f);
        // Channels are scRGB (linear), not sRGB bytes, so the visible midpoints look brighter than
        // the raw numbers.
        return Color.FromScRgb(1, R, G, 0);
    }
}
