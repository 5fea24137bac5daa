/*
 * Produces a locally tone-mapped frame in two steps. First one of three interchangeable strategies
 * (Blur, GuidedBase or MultiScaleBase) computes a smoothed base image, or with None the input
 * itself serves as the base. A combine pass then mixes the input with that base. ApplyConfig picks
 * and tunes the strategy and rebuilds SubEffects, which lists the effects in the order they have
 * to run. SetInputOutput, which needs ApplyConfig first, wires the textures. With temporal
 * blending on, the combine also reads a history texture that a copy pass refills from each
 * finished frame.
 */
using System.Collections.Concurrent;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using SharpDX.Mathematics.Interop;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Local Tone Map combine: builds a tone-space baseline with the existing Blur/Guided/MultiScale filters
/// and combines it with the input. With temporal blending on (0 = off), the combine also reads a history
/// texture holding the previous frame.
/// </summary>
internal sealed class LocalToneMap : IEffectCombined
{
    private readonly Ref<Device> _device;
    private readonly IShaderCompiler _compiler;
    private LocalToneMapCombineDx? _combine;
    private Blur? _blur;
    private GuidedBase? _guided;
    private MultiScaleBase? _multi;
    /// <summary>
    /// These scratch textures match the input's description: _tempBase receives the base image and
    /// _temp is Blur's intermediate.
    /// </summary>
    private EffectTexture? _tempBase;
    private EffectTexture? _temp;
    private VideoLocalToneMapFilter? _cfg;
    /// <summary>
    /// This is the strategy whose effect field may be populated. ApplyConfig compares it with the
    /// requested algorithm to decide which effect to release.
    /// </summary>
    private VideoLocalToneMapFilter.Mode _currentMode;
    private Texture2D? _historyTex;
    private ShaderResourceView? _historySrv;
    /// <summary>
    /// Set by the copy pass callback after a frame reaches _historyTex and cleared on reset,
    /// reallocation or blending off; it is passed to the combine with the history view.
    /// </summary>
    private bool _hasHistory;
    private readonly HistoryCopyPass _historyCopyPass;
    /// <summary>
    /// Kept to detect the blend crossing zero between calls, which adds or removes the history copy
    /// pass.
    /// </summary>
    private float _lastTemporalBlend;
    private ImageFormat _fmtIn;
    private ImageFormat _fmtOut;
    private bool _disposed;
    private IEffect[] _subEffects;
    /// <summary>
    /// Effects replaced by DebugMode or ApplyConfig wait here instead of being disposed at once;
    /// only ProcessDeferredDisposals and Dispose drain the queue.
    /// </summary>
    private readonly ConcurrentQueue<IDisposable> _disposalQueue = new();

    public LocalToneMap(
        Ref<Device> device,
        IShaderCompiler compiler,
        VideoLocalToneMapDebugModeEnum debugMode = VideoLocalToneMapDebugModeEnum.Off)
    {
        _device = device;
        _compiler = compiler;
        _debugMode = debugMode;
        // Blur is the starting mode, but no Blur effect exists until ApplyConfig creates one, so
        // the initial list holds only the combine.
        _currentMode = VideoLocalToneMapFilter.Mode.Blur;
        _combine = new LocalToneMapCombineDx(device.Share(), compiler, debugMode);
        _historyCopyPass = new HistoryCopyPass(device);
        _subEffects = new IEffect[] { _combine };
        _fmtIn = new ImageFormat(ImagePixelFormatEnum.GPU_RGB_F32, ColorRange.Full, ColorSpace.BT709);
        _fmtOut = _fmtIn;
    }

    /// <summary>
    /// Drop the history so the next frame does not blend against the prior scene.
    /// Call when a new video preview session starts.
    /// </summary>
    public void ResetHistory()
    {
        _hasHistory = false;
    }

    public IEffect[] SubEffects => _subEffects;
    public IEffectTexture? Output { get; private set; }

    public Size GetOutputSize(Size s) => s;

    public ImageFormat InputFormat => _fmtIn;
    public ImageFormat OutputFormat => _fmtOut;

    private VideoLocalToneMapDebugModeEnum _debugMode;

