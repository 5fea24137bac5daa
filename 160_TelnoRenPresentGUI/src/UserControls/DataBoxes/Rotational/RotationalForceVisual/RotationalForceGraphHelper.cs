using System;
using System.Linq;
using System.Diagnostics.Contracts;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Collections;
using TelnoRen.Present.Common;
using TelnoRen.Utilities.Sampling;
using TelnoRen.Utilities.Math;
using TelnoRen.Model.Interfaces.Units;
using TelnoRen.Model.Interfaces.Swing;
using System.Windows;
using System.Windows.Media.Effects;
using TelnoRen.Common.Graphs;
using TelnoRen.Present.Common.Converters;
using TelnoRen.Common.Media.ShapeBuilding;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Rotational.RotationalForceVisual
{
    public static class RotationalForceGraphHelper
    {
        public static double RotForceToPixelsY(double rotForce, double minValue, double maxValue, double actualHeight)
        {
            var pixelPadding = .02 * actualHeight;
            // Widening to at least -50..50 keeps zero strictly inside the range, so neither
            // half-range below has zero width.
            minValue = Math.Min(-50, minValue);
            maxValue = Math.Max(50, maxValue);

            var lowY = actualHeight - pixelPadding;
            var highY = 0 + pixelPadding;
            // Example: height 100 gives padding 2, lowY 98, highY 2; range -50..50 puts zero at y
            // 50, and force 50 maps to y 2.
            var zeroY = MathUtils.Lerp(0.0, minValue, maxValue, lowY, highY);
            // Each sign is scaled on its own half, so an uneven range never moves the zero line.
            var rot = rotForce >= 0 ? MathUtils.Lerp(rotForce, 0.0, maxValue, zeroY, highY) :
                               MathUtils.Lerp(rotForce, 0.0, minValue, zeroY, lowY);
            return rot;
        }
    }
}
