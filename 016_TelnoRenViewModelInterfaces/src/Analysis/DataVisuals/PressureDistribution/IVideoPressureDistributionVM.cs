/*
 * Describes the pressure distribution visual of one viewport, exposed as PressureDistributionVM on
 * IDataVisualsViewPortVM, with a read-only visibility flag and the inherited visibility-change
 * event.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;
using MelraLin.Utils.Rx;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution
{
    public interface IVideoPressureDistributionVM : IReactiveObject, IModelVisualUpdateService, IDisposable
    {
        ModelVisual3D PressureDistributionVisual { get; }
        bool ShowPressureDistribution { get; }
    }
}
