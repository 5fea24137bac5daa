/*
 * Supplies the force vector 3D visual for a video viewport, with read-only flags for showing
 * vectors and the coordinate system.
 */
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

public interface IVideoForceVectorVM : IModelVisualUpdateService, IDisposable
{
    ModelVisual3D Vectors { get; }

    bool ShowCoordinateSystem { get; }
    bool ShowForceVectors { get; }
}
