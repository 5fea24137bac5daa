/*
 * Holds observable lens-correction settings: flags, a 9-entry camera matrix, distortion
 * coefficients and a calibration date. HasCalibration is derived, so each hand-written setter also
 * raises its change notice; only assigning a new array does this, not writing into an existing
 * one.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MelraLin.Collect.Core.Video;

public class VideoLensIntrinsicsCorrectFilterSettings : ReactiveObject
{
    private double[] _cameraMatrix = new double[9];
    private double[] _distortionCoefficients = new double[5];

    [Reactive]
    public bool Enabled { get; set; } = false;

    public double[] CameraMatrix
    {
        get => _cameraMatrix;
        set
        {
            this.RaiseAndSetIfChanged(ref _cameraMatrix, value);
            this.RaisePropertyChanged(nameof(HasCalibration));
        }
    }

    public double[] DistortionCoefficients
    {
        get => _distortionCoefficients;
        set
        {
            this.RaiseAndSetIfChanged(ref _distortionCoefficients, value);
            this.RaisePropertyChanged(nameof(HasCalibration));
        }
    }

    [Reactive]
    public bool ShowGrid { get; set; } = false;

    private DateTime? _calibrationDate = null;

    public DateTime? CalibrationDate
    {
        get => _calibrationDate;
        set
        {
            this.RaiseAndSetIfChanged(ref _calibrationDate, value);
            this.RaisePropertyChanged(nameof(HasCalibration));
        }
    }

    /// <summary>
    /// True only when both arrays exist, the matrix has 9 entries, there are at least 4
    /// coefficients and a diagonal entry (index 0, 4 or 8) is nonzero, so the all-zero defaults
    /// give false.
    /// </summary>
    public bool HasCalibration => 
        CameraMatrix != null && 
        DistortionCoefficients != null &&
        CameraMatrix.Length == 9 &&
        DistortionCoefficients.Length >= 4 &&
        (CameraMatrix[0] != 0 || CameraMatrix[4] != 0 || CameraMatrix[8] != 0);
}
