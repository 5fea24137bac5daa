/*
 * Runs ArUco marker detection as two passes. A camera-calibration pass analyzes the source
 * texture, and a Direct2D pass draws the detected markers from the source into the destination.
 * Each SetInputOutput call disposes and rebuilds both passes for the new textures. The calibration
 * helper is reused while the source size stays the same. Calibration settings come from the
 * processing state model, or the ChArUco default when there is none. Parameter changes are
 * forwarded to the current drawing pass and copied into each new one.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using ImageFormat = MelraLin.Video.Core.ImageFormat;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed partial class DetectAruco : IEffectSimple
{
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private readonly IShaderCompiler _shaderCompiler;
    private readonly IVideoFilterProcessingStateModel _videoFilterProcessingStateModel;
    
    private readonly Lock _syncRoot = new();
    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;
    private CameraCalibration _cameraCalibration;
    private DrawArucoD2D _drawD2D;
    private bool _isDisposed;
    
    // allow dynamic parameter updates
    private VideoDetectArucoFilter _parameters;
    
    private CalibrationHelper _calibrationHelper;

    public DetectAruco(
        Ref<DeviceWithPools> deviceWithPools,
        IShaderCompiler shaderCompiler,
        IVideoFilterProcessingStateModel videoFilterProcessingStateModel)
    {
        ArgumentNullException.ThrowIfNull(shaderCompiler);
        _deviceWithPools = deviceWithPools;
        _shaderCompiler = shaderCompiler;
        _videoFilterProcessingStateModel = videoFilterProcessingStateModel;
        
        _inputFormat = new ImageFormat(ImagePixelFormatEnum.RGBA8888, ColorRange.Full, ColorSpace.Bt709);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.RGBA8888, ColorRange.Full, ColorSpace.Bt709);
    }

    public RawColor4? RenderBackground { get; }
    public IEffectTexture? Output { get; private set; }

    public VideoDetectArucoFilter Parameters
    {
        get => _parameters;
        set
        {
            _parameters = value;
            if (_drawD2D != null)
                _drawD2D.Parameters = value;
        }
    }
    
    public IEffectPass[] Passes { get; private set; }

    public Size GetOutputSize(Size inputSize)
        => inputSize;
    
    public ImageFormat InputFormat => _inputFormat;
    public ImageFormat OutputFormat => _outputFormat;
    
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        using var scope = _syncRoot.EnterScope();
        var calibrationConfig = _videoFilterProcessingStateModel?.CalibrationConfig
                                ?? CalibrationConfig.CharucoDefault;

        // Recreate helper if size changed
        var size = new System.Drawing.Size(srcTexture.Size.Width, srcTexture.Size.Height);
        // The helper is rebuilt only when the size changes, so a different calibration config at
        // the same size keeps the existing helper.
        if (_calibrationHelper == null || !_calibrationHelper.Size.Equals(size))
        {
            _calibrationHelper = new CalibrationHelper(size, calibrationConfig);
        }
        
        // The previous calibration and drawing passes are disposed on every call before their
        // replacements are built.
        _cameraCalibration?.Dispose();
        _cameraCalibration = new CameraCalibration(
            _deviceWithPools.Share(),
            srcTexture,
            _shaderCompiler,
            _calibrationHelper,
            calibrationConfig,
            _videoFilterProcessingStateModel?.CameraCalibrationModel);
        
        _drawD2D?.Dispose();
        // The marker getter reads the _cameraCalibration field each time it runs, so it follows
        // the instance currently held rather than one captured here.
        _drawD2D = new DrawArucoD2D(
            DeviceWithPoolsExtensions.ShareDevice(_deviceWithPools),
            srcTexture,
            dstTexture,
            () => _cameraCalibration.Arucos);

        _drawD2D.Parameters = _parameters;
        
        // Calibration comes before drawing because the drawing pass reads the markers the
        // calibration pass produces.
        Passes = [_cameraCalibration, _drawD2D];

        var pixelFormat = srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.RGBA16161616F
            : ImagePixelFormatEnum.RGBA8888;
        
        _inputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
        _outputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);

        Output = dstTexture;
    }

    public void Dispose()
    {
        using Lock.Scope _ = _syncRoot.EnterScope();
        // Disposal runs under the same lock as SetInputOutput, so the two cannot interleave, and
        // repeated calls return early.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _drawD2D?.Dispose();
            _cameraCalibration?.Dispose();
        }
        finally
        {
            // The shared device reference is released in finally, even if disposing a pass throws.
            _deviceWithPools.Dispose();
            _isDisposed = true;
        }
    }
}