    public VideoLocalToneMapDebugModeEnum DebugMode
    {
        get => _debugMode;
        set
        {
            if (_debugMode == value) return;
            _debugMode = value;
            // The old combine is queued and a new one is built for the new debug mode. The list is
            // then rebuilt so that it points at the new instance.
            _disposalQueue.Enqueue(_combine!);
            _combine = new LocalToneMapCombineDx(_device.Share(), _compiler, _debugMode);
            UpdateSubEffects();
        }
    }

    public void ApplyConfig(VideoLocalToneMapFilter cfg, int width, int height)
    {
        _cfg = cfg;

        // This is evaluated before _currentMode is overwritten. On a change, only the old mode's
        // effect is queued and nulled.
        var modeChanged = _currentMode != cfg.Algorithm;

        if (modeChanged)
        {
            // Dispose old strategy
            switch (_currentMode)
            {
                case VideoLocalToneMapFilter.Mode.Blur:
                    if (_blur != null) _disposalQueue.Enqueue(_blur);
                    _blur = null;
                    break;
                case VideoLocalToneMapFilter.Mode.Guided:
                    if (_guided != null) _disposalQueue.Enqueue(_guided);
                    _guided = null;
                    break;
                case VideoLocalToneMapFilter.Mode.MultiScale:
                    if (_multi != null) _disposalQueue.Enqueue(_multi);
                    _multi = null;
                    break;
            }
            _currentMode = cfg.Algorithm;
        }

        _combine!.SetParameters(cfg);

        // With no base strategy, only the temporal state needs updating. The list is always
        // rebuilt here, which also drops a strategy released above.
        if (cfg.Algorithm == VideoLocalToneMapFilter.Mode.None)
        {
            _lastTemporalBlend = cfg.TemporalBlend;
            if (cfg.TemporalBlend <= 0f)
                _hasHistory = false;
            UpdateSubEffects();
            return;
        }

        var baseRadius = ToTaps(cfg.BaseRadiusPx, width, height);
        var secondaryRadius = ToTaps(cfg.SecondaryRadiusPx, width, height);

        switch (_currentMode)
        {
            case VideoLocalToneMapFilter.Mode.Blur:
                // Blur's taps are fixed at construction, so a different radius needs a new
                // instance. Guided and MultiScale below are created once and retuned in place.
                if (_blur == null || _blur.Taps != (baseRadius, baseRadius))
                {
                    if (_blur != null) _disposalQueue.Enqueue(_blur);
                    _blur = new Blur(_device.Share(), _compiler, baseRadius, baseRadius);
                    UpdateSubEffects();
                }
                break;

            case VideoLocalToneMapFilter.Mode.Guided:
                _guided ??= new GuidedBase(_device.Share(), _compiler);
                _guided.SetParameters(
                    cfg.GuidedEpsilon,
                    new SharpDX.Vector3(cfg.LumaCoeffs.X, cfg.LumaCoeffs.Y, cfg.LumaCoeffs.Z),
                    baseRadius);
                break;

            case VideoLocalToneMapFilter.Mode.MultiScale:
                _multi ??= new MultiScaleBase(_device.Share(), _compiler);
                _multi.SetTaps(baseRadius, secondaryRadius);
                _multi.SetMix(cfg.MultiScaleMix);
                break;
        }

        // track turning temporal blending on/off
        var temporalChanged = _lastTemporalBlend > 0f != cfg.TemporalBlend > 0f;
        _lastTemporalBlend = cfg.TemporalBlend;

        // Turning blending off discards the history, so a later re-enable starts without a stale
        // frame.
        if (cfg.TemporalBlend <= 0f)
            _hasHistory = false;

        // The list is rebuilt here on a mode or temporal toggle. The Blur radius path rebuilds it
        // when it swaps _blur.
        if (modeChanged || temporalChanged)
            UpdateSubEffects();
    }

