/*
 * Supplies a 3D visual holding force vector components, with read-only flags for showing the
 * decomposition and each of its X, Y and Z components.
 */
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

public interface IForceVectorDecompositionVM : IModelVisualUpdateService, IDisposable
{
    ModelVisual3D VectorComponents { get; }
    bool ShowComponentX { get; }
    bool ShowComponentY { get; }
    bool ShowComponentZ { get; }
    bool ShowForceVectorDecomposition { get; }
}
