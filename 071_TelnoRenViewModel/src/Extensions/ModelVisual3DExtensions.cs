/*
 * Walks a ModelVisual3D tree depth-first and lazily yields every visual of type T, including the
 * starting visual itself. When recursive is false, only the starting visual is checked.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Extensions;

public static class ModelVisual3DExtensions
{
    public static IEnumerable<T> GetVisualsOfType<T>(this ModelVisual3D model, bool recursive = true) where T : ModelVisual3D
    {
        return TraverseAndYield<T>(model, recursive);
    }

    private static IEnumerable<T> TraverseAndYield<T>(ModelVisual3D? model, bool recursive) where T : ModelVisual3D
    {
        if (model is null)
        {
            yield break;
        }

        if (model is T modelVisual3D)
        {
            yield return modelVisual3D;
        }

        if (!recursive)
        {
            yield break;
        }

        foreach (var visual3D in model.Children)
        {
            // Children that are other Visual3D kinds are skipped along with their whole subtrees.
            // Below the top level the walk is always recursive.
            if (visual3D is not ModelVisual3D child)
            {
                continue;
            }

            foreach (var item in TraverseAndYield<T>(child, true))
            {
                yield return item;
            }
        }
    }
}
