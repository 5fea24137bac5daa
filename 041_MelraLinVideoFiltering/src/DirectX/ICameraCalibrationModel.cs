/*
 * Contract for a camera calibration session. It is started and stopped explicitly and receives
 * detected markers through ReportCalibrationState. It publishes reprojection error, coverage and
 * calibrating state as observables.
 */
using System;
using MelraLin.Video.Filtering.CV;

namespace MelraLin.Video.Filtering.DirectX;

public interface ICameraCalibrationModel : IDisposable
{
    void ReportCalibrationState(DetectedArucos detectedArucos);
    void StopCalibration();
    void StartCalibration();

    IObservable<double?> CurrentCalibrationReprojectionError { get; }
    IObservable<double> CurrentCoverage { get; }
    bool DoReset { get; }
    IObservable<bool> IsCalibrating { get; }
}
