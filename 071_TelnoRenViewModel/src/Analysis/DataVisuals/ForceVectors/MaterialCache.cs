/*
 * Shares one frozen diffuse material per color among all callers. The concurrent dictionary lets
 * lookups run from several threads.
 */
using System.Collections.Concurrent;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
// The Material.Icons package puts a root namespace Material that would hide WPF's type.
using Material = System.Windows.Media.Media3D.Material;

public static class MaterialCache
{
    private static readonly ConcurrentDictionary<Color, Material> Cache = new();

    public static Material GetMaterial(Color color)
    {
        // Under contention the factory may run more than once for a color, but the dictionary
        // stores and returns only one result.
        return Cache.GetOrAdd(color, CreateFrozenMaterial);
    }
    
    private static Material CreateFrozenMaterial(Color color)
    {
        var brush = new SolidColorBrush(color);
        // Freezing makes the brush and the material read-only and usable across threads, which a
        // shared cached instance needs.
        brush.Freeze();

        var material = new DiffuseMaterial(brush);
        material.Freeze();

        return material;
    }

    public static void ClearCache()
    {
        // Materials already handed out stay valid; later lookups create new ones.
        Cache.Clear();
    }

    public static int CacheSize => Cache.Count;
}
