/*
 * Drives the calibration panel. Commands start automatic or manual calibration, cancel it, or save
 * or delete the result. Flags and two progress collections, one for view port A and one for view
 * port B, report state back to the view. The view can only read the collections and learns of
 * changes through their collection notifications. The interface extends IDisposable, so whoever
 * owns an instance must dispose it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

public interface ICalibrationVM : IDisposable
{
    bool CanSave { get; }
    DateTime LastUpdate { get; }
    bool IsInProgress { get; }
    bool HasViewPortAData { get; }
    bool HasViewPortBData { get; }

    bool InCompareMode { get; }

    ICommand StartAutomaticCalibration { get; }
    ICommand StartManualCalibration { get; }

    ICommand Cancel { get; }
    ICommand Save { get; }
    ICommand Delete { get; }

    ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortA { get; }
    ReadOnlyObservableCollection<ICalibrationProgressVM> CalibrationProgressViewPortB { get; }

    bool IsAutoCalibrationInProgress { get; }

    string AutoDetectButtonText { get; }

    bool ShowCalibrationChangedBanner { get; }
}
