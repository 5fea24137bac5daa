/*
 * Drives lens calibration for one video source. Starting turns on the marker detection overlays
 * and turns lens correction off. Marker reports feed the coverage and reprojection error streams
 * and keep the latest calibration result. Stopping writes that result into the lens correction
 * settings, or without a result restores the correction state saved at start. Start and stop each
 * apply the changed transforms and save the capture settings.
 */
using System;
using System.Linq;
using MelraLin.Video.Filtering.CV;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Settings.Video;
using TelnoRen.Utilities.Ref;
using System.Reactive.Subjects;

namespace TelnoRen.Model.Calibration;

public sealed class CameraCalibrationModel : ICameraCalibrationModel
{
    private readonly VideoSource _videoSource;
    private readonly VideoCaptureSettings _videoCaptureSettings;
    /// <summary>
    /// The newest calibration result kept across reports. This model owns the share and disposes it
    /// when it is replaced or applied.
    /// </summary>
    private Ref<CameraIntrinsicsCalibrationResult>? _lastCalibrationResult;
    private readonly BehaviorSubject<double?> _currentCalibrationReprojectionError = new(null);
    public System.IObservable<double?> CurrentCalibrationReprojectionError => _currentCalibrationReprojectionError;
    private readonly BehaviorSubject<double> _currentCoverage = new(0);
    public System.IObservable<double> CurrentCoverage => _currentCoverage;
    /// <summary>
    /// Set false by StartCalibration and true by StopCalibration; nothing here reads it.
    /// </summary>
    public bool DoReset { get; private set; }
    private readonly BehaviorSubject<bool> _isCalibrating = new(false);
    public System.IObservable<bool> IsCalibrating => _isCalibrating;
    /// <summary>
    /// The lens correction state before StartCalibration turned it off; null when no calibration
    /// was started since the last stop.
    /// </summary>
    private bool? _lensCorrectionWasEnabled;

    public CameraCalibrationModel(
        VideoSource videoSource,
        VideoCaptureSettings videoCaptureSettings
    )
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        _videoSource = videoSource;
        _videoCaptureSettings = videoCaptureSettings;
    }

    public void Dispose()
    {
        _currentCoverage.Dispose();
        _currentCalibrationReprojectionError.Dispose();
        _isCalibrating.Dispose();
    }

    /// <summary>
    /// Each result replaces the held one after the old share is disposed, so only the newest result
    /// is applied on stop. Coverage is published on every report, with or without a result.
    /// </summary>
    public void ReportCalibrationState(DetectedArucos detectedArucos)
    {
        // Track the most recent successful calibration result so we can auto-apply on stop.
        if (detectedArucos.CalibrationResult != null)
        {
            Ref<CameraIntrinsicsCalibrationResult> result = detectedArucos.CalibrationResult.Value;
            _lastCalibrationResult?.Dispose();
            _lastCalibrationResult = result.TryShare();
            _currentCalibrationReprojectionError.OnNext(result.Value.ReprojectionError);
        }
        _currentCoverage.OnNext(detectedArucos.CalibrationState.Coverage);
    }
    public void StartCalibration()
    {
        _videoSource.SettingsCommon.DetectArucoFilterSettings.Enabled = true;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCoverage = true;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCalibrationPoints = true;
        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.ShowGrid = false;
        // The ??= keeps the state from the first start, so a second start without a stop does not
        // record the already disabled correction as the state to restore.
        _lensCorrectionWasEnabled ??= _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled;
        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled = false;
        // Settings changes reach the frames only after UpdateProcessingTransforms, and Save
        // persists them.
        _videoSource.UpdateProcessingTransforms();
        _videoCaptureSettings.Save();
        _isCalibrating.OnNext(true);
        DoReset = false;
    }
    public void StopCalibration()
    {
        _videoSource.SettingsCommon.DetectArucoFilterSettings.Enabled = false;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCalibrationPoints = false;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCoverage = false;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawMarkers = false;
        _isCalibrating.OnNext(false);
        DoReset = true;
        // Read and cleared before either branch runs, so the next start records a fresh state.
        bool? lensCorrectionWasEnabled = _lensCorrectionWasEnabled;
        _lensCorrectionWasEnabled = null;

        // Apply the pending calibration result (if any).
        if (_lastCalibrationResult != null)
        {
            // Intrinsics (3x3 -> double[9])
            var cam = _lastCalibrationResult.Value.Value.CameraMatrix;
            var camM = new global::Emgu.CV.Matrix<double>(cam.Rows, cam.Cols);
            cam.CopyTo(camM);
            // Enumerating a two-dimensional array yields its elements row by row, so the flat
            // array is in row-major order.
            var camArr = camM.Data.Cast<double>().ToArray();

            // Distortion (1x5 -> double[5])
            var dist = _lastCalibrationResult.Value.Value.DistCoeffs;
            var distM = new global::Emgu.CV.Matrix<double>(dist.Rows, dist.Cols);
            dist.CopyTo(distM);
            var distArr = distM.Data.Cast<double>().ToArray();

            _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.CameraMatrix = camArr;
            _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.DistortionCoefficients = distArr;
            _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.CalibrationDate = DateTime.UtcNow;
            // Correction is enabled here whatever state was saved at start, because a new result
            // is being applied.
            _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled = true;

            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();

            // Clear pending result after applying.
            _lastCalibrationResult?.Dispose();
            _lastCalibrationResult = null;
        }
        else
        {
            // Even without a result, the detection filters switched off above still need applying
            // and saving, and the lens correction that the start turned off is set back.
            if (lensCorrectionWasEnabled is bool wasEnabled)
            {
                _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled = wasEnabled;
            }
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }
}
