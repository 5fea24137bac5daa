/*
 * Wraps Emgu CV's ArUco and ChArUco calibration steps around a single board, dictionary and
 * detector setup taken from the config. A caller passes a GRAY8 frame to DetectMarkers and hands
 * the detected markers, together with a marker state, to UpdateState. UpdateState filters the
 * frame by pose and distance before adding it to that state. The caller then runs DoCalibration on
 * the state and calls PersistState to adopt both the state and the new camera matrix. The camera
 * matrix starts as a rough guess, is replaced by each persisted calibration, and feeds the pose
 * estimate used to score frames.
 */
using Emgu.CV;
using Emgu.CV.Aruco;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;
using System;
using System.Drawing;
using UnitsNet.Units;

namespace MelraLin.Video.Filtering.CV;

public sealed class CalibrationHelper
{
    /// <summary>
    /// Board lengths are converted to this unit before the board is built, so the board geometry
    /// handed to OpenCV is in meters.
    /// </summary>
    public const LengthUnit CalibrationUnit = LengthUnit.Meter;

    /// <summary>
    /// Iteration cap for the calibration solver; with double.Epsilon as the accuracy target, the
    /// iteration count is the limit that ends the solve in practice.
    /// </summary>
    private const int MaxNumOfIterations = 30;

    private readonly IBoard _arucoBoard;
    /// <summary>
    /// Used by the frame quality pose estimate and overwritten in place by PersistState whenever a
    /// calibration is supplied.
    /// </summary>
    private readonly Mat _cameraMatrix;
    private readonly CalibrationConfig _config;
    private readonly DetectorParameters _detectorParameters;
    private readonly Dictionary _dict;
    private readonly FrameQuality _frameQuality;
    private bool _isDisposed;

    public CalibrationHelper(Size size, CalibrationConfig config)
    {
        _cameraMatrix = CreateGuesstimateMatrix(size);
        _frameQuality = new();
        _detectorParameters = DetectorParameters.GetDefault();
        _config = config;

        // Sub-pixel refinement gives more precise marker corners, which the calibration is built
        // from.
        _detectorParameters.CornerRefinementMethod = DetectorParameters.RefinementMethod.Subpix;
        _detectorParameters.MarkerBorderBits = config.ArucoBoardConfig.MarkerBorderBits;
        _dict = new Dictionary(config.ArucoBoardConfig.DictionaryName);
        // The dictionary must already exist here, because both board types are built from _dict.
        _arucoBoard = GetBoardType(config);
        Size = size;
        MarkerState = new(size, config);
    }

    /// <summary>
    /// Builds an identity 3x3 double matrix with a focal length of 1500 pixels on both axes and the
    /// principal point at the image center; for a 1920x1080 frame, cx is 960 and cy is 540.
    /// </summary>
    private static Mat CreateGuesstimateMatrix(Size size)
    {
        var cameraMatrix = Mat.Eye(3, 3, DepthType.Cv64F, 1);
        cameraMatrix.SetValue(0, 0, 1500);
        cameraMatrix.SetValue(1, 1, 1500);
        cameraMatrix.SetValue(0, 2, size.Width / 2f);
        cameraMatrix.SetValue(1, 2, size.Height / 2f);
        return cameraMatrix;
    }

    /// <summary>
    /// Maps the configured board type to a grid board or a ChArUco board in meters; for the ChArUco
    /// board, the two configured lengths fill the square-length and marker-length arguments in that
    /// order, and any other enum value throws.
    /// </summary>
    private IBoard GetBoardType(CalibrationConfig config) => config.ArucoBoardConfig.BoardType switch
    {
        BoardTypeEnum.Aruco => new GridBoard(
            config.ArucoBoardConfig.MarkersX,
            config.ArucoBoardConfig.MarkersY,
            (float)config.ArucoBoardConfig
                .MarkersLength.ToUnit(CalibrationUnit).Value,
            (float)config.ArucoBoardConfig
                .MarkersSeparation.ToUnit(CalibrationUnit).Value,
            _dict),

        BoardTypeEnum.Charuco => new CharucoBoard(
            config.ArucoBoardConfig.MarkersX,
            config.ArucoBoardConfig.MarkersY,
            (float)config.ArucoBoardConfig.MarkersLength
                .ToUnit(CalibrationUnit).Value,
            (float)config.ArucoBoardConfig
                .MarkersSeparation.ToUnit(CalibrationUnit).Value,
            _dict),
        _ => throw new ArgumentOutOfRangeException()
    };

