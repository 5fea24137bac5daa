/*
 * Describes the viewport's force vector decomposition: a 3D container of the vector components, a
 * visibility flag for each axis, an overall switch, and the visibility event it inherits from
 * IModelVisualUpdateService.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Rx;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors
{
    public interface IForceVectorDecompositionVM : IModelVisualUpdateService, System.IDisposable
    {
        ModelVisual3D VectorComponents { get; }

        bool ShowComponentX { get; }
        bool ShowComponentY { get; }
        bool ShowComponentZ { get; }

        bool ShowForceVectorDecomposition { get; }
    }
}
