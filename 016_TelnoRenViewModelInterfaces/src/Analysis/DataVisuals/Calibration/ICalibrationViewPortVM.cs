/*
 * Describes the calibration state of one data-visuals viewport, which IDataVisualsViewPortVM
 * exposes as CalibrationViewPortVM. Consumers read the camera heading, attitude and position,
 * start calibration through a command, watch the markers, and observe completion and results. The
 * implementation is IDisposable and should be disposed with its viewport.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using MelraLin.Utils;
using ReactiveUI.SourceGenerators;
using MelraLin.Utils.Rx;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using DynamicData;
using DynamicData.Binding;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration
{
    public interface ICalibrationViewPortVM : ReactiveUI.IReactiveObject, System.IDisposable
    {
        int CameraHeading { get; }

        int CameraAttitude { get; }

        bool CalibrationInProgress { get; }

        MelraLin.Utils.Types.Vector3 CameraPosition { get; }

        ICommand CalibrationClickCommand { get; }

        /// <summary>
        /// This collection is read-only to consumers, so only the implementation adds or removes
        /// markers. The view follows changes through the collection's change notifications.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyObservableCollection<CalibrationMarker> Markers { get; }

        IObservable<bool> CalibrationCompleteObs { get; }

        IObservableProperty<ICalibrationResults> CalibrationResults { get; }
    }
}