    /// <summary>
    /// Scales the radius from a 1920x1080 reference, treats half of it as sigma (at least 0.5 px)
    /// and takes about 6 sigma taps, clamped to 3..21 and made odd. For example, 10 px at 1280x720
    /// gives scale 0.667, sigma 3.33 and 20 taps, bumped to 21; at 1920x1080 the same radius gives
    /// 30, clamped to 21; 2 px at 1920x1080 gives 6, bumped to 7.
    /// </summary>
    private static int ToTaps(float radiusPx, int w, int h)
    {
        var scale = MathF.Min(w / 1920f, h / 1080f);
        var sigmaPx = MathF.Max(0.5f, radiusPx * scale / 2f);
        var taps = Math.Clamp((int)MathF.Round(6f * sigmaPx), 3, 21);
        return (taps & 1) == 0 ? taps + 1 : taps; // odd for symmetric kernel
    }

    /// <summary>
    /// List order is run order: the base strategy writes _tempBase, the combine reads it and writes
    /// the output, and the history copy reads that output afterwards. A mode whose effect is still
    /// null contributes nothing.
    /// </summary>
    private void UpdateSubEffects()
    {
        var effects = new List<IEffect>();
        if (_currentMode != VideoLocalToneMapFilter.Mode.None)
        {
            switch (_currentMode)
            {
                case VideoLocalToneMapFilter.Mode.Blur when _blur != null:
                    effects.Add(_blur);
                    break;
                case VideoLocalToneMapFilter.Mode.Guided when _guided != null:
                    effects.Add(_guided);
                    break;
                case VideoLocalToneMapFilter.Mode.MultiScale when _multi != null:
                    effects.Add(_multi);
                    break;
            }
        }
        effects.Add(_combine!);
        // _cfg is null before the first ApplyConfig, and in that case no copy pass is listed.
        if (_cfg?.TemporalBlend > 0f)
            effects.Add(_historyCopyPass!);
        _subEffects = effects.ToArray();
    }

    /// <summary>
    /// Disposes everything queued so far; anything queued after this returns waits for the next
    /// call or for Dispose.
    /// </summary>
    public void ProcessDeferredDisposals()
    {
        while (_disposalQueue.TryDequeue(out var disposable))
        {
            disposable.Dispose();
        }
    }

    public void SetInputOutput(IEffectTexture src, IEffectTexture dst)
    {
        if (src == null || dst == null) throw new ArgumentNullException();
        if (_cfg == null) throw new InvalidOperationException("Must call ApplyConfig before SetInputOutput");

        // Scratch textures are reallocated whenever any field of the input's description changes,
        // not only its size.
        if (_tempBase == null || !_tempBase.Texture.Description.Equals(src.Texture.Description))
        {
            _tempBase?.Dispose();
            _tempBase = new EffectTexture(_device.Share(), src.Texture.Description, true, null, default, true);
        }

        if (_temp == null || !_temp.Texture.Description.Equals(src.Texture.Description))
        {
            _temp?.Dispose();
            _temp = new EffectTexture(_device.Share(), src.Texture.Description, true, null, default, true);
        }

        var temporalOn = _cfg.TemporalBlend > 0f;
        if (temporalOn)
            EnsureHistoryTexture(src);

        // C# matches case labels regardless of their order, so default covers Blur and any value
        // not named below.
        IEffectTexture baseIn;
        switch (_cfg.Algorithm)
        {
            case VideoLocalToneMapFilter.Mode.None:
                baseIn = src;
                break;

            default: // Blur
                _blur?.SetInputOutput(src, _temp!, _tempBase);
                baseIn = _tempBase!;
                break;

            case VideoLocalToneMapFilter.Mode.Guided:
                _guided?.SetInputOutput(src, _tempBase);
                baseIn = _tempBase!;
                break;

            case VideoLocalToneMapFilter.Mode.MultiScale:
                _multi?.SetInputOutput(src, _tempBase);
                baseIn = _tempBase!;
                break;
        }

        if (temporalOn)
        {
            // Write the fully-composed frame into the history texture. Using a separate destination
            // (rather than feeding the combine's own output back as its history) avoids an
            // intra-draw RTV/SRV binding conflict on the back buffer.
            _combine!.SetInputOutput(src, baseIn, dst, _historySrv, _hasHistory);
            // The copy pass reads dst after the combine has drawn into it. Only once the copy is
            // done does the callback mark the history as valid, so the first frame after the
            // history is (re)created combines without history.
            _historyCopyPass!.Configure(_historyTex!, dst.Texture, () => _hasHistory = true);
        }
        else
        {
            _combine!.SetInputOutput(src, baseIn, dst);
        }

        // Reported formats follow the input: half-float RGBA gives GPU_RGB_F16, and anything else
        // gives GPU_RGB_F32.
        var pix = src.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.GPU_RGB_F16
            : ImagePixelFormatEnum.GPU_RGB_F32;

        _fmtIn = new ImageFormat(pix, ColorRange.Full, ColorSpace.BT709);
        _fmtOut = _fmtIn;
        Output = dst;
    }

