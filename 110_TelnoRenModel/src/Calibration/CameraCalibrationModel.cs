/*
 * Drives one video source through an intrinsic lens calibration. StartCalibration turns on marker
 * detection with its coverage and point overlays and turns lens correction off.
 * ReportCalibrationState takes each detection result and pushes its coverage and reprojection
 * error to observers. StopCalibration turns detection off, then either writes the last held
 * calibration into the lens correction settings and enables it, or, with no result, sets back the
 * lens correction state saved at start. Each settings change is applied with
 * UpdateProcessingTransforms and then persisted with Save; the held result and the saved lens
 * state link the three calls.
 */
using System.Reactive.Subjects;

using MelraLin.Collect.Core.Video;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX;

using MotionCatalyst.Settings.Video;

using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Calibration;

/// <summary>
/// A <see cref="ICameraCalibrationModel"/> implementation
/// </summary>
public sealed class CameraCalibrationModel : ICameraCalibrationModel
{
    private readonly VideoSource _videoSource;
    private readonly VideoCaptureSettings _videoCaptureSettings;
    /// <summary>
    /// Holds the result from the latest report; each report disposes it before replacing it, and a
    /// report without a result leaves this null, so a stop after it takes the no-result path.
    /// </summary>
    private Ref<CameraIntrinsicsCalibrationResult>? _lastCalibrationResult = null;

    /// <summary>
    /// Behavior subjects replay their latest value to new subscribers, so a late observer sees the
    /// current error, coverage and calibrating flag at once; they start as null, 0 and false.
    /// </summary>
    private readonly BehaviorSubject<double?> _currentCalibrationReprojectionError = new BehaviorSubject<double?>(default);
    private readonly BehaviorSubject<double> _currentCoverage = new BehaviorSubject<double>(default);
    private readonly BehaviorSubject<bool> _isCalibrating = new BehaviorSubject<bool>(false);

    /// <summary>
    /// The lens correction state before StartCalibration turned it off; null when no calibration
    /// was started since the last stop.
    /// </summary>
    private bool? _lensCorrectionWasEnabled;

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraCalibrationModel"/> class.
    /// </summary>
    public CameraCalibrationModel(
        VideoSource videoSource,
        VideoCaptureSettings videoCaptureSettings)
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        _videoSource = videoSource;
        _videoCaptureSettings = videoCaptureSettings;
    }

    /// <inheritdoc/>
    public IObservable<double?> CurrentCalibrationReprojectionError =>
        _currentCalibrationReprojectionError;

    /// <inheritdoc/>
    public IObservable<double> CurrentCoverage =>
        _currentCoverage;

    /// <inheritdoc/>
    public bool DoReset { get; private set; } = false;

    /// <inheritdoc/>
    public IObservable<bool> IsCalibrating =>
        _isCalibrating;

    /// <inheritdoc/>
    public void Dispose()
    {
        // Once the subjects are disposed they end their streams and reject new values, so nothing
        // should be reported, started or stopped after this.
        _currentCoverage.Dispose();
        _currentCalibrationReprojectionError.Dispose();
        _isCalibrating.Dispose();
    }

    /// <inheritdoc/>
    public void ReportCalibrationState(DetectedArucos detectedArucos)
    {
        _lastCalibrationResult?.Dispose();
        _lastCalibrationResult = detectedArucos.CalibrationResult?.TryShare();

        // The error is pushed only when a result exists, so observers keep the previous error
        // through reports without one, while coverage is pushed on every report.
        if (detectedArucos.CalibrationResult is not null)
        {
            _currentCalibrationReprojectionError.OnNext(detectedArucos.CalibrationResult.Value.Value.ReprojectionError);
        }

        _currentCoverage.OnNext(detectedArucos.CalibrationState.Coverage);
    }

    /// <inheritdoc/>
    public void StartCalibration()
    {
        _videoSource.SettingsCommon.DetectArucoFilterSettings.Enabled = true;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCoverage = true;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCalibrationPoints = true;

        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.ShowGrid = false;
        // The ??= records the state only on the first start after a stop; a second start would
        // otherwise read the false set on the next line and lose the original value.
        _lensCorrectionWasEnabled ??= _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled;
        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled = false;

        _videoSource.UpdateProcessingTransforms();
        _videoCaptureSettings.Save();

        _isCalibrating.OnNext(true);
        DoReset = false;
    }

    /// <inheritdoc/>
    public void StopCalibration()
    {
        _videoSource.SettingsCommon.DetectArucoFilterSettings.Enabled = false;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCalibrationPoints = false;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawCoverage = false;
        _videoSource.SettingsCommon.DetectArucoFilterSettings.DrawMarkers = false;

        _isCalibrating.OnNext(false);
        DoReset = true;
        // Read and cleared before branching so both paths leave no saved state behind and the next
        // start records afresh.
        bool? lensCorrectionWasEnabled = _lensCorrectionWasEnabled;
        _lensCorrectionWasEnabled = null;

        // With no result, detection is switched off and the lens correction that the start turned
        // off is set back; a stop without a start leaves it as it is.
        if (_lastCalibrationResult is null)
        {
            if (lensCorrectionWasEnabled is bool wasEnabled)
            {
                _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled = wasEnabled;
            }
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
            return;
        }

        var cm = _lastCalibrationResult.Value.Value.CameraMatrix;
        var cameraMatrix = new Emgu.CV.Matrix<double>(cm.Rows, cm.Cols);
        cm.CopyTo(cameraMatrix);
        // Data is a two-dimensional array and Cast walks it row by row, so a 3x3 camera matrix
        // becomes nine values, first row first.
        var cameraMatrixData = cameraMatrix.Data.Cast<double>().ToArray();

        var dc = _lastCalibrationResult.Value.Value.DistCoeffs;
        var distortionCoefficients = new Emgu.CV.Matrix<double>(dc.Rows, dc.Cols);
        dc.CopyTo(distortionCoefficients);
        var distortionCoefficientsData = distortionCoefficients.Data.Cast<double>().ToArray();

        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.CameraMatrix = cameraMatrixData;
        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.DistortionCoefficients = distortionCoefficientsData;
        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.CalibrationDate = DateTime.UtcNow;
        // With a result, lens correction is switched on whatever state was saved at start.
        _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled = true;

        _videoSource.UpdateProcessingTransforms();
        _videoCaptureSettings.Save();

        // Releasing and clearing the result means a second stop without a new report takes the
        // no-result path.
        _lastCalibrationResult?.Dispose();
        _lastCalibrationResult = default;
    }
}