    public Size Size { get; }

    public MarkerCalibrationState MarkerState { get; private set; }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The flag is set in finally so that a second call returns early even if one of these
        // Dispose calls throws.
        try
        {
            _cameraMatrix.Dispose();
            _frameQuality.Dispose();
            _dict.Dispose();
            MarkerState.Dispose();
            (_arucoBoard as IDisposable)?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Calibrates from every frame collected in the given state, using marker corners for a grid
    /// board or interpolated ChArUco corners otherwise, with tangential distortion fixed at zero.
    /// The two new Mats receive the camera matrix and distortion coefficients and are owned by the
    /// returned result, whose reprojection error is the value OpenCV returns.
    /// </summary>
    public CameraIntrinsicsCalibrationResult DoCalibration(
        MarkerCalibrationState markerCalibrationState)
    {
        var arucoCalibrationResult = new Mat();
        var coefficientsDistCoeffs = new Mat();
        var calibrationRes = _config.ArucoBoardConfig.BoardType switch
        {
            BoardTypeEnum.Aruco => ArucoInvoke.CalibrateCameraAruco(
                markerCalibrationState.AllCorners,
                markerCalibrationState.AllIds,
                markerCalibrationState.MarkerCounterPerFrame,
                _arucoBoard,
                Size,
                arucoCalibrationResult,
                coefficientsDistCoeffs,
                null,
                null,
                Emgu.CV.CvEnum.CalibType.ZeroTangentDist | Emgu.CV.CvEnum.CalibType.UseQR,
                new MCvTermCriteria(MaxNumOfIterations, double.Epsilon)),
            BoardTypeEnum.Charuco => ArucoInvoke.CalibrateCameraCharuco(
                markerCalibrationState.AllCornersCharuco,
                markerCalibrationState.AllIdsCharuco,
                (CharucoBoard)_arucoBoard,
                Size,
                arucoCalibrationResult,
                coefficientsDistCoeffs,
                null,
                null,
                Emgu.CV.CvEnum.CalibType.ZeroTangentDist | Emgu.CV.CvEnum.CalibType.UseQR,
                new MCvTermCriteria(MaxNumOfIterations, double.Epsilon)),
            _ => throw new ArgumentOutOfRangeException()
        };

        return new(calibrationRes, arucoCalibrationResult, coefficientsDistCoeffs);
    }

    public void ResetState() => MarkerState.Reset();

    /// <summary>
    /// Takes ownership of newState and disposes the state it replaces; when a calibration is given,
    /// its camera matrix is copied into the matrix used to score later frames, so pose checks use
    /// the calibrated intrinsics.
    /// </summary>
    public void PersistState(Ref<CameraIntrinsicsCalibrationResult>? calibrationResult,
        MarkerCalibrationState newState)
    {
        if (calibrationResult.HasValue)
        {
            calibrationResult.Value.Value.CameraMatrix.CopyTo(_cameraMatrix);
        }

        MarkerState.Dispose();
        MarkerState = newState;
    }

    private MarkersCurrentFrameAruco DetectAruco(Mat matGray)
    {
        var currentFrameMarkers = new MarkersCurrentFrameAruco();
        ArucoInvoke.DetectMarkers(matGray, _dict, currentFrameMarkers.MarkerCorners, currentFrameMarkers.MarkerIDs, _detectorParameters,
            currentFrameMarkers.RejectedMarkers);


        // At least marker is detected
        if (currentFrameMarkers.MarkerIDs.Size <= 0)
        {
            return currentFrameMarkers;
        }

        // Tries to recover rejected candidates from the board layout, passing no camera matrix or
        // distortion; 10 is the minimum reprojection distance, 3 the error correction rate, and
        // all corner orders are checked.
        ArucoInvoke.RefineDetectedMarkers(matGray, _arucoBoard, currentFrameMarkers.MarkerCorners, currentFrameMarkers.MarkerIDs,
            currentFrameMarkers.RejectedMarkers, null, null, 10, 3, true, null, _detectorParameters);
        return currentFrameMarkers;
    }

    private MarkersCurrentFrameCharuco DetectCharuco(Mat matGray)
    {
        var currentFrameMarkers = new MarkersCurrentFrameCharuco();
        ArucoInvoke.DetectMarkers(matGray, _dict, currentFrameMarkers.MarkerCorners, currentFrameMarkers.MarkerIDs,
            _detectorParameters, currentFrameMarkers.MarkerRejected);

        // At least marker is detected
        if (currentFrameMarkers.MarkerIDs.Size <= 0)
        {
            return currentFrameMarkers;
        }

        ArucoInvoke.RefineDetectedMarkers(matGray, _arucoBoard, currentFrameMarkers.MarkerCorners, currentFrameMarkers.MarkerIDs,
            currentFrameMarkers.MarkerRejected, null, null, 10, 3, true, null, _detectorParameters);

        // ChArUco corners are interpolated from the refined markers; these are the points
        // DoCalibration uses for this board type.
        ArucoInvoke.InterpolateCornersCharuco(currentFrameMarkers.MarkerCorners, currentFrameMarkers.MarkerIDs, matGray,
            (CharucoBoard)_arucoBoard, currentFrameMarkers.CharucoCorners, currentFrameMarkers.CharucoIDS);
        return currentFrameMarkers;
    }

    /// <summary>
    /// Takes ownership of the image reference and releases it on return. The frame must be GRAY8;
    /// its first plane is wrapped as an 8-bit single-channel Mat using that plane's line size as
    /// the stride, and the Mat is disposed on return.
    /// </summary>
    public IMarkersCurrentFrame DetectMarkers(Ref<NativeImage> imageGrayRef)
    {
        using var _ = imageGrayRef;
        var frame = imageGrayRef.Value;
        if (frame.MediaType.ImageFormat.PixelFormat != ImagePixelFormatEnum.GRAY8)
        {
            throw new ArgumentException("Input frame pixel format must be GRAY8", nameof(imageGrayRef));
        }

        using var matGray = new Mat(new Size(frame.Size.Size.Width, frame.Size.Size.Height), DepthType.Cv8U, 1,
            frame[0],
            frame.GetLineSize(0));

        return _config.ArucoBoardConfig.BoardType switch
        {
            BoardTypeEnum.Aruco => DetectAruco(matGray),
            BoardTypeEnum.Charuco => DetectCharuco(matGray),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Returns false without updating markerState when no frame quality can be computed, when yaw
    /// or pitch exceeds 45 degrees in either direction (a yaw of -50 is rejected), or when the
    /// camera distance in meters falls outside the configured minimum and maximum. Otherwise it
    /// returns the result of adding the frame to markerState.
    /// </summary>
    public bool UpdateState(IMarkersCurrentFrame markersCurrentFrame, MarkerCalibrationState markerState)
    {
        var frameQuality =
            _frameQuality.Calculate(_arucoBoard, markersCurrentFrame, _cameraMatrix);
        if (frameQuality == null)
        {
            return false;
        }

        if (Math.Abs(frameQuality.Yaw.Degrees) > 45 || Math.Abs(frameQuality.Pitch.Degrees) > 45)
        {
            return false;
        }

        if (Math.Abs(frameQuality.Distance.Meters) < _config.MinCameraDistance ||
            Math.Abs(frameQuality.Distance.Meters) > _config.MaxCameraDistance)
        {
            return false;
        }

        var updated = markerState.Update(
            markersCurrentFrame,
            frameQuality,
            _config.ArucoBoardConfig.BoardType);
        return updated;
    }
}
