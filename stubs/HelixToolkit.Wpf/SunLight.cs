// Stand-in for HelixToolkit.Wpf: a sun-like light, a white directional light shining down and
// forward together with an ambient light whose brightness is Ambient (0 black .. 1 white).
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

/// <summary>
/// Lights a scene like the sun: one directional light plus ambient light.
/// </summary>
public class SunLight : ModelVisual3D
{
    public static readonly DependencyProperty AmbientProperty = DependencyProperty.Register(
        nameof(Ambient), typeof(double), typeof(SunLight), new UIPropertyMetadata(0x40 / 255.0, AmbientChanged));

    private readonly AmbientLight _ambientLight;

    public SunLight()
    {
        var lights = new Model3DGroup();
        _ambientLight = new AmbientLight(AmbientColor(Ambient));
        lights.Children.Add(_ambientLight);
        lights.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2)));
        Content = lights;
    }

    /// <summary>Brightness of the ambient light, 0 (none) to 1 (full white).</summary>
    public double Ambient
    {
        get => (double)GetValue(AmbientProperty);
        set => SetValue(AmbientProperty, value);
    }

    private static void AmbientChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var light = (SunLight)d;
        if (light._ambientLight != null)
        {
            light._ambientLight.Color = AmbientColor(light.Ambient);
        }
    }

    private static Color AmbientColor(double ambient)
    {
        var level = (byte)System.Math.Round(System.Math.Clamp(ambient, 0, 1) * 255);
        return Color.FromRgb(level, level, level);
    }
}
