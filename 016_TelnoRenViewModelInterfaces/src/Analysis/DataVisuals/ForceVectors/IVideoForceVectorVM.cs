/*
 * Describes the force vectors drawn over a viewport's video, exposed as ForceVectorVM on
 * IDataVisualsViewPortVM: a 3D container of vectors, two visibility flags and the inherited
 * visibility-change event.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Rx;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;
using MelraLin.Utils.Rx;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors
{
    public interface IVideoForceVectorVM : IModelVisualUpdateService, IDisposable
    {
        ModelVisual3D Vectors { get; }
        bool ShowCoordinateSystem { get; }
        bool ShowForceVectors { get; }
    }
}
