/*
 * Implements ICalibrationVM with constant values and no behavior: every flag except
 * ShowCalibrationChangedBanner reads true, and the progress collections, the button text and all
 * five commands are null. Dispose does nothing. Only LastUpdate varies, returning the current UTC
 * time on each read.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.Calibration;

public class CalibrationDesignVM : ICalibrationVM
{
    public bool CanSave { get; }        = true;
    /// <summary>
    /// Evaluated on every read, so two reads a moment apart return different times rather than one
    /// stored timestamp.
    /// </summary>
    public DateTime LastUpdate => DateTime.UtcNow;

    public bool IsInProgress { get; }                                                       = true;
    /// <summary>
    /// Both progress collections stay null even though IsInProgress and both HasViewPort flags
    /// report true.
    /// </summary>
    public ReadOnlyObservableCollection<ICalibrationProgressVM>? CalibrationProgressViewPortA { get; } = null;
    public ReadOnlyObservableCollection<ICalibrationProgressVM>? CalibrationProgressViewPortB { get; } = null;

    public bool HasViewPortAData { get; }                                = true;
    public bool HasViewPortBData { get; }                                = true;
    public bool InCompareMode { get; }                                   = true;
    public bool IsAutoCalibrationInProgress { get; }                     = true;
    public string? AutoDetectButtonText { get; }                         = null;
    public bool ShowCalibrationChangedBanner { get; }                    = false;
    public ICommand? StartAutomaticCalibration => null;
    public ICommand? StartManualCalibration    => null;
    public ICommand? Cancel                    => null;
    public ICommand? Save                      => null;
    public ICommand? Delete                    => null;
    public void Dispose() {}
}
