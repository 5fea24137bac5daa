using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals.Helpers;

public static class CustomVisual3DHelper
{
    /// <summary>
    /// Two stacked diffuse layers: a solid base color, then a tiled pattern of faint dots in the
    /// same color for grain.
    /// </summary>
    public static MaterialGroup CreateGranularMaterial(Color color)
    {
        var materialGroup = new MaterialGroup();

        // Base Diffuse Material
        var diffuseMaterial = new DiffuseMaterial(new SolidColorBrush(color));
        materialGroup.Children.Add(diffuseMaterial);

        // Add a tiled brush for small granular noise
        var grainBrush = CreateGrainBrush(color);
        var noiseMaterial = new DiffuseMaterial(grainBrush);
        materialGroup.Children.Add(noiseMaterial);

        return materialGroup;
    }

    private static VisualBrush CreateGrainBrush(Color color)
    {
        // Create a small noise pattern using small dots at a lower opacity
        var grainBrush = new VisualBrush
        {
            TileMode = TileMode.Tile,
            Viewport = new Rect(0, 0, 0.02, 0.02), // Small repeating pattern
            ViewportUnits = BrushMappingMode.RelativeToBoundingBox
        };

        // Create a visual that will represent the pattern
        var grainVisual = new Canvas();
        // Random is unseeded, so each call gives a different dot layout, even for the same color.
        var random = new Random();

        // Randomly place small dots for the noise effect
        for (var i = 0; i < 50; i++)
        {
            var dot = new Ellipse
            {
                Width = 1,
                Height = 1,
                Fill = new SolidColorBrush(Color.FromArgb(
                    (byte)random.Next(5, 15), // Low opacity for the grain
                    color.R,
                    color.G,
                    color.B))
            };
            // Dot positions range from 0 to 99 in canvas units. Alpha from Next(5, 15) is 5 to 14,
            // keeping each dot nearly transparent.
            Canvas.SetLeft(dot, random.Next(0, 100));
            Canvas.SetTop(dot, random.Next(0, 100));
            grainVisual.Children.Add(dot);
        }

        grainBrush.Visual = grainVisual;

        return grainBrush;
    }
}
