// Stand-in for HelixToolkit.Wpf: how a text billboard paints its text.
namespace HelixToolkit.Wpf;

public enum MaterialType
{
    /// <summary>Lit by the scene's lights.</summary>
    Diffuse,

    /// <summary>Shows its colours whatever the lights.</summary>
    Emissive
}
