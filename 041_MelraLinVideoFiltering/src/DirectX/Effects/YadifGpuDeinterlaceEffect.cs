using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Effects;
using MotionCatalyst.Logging;
using Sentry;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Installation;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// GPU DirectX YADIF deinterlace effect.
///
/// The previous and current frames are kept in persistent GPU textures.
///
/// Output modes:
///   Yadif10 — 1 output per input frame. Render once after SetInputOutput.
///   Yadif20 — 2 outputs per input frame (one per field). Call RenderOutputFrame twice per input.
///
/// Buffer lifecycle (per input frame):
///   SetInputOutput → configure prev + cur + new inputs for the shader (no immediate GPU copies)
///   RenderOutputFrame(0) → first render
///   RenderOutputFrame(1) → second render (Yadif20 only)
///   After all outputs for a frame are rendered, GPU copies execute: prev=cur, cur=new input.
///
/// GPU copies are deferred until all outputs for a frame are rendered,
/// so the shader always reads valid data from the correct buffers.
/// </summary>
internal sealed class YadifGpuDeinterlaceEffect :
    IEffectSimple,
    IFrameMultiplierEffect,
    IEffectProcessor,
    IEffectInputOutput
{
    Ref<Device> _device;
    IShaderCompiler _shaderCompiler;

    private VideoDeinterlaceOutputModeEnum _outputMode = VideoDeinterlaceOutputModeEnum.Yadif10;
    private VideoDeinterlaceQualityModeEnum _qualityMode;
    private YadifEffectBase? _activeEffect;

    // Persistent GPU-side frame buffers: prev and cur
    private Texture2D? _prevFrameTex;
    private Texture2D? _curFrameTex;
    private ShaderResourceView? _prevFrameSrv;
    private ShaderResourceView? _curFrameSrv;
    private EffectTextureWrapper? _prevWrapper;
    private EffectTextureWrapper? _curWrapper;

    // Reusable output UAV
    private UnorderedAccessView? _outputUav;

    // FrameBufferCopyPass — runs LAST (after YADIF) to ensure copy happens
    // after shader reads existing prev/cur data.
    private readonly FrameBufferCopyPass _copyPass;

    private readonly Lock _syncRoot = new();
    private int _bufferedFrameCount;
    private bool _isDisposed = false;

    private YadifFieldOrder _fieldOrder;

    // Frame-driven field order override
    private InterlaceOptions _frameInterlaceOptions;

    // Frame dimensions
    private uint _width;
    private uint _height;

    // Input texture of the current frame
    private IEffectTexture? _currentInputTexture;

    // Deferred init: input captured during warmup to be used during first RenderOutputFrame
    private IEffectTexture? _deferredInitSource;

    // External temporal context (for frame-driven integration)
    private IEffectTexture? _externalPrevTexture;
    private IEffectTexture? _externalNextTexture;
    private bool _hasExternalTemporalContext;

    // Track which outputs have been rendered for each frame (bitmask: bit 0 = first output, bit 1 = second output)
    // Only do the GPU copy when ALL outputs are done.
    private byte _renderedOutputsMask;

    public YadifGpuDeinterlaceEffect(Ref<Device> device, IShaderCompiler shaderCompiler)
    {
        _device = device;
        _shaderCompiler = shaderCompiler;
        _copyPass = new FrameBufferCopyPass(_device);

        RecreateYadifEffect();
    }

    public VideoDeinterlaceOutputModeEnum OutputMode
    {
        get => _outputMode;
        set
        {
            if (_outputMode == value)
                return;

            _outputMode = value;
            RecreateYadifEffect();
        }
    }

    public VideoDeinterlaceQualityModeEnum QualityMode
    {
        get => _qualityMode;
        set
        {
            if (_qualityMode == value)
                return;

            _qualityMode = value;
            RecreateYadifEffect();
        }
    }

    public YadifFieldOrder FieldOrder
    {
        get => _fieldOrder;
        set => _fieldOrder = value;
    }

    public int OutputFrameCount => _outputMode switch
    {
        VideoDeinterlaceOutputModeEnum.Yadif10 => 1,
        VideoDeinterlaceOutputModeEnum.Yadif20 => 2,
        _ => 1
    };

    /// <summary>
    /// Yadif10 needs only the seeded prev/cur. Yadif20 needs a second real frame unless neighbours
    /// come from the caller.
    /// </summary>
    public bool CanOutput
    {
        get => _outputMode switch
        {
            VideoDeinterlaceOutputModeEnum.Yadif10 => _bufferedFrameCount >= 1,
            // Yadif20 requires 2 frames of history
            // OR external temporal context (frame-driven with single-frame history)
            VideoDeinterlaceOutputModeEnum.Yadif20 => _bufferedFrameCount >= 2 || _hasExternalTemporalContext,
            _ => _bufferedFrameCount >= 1
        };
    }

    /// <summary>
    /// Sets the current frame's interlace metadata for frame-driven field order override.
    /// </summary>
    public void SetFrameMetadata(InterlaceOptions options) => _frameInterlaceOptions = options;

    public void ResetFrameBuffer()
    {
        using Lock.Scope _ = _syncRoot.EnterScope();

        _bufferedFrameCount = 0;
        _deferredInitSource = null;
        _hasExternalTemporalContext = false;
        _externalPrevTexture = null;
        _externalNextTexture = null;
        // Persistent GPU textures are kept. Only the counters and references are cleared, so the
        // next frame re-seeds prev and cur.
        _renderedOutputsMask = 0;
    }

    /// <summary>
    /// Sets temporal context for frame-driven integration.
    /// This provides prev/next texture references so YADIF can operate in single-frame-per-call mode.
    /// </summary>
    public void SetTemporalContext(IEffectTexture? prevTexture, IEffectTexture? nextTexture)
    {
        using Lock.Scope _ = _syncRoot.EnterScope();

        _externalPrevTexture = prevTexture;
        _externalNextTexture = nextTexture;
        // Context counts as present when either neighbour is given. A missing side falls back to
        // the current input below.
        _hasExternalTemporalContext = prevTexture != null || nextTexture != null;

        if (_currentInputTexture != null && _hasExternalTemporalContext)
        {
            var prev = _externalPrevTexture ?? _currentInputTexture;
            var cur = _currentInputTexture;
            var next = _externalNextTexture ?? _currentInputTexture;

            _activeEffect!.SetInput(prev, cur, next);
            // Setting the count to 2 makes CanOutput true in either mode. It also skips the
            // deferred-init branch in RenderOutputFrame while external context is present.
            _bufferedFrameCount = 2; // Treat as having history for Yadif20
            Log.Video.Debug($"YadifGpuDeinterlaceEffect: External temporal context applied");
        }
    }

    #region IEffectSimple

    public Size GetOutputSize(Size inputSize) => inputSize;

    #endregion

    #region IEffectProcessor

    private MelraLin.Video.Core.ImageFormat _inputFormat = new MelraLin.Video.Core.ImageFormat(
        MelraLin.Video.Core.ImagePixelFormatEnum.NV12_Limited,
        MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Limited,
        MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.BT709);

    private MelraLin.Video.Core.ImageFormat _outputFormat = new MelraLin.Video.Core.ImageFormat(
        MelraLin.Video.Core.ImagePixelFormatEnum.NV12_Limited,
        MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Limited,
        MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.BT709);

    public MelraLin.Video.Core.ImageFormat InputFormat => _inputFormat;

    public MelraLin.Video.Core.ImageFormat OutputFormat => _outputFormat;

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        using Lock.Scope _ = _syncRoot.EnterScope();

        // A 16-bit float texture is treated as P010 input, and every other format as NV12. Output
        // always matches input.
        var pixelFormat = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float
            ? MelraLin.Video.Core.ImagePixelFormatEnum.P010_Limited
            : MelraLin.Video.Core.ImagePixelFormatEnum.NV12_Limited;

        _inputFormat = new MelraLin.Video.Core.ImageFormat(
            pixelFormat,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Limited,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.BT709);

        _outputFormat = _inputFormat;

        // Ensure persistent frame buffer textures exist
        EnsureFrameBufferTextures(srcTexture);

        _width = (uint)srcTexture.Texture.Description.Width;
        _height = (uint)srcTexture.Texture.Description.Height;
        _currentInputTexture = srcTexture;

        // Reset rendered outputs mask for new frame
        _renderedOutputsMask = 0;

        // Check if external temporal context is available (frame-driven integration)
        if (_hasExternalTemporalContext)
        {
            var prev = _externalPrevTexture ?? srcTexture;
            var cur = srcTexture;
            var next = _externalNextTexture ?? srcTexture;

            _activeEffect!.SetInput(prev, cur, next);
            // The internal prev/cur textures are not updated in this mode, and no copy pass is
            // configured. The caller owns the temporal state.
            _bufferedFrameCount = 2; // Treat as having history for Yadif20
        }
        else if (_bufferedFrameCount == 0)
        {
            // During initialization: first frame ever.
            // Store input for init rendering but DON'T do immediate GPU copies.
            // The deferred init copy happens in RenderOutputFrame.
            _deferredInitSource = srcTexture;
            // prev and cur are still empty at this point. RenderOutputFrame fills them from the
            // deferred source before the first render.
            _activeEffect!.SetInput(_prevWrapper!, _curWrapper!, srcTexture);
        }
        else if (_outputMode == VideoDeinterlaceOutputModeEnum.Yadif20 && _bufferedFrameCount == 1)
        {
            // Secondary warmup: second frame received before any output.
            _activeEffect!.SetInput(_prevWrapper!, _curWrapper!, srcTexture);
            _bufferedFrameCount = 2;
        }
        else
        {
            // Normal operation: configure shader inputs, NO immediate GPU copies.
            // Copies are deferred until all outputs for this frame are rendered.
            _activeEffect!.SetInput(_prevWrapper!, _curWrapper!, srcTexture);
        }

        EnsureOutputUav(dstTexture);
        _activeEffect!.SetOutput(_outputUav!);

        // Configure copy pass to run LAST (after YADIF reads prev/cur).
        // Only if we don't have external temporal context (frame-driven manages its own state)
        if (!_hasExternalTemporalContext)
        {
            // Copy order: cur goes to prev, then the source texture goes to cur. The pass keeps
            // references only to these textures, so srcTexture must remain valid until the final
            // RenderOutputFrame of this frame.
            _copyPass.Configure(_curFrameTex!, _prevFrameTex!, srcTexture.Texture, _curFrameTex!, dstTexture);
        }
        ApplyShaderParameters(0);
    }

    public void RenderOutputFrame(int outputIndex, DeviceContext ctx)
    {
        // Valid indices are 0 to OutputFrameCount - 1, which is 0 only for Yadif10 and 0..1 for
        // Yadif20.
        ArgumentOutOfRangeException.ThrowIfNegative(outputIndex);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(outputIndex, OutputFrameCount);

        using Lock.Scope _ = _syncRoot.EnterScope();

        // Deferred init: SetInputOutput during warmup didn't copy. Do it now on the
        // first RenderOutputFrame call, then transition to normal rendering.
        if (_bufferedFrameCount == 0 && !_hasExternalTemporalContext)
        {
            // Falls back to the current input when no deferred source was stored, so the buffers
            // are always seeded with the frame the caller just passed in.
            var initSource = _deferredInitSource ?? _currentInputTexture;
            if (initSource != null && _prevFrameTex != null && _curFrameTex != null)
            {
                // Both prev and cur are filled with the first frame, so the shader never reads an
                // uninitialised texture. On the first output, all three shader inputs hold the
                // same image.
                ctx.CopyResource(initSource.Texture, _prevFrameTex);
                ctx.CopyResource(initSource.Texture, _curFrameTex);

                // Yadif20 renders nothing on this first call and returns before the output bit is
                // set. The copy pass does not run, and the count stays at 1 until SetInputOutput
                // brings the second frame.
                if (_outputMode == VideoDeinterlaceOutputModeEnum.Yadif20)
                {
                    // Yadif20 waits for the second frame before producing output.
                    _bufferedFrameCount = 1;
                    _deferredInitSource = null;
                    return;
                }

                // Yadif10: we can output now.
                _bufferedFrameCount = 1;
                _deferredInitSource = null;
            }
        }

        if (!CanOutput)
            return;

        ApplyShaderParameters(outputIndex);

        _activeEffect!.Passes[0].RenderPass(ctx);
        // outputIndex is checked above to be 0 or 1, so the mask only ever uses bits 0 and 1. A
        // repeated render of the same index leaves the mask unchanged.
        _renderedOutputsMask |= (byte)(1 << outputIndex); // Mark this output as rendered

        // Only do the GPU copy when ALL outputs are rendered
        var allRendered = _outputMode == VideoDeinterlaceOutputModeEnum.Yadif20
            ? _renderedOutputsMask == 0x03 // both bits set
            : _renderedOutputsMask == 0x01; // bit 0 set

        if (allRendered && !_hasExternalTemporalContext)
        {
            // Run the copy pass LAST to ensure it doesn't overwrite prev/cur
            // that the shader is reading from. The copy pass writes
            // cur to prev and the new input to cur, AFTER YADIF has finished.
            Passes[1].RenderPass(ctx);

            // Now advance state.
            _bufferedFrameCount++;

            // Reset mask for next frame
            _renderedOutputsMask = 0;
        }
    }

    public bool Flush(IEffectTexture dstTexture, DeviceContext ctx) => Flush(dstTexture, 0, ctx);

    public bool Flush(IEffectTexture dstTexture, int outputIndex, DeviceContext ctx)
    {
        ArgumentNullException.ThrowIfNull(dstTexture);
        ArgumentNullException.ThrowIfNull(ctx);

        using Lock.Scope _ = _syncRoot.EnterScope();

        if (!CanOutput)
            return false;

        // Flush with the last frame repeated as next
        _activeEffect!.SetInput(_prevWrapper!, _curWrapper!, _curWrapper!);
        EnsureOutputUav(dstTexture);
        _activeEffect!.SetOutput(_outputUav!);
        ApplyShaderParameters(outputIndex);

        _activeEffect!.Passes[0].RenderPass(ctx);

        // The history is cleared only after the last output index is flushed. The next input then
        // goes through first-frame initialisation again.
        if (outputIndex == OutputFrameCount - 1)
            _bufferedFrameCount = 0;

        return true;
    }

    public IEffectPass[] Passes { get; private set; } = [];

    #endregion

    /// <summary>
    /// Changing mode or quality discards the history, because the new shader instance has never
    /// seen the buffered frames. The copy pass object is reused, not recreated.
    /// </summary>
    private void RecreateYadifEffect()
    {
        using Lock.Scope _ = _syncRoot.EnterScope();

        _activeEffect?.Dispose();

        var isHighQuality = _qualityMode == VideoDeinterlaceQualityModeEnum.High;
        _activeEffect = new YadifEffect(_device.Share(), _shaderCompiler, isHighQuality);

        // Pass layout:
        // [0] = YADIF shader pass (reads prev/cur/next, writes to dst)
        // [1] = FrameBufferCopy pass (copies cur→prev, newInput→cur, runs LAST)
        Passes = [_activeEffect.Passes[0], _copyPass];

        _bufferedFrameCount = 0;
        _deferredInitSource = null;
        _renderedOutputsMask = 0;

        Log.Video.Debug($"YadifGpuDeinterlaceEffect: Created {_outputMode}/{_qualityMode} mode");
    }

    private void ApplyShaderParameters(int outputIndex)
    {
        var isTopFieldFirst = ResolveFieldOrder();

        if (_outputMode == VideoDeinterlaceOutputModeEnum.Yadif20)
        {
            if (outputIndex == 0)
                _activeEffect!.UpdateParametersForFirstField(_width, _height, isTopFieldFirst);
            else
                _activeEffect!.UpdateParametersForSecondField(_width, _height, isTopFieldFirst);
        }
        else
        {
            // Yadif10 passes the same field-order flag for both parity arguments. The flag is 1
            // for top field first and 0 otherwise.
            var fieldOrderBool = isTopFieldFirst ? (UInt32)1 : (UInt32)0;
            _activeEffect!.UpdateParameters(_width, _height, fieldOrderBool, fieldOrderBool);
        }
    }

    private void EnsureFrameBufferTextures(IEffectTexture srcTexture)
    {
        var desc = srcTexture.Texture.Description;

        // Check if textures need recreation
        if (_prevFrameTex != null &&
            _prevFrameTex.Description.Width == desc.Width &&
            _prevFrameTex.Description.Height == desc.Height &&
            _prevFrameTex.Description.Format == desc.Format)
            return;

        // Dispose old textures
        _prevFrameSrv?.Dispose();
        _curFrameSrv?.Dispose();
        _prevFrameTex?.Dispose();
        _curFrameTex?.Dispose();
        _prevWrapper?.Dispose();
        _curWrapper?.Dispose();

        _prevFrameSrv = null;
        _curFrameSrv = null;
        _prevFrameTex = null;
        _curFrameTex = null;
        _prevWrapper = null;
        _curWrapper = null;
        // The new textures hold no frame yet, so history starts over with the next deferred init.
        _bufferedFrameCount = 0;
        _deferredInitSource = null;

        // Create new persistent textures matching current frame
        var texDesc = new Texture2DDescription
        {
            Width = desc.Width,
            Height = desc.Height,
            ArraySize = 1,
            MipLevels = 1,
            Format = desc.Format,
            BindFlags = BindFlags.ShaderResource,
            CpuAccessFlags = CpuAccessFlags.None,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            OptionFlags = ResourceOptionFlags.None
        };

        _prevFrameTex = new Texture2D(_device.Value, texDesc);
        _curFrameTex = new Texture2D(_device.Value, texDesc);

        _prevFrameSrv = new ShaderResourceView(_device.Value, _prevFrameTex);
        _curFrameSrv = new ShaderResourceView(_device.Value, _curFrameTex);

        _prevWrapper = new EffectTextureWrapper(_prevFrameTex, _prevFrameSrv);
        _curWrapper = new EffectTextureWrapper(_curFrameTex, _curFrameSrv);

        Log.Video.Debug($"YadifGpuDeinterlaceEffect: Created frame buffers {desc.Width}x{desc.Height} {desc.Format}");
    }

    private void EnsureOutputUav(IEffectTexture dstTexture)
    {
        // A new view is created on every call, because the destination texture may differ from
        // frame to frame.
        _outputUav?.Dispose();
        _outputUav = new UnorderedAccessView(_device.Value, dstTexture.Texture);
    }

    private bool ResolveFieldOrder()
    {
        // The per-frame interlace metadata from SetFrameMetadata is passed along with the
        // configured order. The helper decides which one wins.
        return YadifFieldOrderHelper.ResolveIsTopFieldFirst(_fieldOrder, _frameInterlaceOptions);
    }

    /// <summary>
    /// Custom pass that copies GPU textures for the frame buffer rotation.
    /// Handles cur→prev and inputNew→cur copies between YADIF calls.
    /// Configured at SetInputOutput time with the source and destination textures.
    /// Runs as the LAST pass in the pipeline to ensure YADIF reads complete prev/cur data.
    /// </summary>
    private sealed class FrameBufferCopyPass : IEffectPassCustom
    {
        private readonly Ref<Device> _device;
        private Texture2D? _curSrc;
        private Texture2D? _prevDst;
        private Texture2D? _newInputSrc;
        private Texture2D? _curDst;
        private IEffectTexture? _output;

        public FrameBufferCopyPass(Ref<Device> device)
        {
            _device = device.Share();
        }

        public SharpDX.Mathematics.Interop.RawColor4? RenderBackground => null;
        public IEffectTexture? Output => _output;

        public void Configure(Texture2D curSrc, Texture2D prevDst, Texture2D newInputSrc, Texture2D curDst, IEffectTexture output)
        {
            _curSrc = curSrc;
            _prevDst = prevDst;
            _newInputSrc = newInputSrc;
            _curDst = curDst;
            _output = output;
        }

        public void Render(DeviceContext ctx)
        {
            if (_curSrc == null || _prevDst == null || _newInputSrc == null || _curDst == null)
                return;

            // cur is copied into prev before the new input overwrites cur. Reversing the two
            // copies would leave prev and cur both holding the new input.
            ctx.CopyResource(_curSrc, _prevDst);
            ctx.CopyResource(_newInputSrc, _curDst);
        }

        public void Dispose()
        {
            // The textures belong to the owning effect and to the input; only the device share is
            // this pass's own.
            _device.Dispose();
        }
    }

    public void Dispose()
    {
        using Lock.Scope _ = _syncRoot.EnterScope();
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _activeEffect?.Dispose();
            _activeEffect = null;
            _copyPass.Dispose();
            _outputUav?.Dispose();
            _prevFrameSrv?.Dispose();
            _curFrameSrv?.Dispose();
            _prevFrameTex?.Dispose();
            _curFrameTex?.Dispose();
            _prevWrapper?.Dispose();
            _curWrapper?.Dispose();
        }
        finally
        {
            _device.Dispose();
            _isDisposed = true;
        }
    }
}
