// Stand-in for HelixToolkit.Wpf: a sun-like light, a white directional light shining down and
// forward together with a dim ambient light.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

/// <summary>
/// Lights a scene like the sun: one directional light plus ambient light.
/// </summary>
public class SunLight : ModelVisual3D
{
    public SunLight()
    {
        var lights = new Model3DGroup();
        lights.Children.Add(new AmbientLight(Color.FromRgb(0x40, 0x40, 0x40)));
        lights.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2)));
        Content = lights;
    }
}
