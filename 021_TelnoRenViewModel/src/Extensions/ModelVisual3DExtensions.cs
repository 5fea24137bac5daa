/*
 * Walks a WPF ModelVisual3D tree depth first and lazily yields each visual of the requested type,
 * starting with the root itself.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Extensions {
    public static class ModelVisual3DExtensions {
        // Gets only the visuals of the specified type.
        public static IEnumerable<T> GetVisualsOfType<T>(this ModelVisual3D model, bool recursive = true) where T : ModelVisual3D {
            return TraverseAndYield<T>(model, recursive);
        }

        private static IEnumerable<T> TraverseAndYield<T>(ModelVisual3D model, bool recursive) where T : ModelVisual3D {
            // A null root yields an empty sequence instead of throwing.
            if(model == null)
                yield break;

            if(model is T model3d)
                yield return model3d;

            // With recursive false, only the root itself can be returned.
            if(!recursive)
                yield break;

            foreach(var child in model.Children) {
                // Children that are not ModelVisual3D are skipped together with their subtrees,
                // since only ModelVisual3D is descended here.
                if(child is not ModelVisual3D childModel)
                    continue;

                foreach(var model3DChild in TraverseAndYield<T>(childModel, true))
                    yield return model3DChild;
            }
        }
    }
}
