/*
 * Acts as a pass-through effect pass: the input texture is also its output, while each rendered
 * frame is used to calibrate the camera. Every Render copies the input texture to a GRAY8 CPU
 * image and detects markers through the shared CalibrationHelper. When enough markers are found,
 * the frame is scored against a copy of the marker state. A new calibration runs only when
 * coverage grows past the configured threshold, and a result whose reprojection error regresses
 * too far is dropped. Results are published through Arucos and the optional model.
 */
using System;
using MelraLin.Video.Filtering.DirectX;
using Nito.Collections;
using SharpDX.Direct3D11;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Core;
using SharpDX.Mathematics.Interop;
using Size = MelraLin.Utils.Types.Size;
using TelnoRen.Utilities.Ref;
using Emgu.CV;

namespace MelraLin.Video.Filtering.CV;

public sealed class CameraCalibration : IEffectPassCustom
{
    private readonly CalibrationHelper _calibrationHelper;
    private readonly CalibrationConfig _calibrationConfig;
    private readonly GpuCopyBackGray _copyBackGray;
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private readonly IEffectTexture _inputTexture;
    private readonly ICameraCalibrationModel? _processingStateModel;
    private bool _isDisposed;
    /// <summary>
    /// Owned reference to the latest accepted calibration, disposed when a newer one replaces it.
    /// </summary>
    private Ref<CameraIntrinsicsCalibrationResult>? _lastCalibration;

    public CameraCalibration(
        Ref<DeviceWithPools> deviceWithPools,
        IEffectTexture inputTexture,
        IShaderCompiler shaderCompiler,
        CalibrationHelper calibrationHelper,
        CalibrationConfig calibrationConfig,
        ICameraCalibrationModel? processingStateModel = null)
    {
        ArgumentNullException.ThrowIfNull(inputTexture);
        ArgumentNullException.ThrowIfNull(shaderCompiler);
        ArgumentNullException.ThrowIfNull(calibrationHelper);

        _deviceWithPools = deviceWithPools;
        _inputTexture = inputTexture;
        _processingStateModel = processingStateModel;
        _calibrationHelper = calibrationHelper;
        _calibrationConfig = calibrationConfig;
        Output = inputTexture;
        // The copy-back reads the input as GBGR2 in full range BT709 at the input size and writes
        // a GRAY8 image of the same size for marker detection.
        var workingMedia = ImageMediaType.Cache.CreateCached(
            new ImageFormat(
                ImagePixelFormatEnum.GBGR2,
                MotionCatalyst.DomainModel.Video.ColorRange.Full,
                MotionCatalyst.DomainModel.Video.ColorSpace.BT709),
            new Size(inputTexture.Size.Width, inputTexture.Size.Height));

        _copyBackGray = new(
            _deviceWithPools.Share(), workingMedia,
            workingMedia.ImageFormat with { PixelFormat = ImagePixelFormatEnum.GRAY8 },
            shaderCompiler);
    }

    public DetectedArucos? Arucos { get; private set; }
    public RawColor4? RenderBackground => null;
    public IEffectTexture Output { get; }
    public IEffectTexture InputTexture => _inputTexture;

    /// <summary>
    /// A reset request from the model clears the collected state before this frame is processed,
    /// and the previous Arucos is disposed before it is replaced.
    /// </summary>
    public void Render(DeviceContext deviceContext)
    {
        if (_processingStateModel?.DoReset == true)
        {
            _calibrationHelper.ResetState();
        }

        var arucos = TryCameraCalibration(deviceContext);
        Arucos?.Dispose();
        Arucos = new(arucos, _calibrationHelper.MarkerState.CalibrationState, _lastCalibration);
        _processingStateModel?.ReportCalibrationState(Arucos);
    }

    private IMarkersCurrentFrame TryCameraCalibration(DeviceContext deviceContext)
    {
        using var frame = ConvertToGrayFrame(deviceContext);
        var currentFrameMarkers = _calibrationHelper.DetectMarkers(frame);
        if (!EnoughMarkersDetected(currentFrameMarkers))
        {
            return currentFrameMarkers;
        }

        // Works on a deep copy, so a frame rejected by UpdateState or a rejected calibration
        // leaves the helper's state unchanged.
        var markersState = _calibrationHelper.MarkerState.DeepCopy();
        if (!_calibrationHelper.UpdateState(currentFrameMarkers, markersState))
        {
            markersState.Dispose();
            return currentFrameMarkers;
        }

        // With no previous calibration this is 0, and the regression check below is skipped in
        // that case.
        var previousReprojection = _lastCalibration?.Value.ReprojectionError ?? 0;
        // Coverage is compared with the value the previous frame reported through Arucos.
        if (CoverageIncreasedAndAboveThreshold(
            markersState.CalibrationState.Coverage, Arucos?.CalibrationState.Coverage ?? 0,
            _calibrationConfig.CalibrationCoverageThreshold))
        {
            var prevCalibration = _lastCalibration;

            var calibrationResult = _calibrationHelper.DoCalibration(markersState);
            // The old-to-new error ratio falls when the new error grows: 0.5 before and 0.8 now
            // gives 0.625, which is rejected with a threshold of 0.9.
            if (prevCalibration.HasValue &&
                previousReprojection / calibrationResult.ReprojectionError < _calibrationConfig.RegressionThreshold)
            {
                calibrationResult.Dispose();
                markersState.Dispose();
                return currentFrameMarkers;
            }

            _lastCalibration = calibrationResult.Own();
            prevCalibration?.Dispose();
        }

        // Reached both after a new calibration and when coverage did not grow, so the updated
        // state is kept either way, along with the latest accepted camera matrix.
        _calibrationHelper.PersistState(_lastCalibration, markersState);
        return currentFrameMarkers;
    }

    /// <summary>
    /// Compares the number of detected markers with the expected count scaled by
    /// MinDetectionPercentage as a fraction; 24 expected markers with 0.5 need at least 12.
    /// </summary>
    private bool EnoughMarkersDetected(IMarkersCurrentFrame currentFrameMarkers)
    {
        var detectedMarkers = currentFrameMarkers.MarkerIDs.Size;
        var expectedNumberOfMarkers = _calibrationConfig.ArucoBoardConfig.GetNumberOfMarkers();
        return detectedMarkers >= expectedNumberOfMarkers * _calibrationConfig.MinDetectionPercentage;
    }

    private static bool CoverageIncreasedAndAboveThreshold(double newCoverage, double previousCoverage,
        double minCoverageToRunCalibration)
        => newCoverage > previousCoverage && 
           newCoverage > minCoverageToRunCalibration;

    /// <summary>
    /// Locks the context that was passed in, even after switching; a deferred context is flushed
    /// and the copy runs on the device's immediate context instead.
    /// </summary>
    private Ref<NativeImage> ConvertToGrayFrame(DeviceContext deviceContext)
    {
        Ref<NativeImage> grayFrame;
        lock (deviceContext)
        {
            if (deviceContext.TypeInfo == DeviceContextType.Deferred)
            {
                deviceContext.Flush();
                deviceContext = _deviceWithPools.Value.Device.ImmediateContext;
            }

            grayFrame = _copyBackGray.Copy(deviceContext, InputTexture);
        }

        return grayFrame;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            Arucos?.Dispose();
            _lastCalibration?.Dispose();
            _copyBackGray.Dispose();
        }
        finally
        {
            // Released in finally so the shared device reference is let go even if another Dispose
            // throws.
            _deviceWithPools.Dispose();
            _isDisposed = true;
        }
    }
}
