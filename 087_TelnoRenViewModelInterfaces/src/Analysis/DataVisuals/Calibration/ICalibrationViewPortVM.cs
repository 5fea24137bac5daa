/*
 * Exposes the calibration state of a viewport: camera heading, attitude and position, a click
 * command, and a read-only marker collection. Calibration completion is an observable stream, and
 * the results are an observable property. Implementers are disposable, so their owner must dispose
 * them.
 */
using System.Collections.ObjectModel;
using MelraLin.Utils.Rx;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

public interface ICalibrationViewPortVM : IReactiveObject, IDisposable
{
    int CameraHeading { get; }
    int CameraAttitude { get; }
    bool CalibrationInProgress { get; }
    MelraLin.Utils.Types.Vector3 CameraPosition { get; }
    System.Windows.Input.ICommand CalibrationClickCommand { get; }
    ReadOnlyObservableCollection<CalibrationMarker> Markers { get; }
    IObservable<bool> CalibrationCompleteObs { get; }
    IObservableProperty<ICalibrationResults> CalibrationResults { get; }
}