    private void EnsureHistoryTexture(IEffectTexture src)
    {
        var d = src.Texture.Description;
        // The existing texture is reused only while its width, height and format all match the
        // input.
        if (_historyTex != null && _historyTex.Description.Width == d.Width &&
            _historyTex.Description.Height == d.Height && _historyTex.Description.Format == d.Format)
            return;

        _historySrv?.Dispose();
        _historyTex?.Dispose();
        _historySrv = null;
        _historyTex = null;
        // A new texture holds no previous frame, so the history is marked invalid until the next
        // copy.
        _hasHistory = false;

        // Only shader-resource binding is needed, because the texture is filled by a copy and the
        // combine reads it through _historySrv.
        var createDesc = new Texture2DDescription
        {
            Width = d.Width,
            Height = d.Height,
            ArraySize = 1,
            MipLevels = 1,
            Format = d.Format,
            BindFlags = BindFlags.ShaderResource,
            CpuAccessFlags = CpuAccessFlags.None,
            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            OptionFlags = ResourceOptionFlags.None
        };
        _historyTex = new Texture2D(_device.Value, createDesc);
        _historySrv = new ShaderResourceView(_device.Value, _historyTex);
    }

    /// <summary>
    /// One-off pass that copies this frame's output back into the history texture for the next frame.
    /// </summary>
    private sealed class HistoryCopyPass : IEffectSimple, IEffectPassCustom
    {
        private readonly Ref<Device> _device;
        private Texture2D? _historyDest;
        private Texture2D? _copySource;
        private Action? _onAfterCopy;
        private readonly IEffectPass[] _passes;

        public HistoryCopyPass(Ref<Device> device)
        {
            // Takes its own share of the device reference, which Dispose releases; the pass lists
            // itself as its only pass.
            _device = device.Share();
            _passes = new IEffectPass[] { this };
        }

        public Size GetOutputSize(Size inputSize) => inputSize;

        public ImageFormat InputFormat => new(ImagePixelFormatEnum.GPU_RGB_F32, ColorRange.Full, ColorSpace.BT709);
        public ImageFormat OutputFormat => new(ImagePixelFormatEnum.GPU_RGB_F32, ColorRange.Full, ColorSpace.BT709);

        public IEffectPass[] Passes => _passes;
        public IEffectTexture? Output => null;
        public RawColor4? RenderBackground => null;

        public void Configure(Texture2D historyDest, Texture2D copySource, Action onAfterCopy)
        {
            _historyDest = historyDest;
            _copySource = copySource;
            _onAfterCopy = onAfterCopy;
        }

        public void Render(DeviceContext deviceContext)
        {
            if (_historyDest == null || _copySource == null)
                return;

            // Copies all of subresource 0 (a null box) from the frame output to the history
            // texture at the origin, then runs the callback, which sets _hasHistory.
            deviceContext.CopySubresourceRegion(_copySource, 0, null, _historyDest, 0, 0, 0, 0);
            _onAfterCopy?.Invoke();
        }

        public void Dispose()
        {
            _device.Dispose();
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        // The flag is set first so that a second call returns at once. Queued effects are drained
        // before the owned ones, and the device reference is released last.
        _disposed = true;
        ProcessDeferredDisposals();
        _combine?.Dispose();
        _blur?.Dispose();
        _guided?.Dispose();
        _multi?.Dispose();
        _tempBase?.Dispose();
        _temp?.Dispose();
        _historySrv?.Dispose();
        _historyTex?.Dispose();
        _historyCopyPass.Dispose();
        _device.Dispose();
    }
}
