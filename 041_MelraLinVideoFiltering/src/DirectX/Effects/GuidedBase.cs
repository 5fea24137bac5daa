/*
 * Runs a luma-guided filter as a chain of seven GPU stages: luma and squared-luma passes, three
 * blurs producing local means, a coefficient pass and a final combine into the caller's texture.
 * The constructor creates the two constant buffers, four passes and three 13-tap blurs.
 * SetInputOutput fills the pixel-size buffer, (re)allocates six scratch textures matching the
 * input and wires every stage's inputs and outputs. SetParameters changes epsilon, luma weights
 * and blur size, and SubEffects lists the stages in order. SetInputOutput and Dispose serialize on
 * one lock.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class GuidedBase : IEffectCombined
{
    /// <summary>
    /// This instance's own device reference; new blurs and scratch textures each receive a fresh
    /// share of it.
    /// </summary>
    private readonly Ref<Device> _device;
    private readonly IShaderCompiler _compiler;

    public IEffect[] SubEffects { get; private set; } = Array.Empty<IEffect>();

    // GPU-side constant buffers
    private readonly ShaderConstantBuffer<Env> _env;
    private readonly ShaderConstantBuffer<Params> _params;

    // GPU passes
    private readonly GuidedBaseLumaPass        _psLuma;    // luma(src)
    private readonly GuidedBaseLumaSqPass      _psLumaSq;  // luma^2(src)
    private readonly GuidedBaseCoeffsPass      _psCoeffs;  // (I,II)->(a,b)
    private readonly GuidedBaseApplyPass       _psBase;    // mean_a*I + mean_b

    // scratch textures and blurs for mean_I / mean_II
    private Blur? _blurMeanI;
    private Blur? _blurMeanII;
    private Blur? _blurMeanAB;

    private EffectTexture? _texI;     // guidance luma I
    private EffectTexture? _texI2;    // I^2 for the filter
    private EffectTexture? _meanI;
    private EffectTexture? _meanII;
    private EffectTexture? _ab;       // packed (a,b)
    private EffectTexture? _meanAB;

    private ImageFormat _fmtIn;
    private ImageFormat _fmtOut;

    private readonly System.Threading.Lock _syncRoot = new();

    public GuidedBase(Ref<Device> device, IShaderCompiler compiler)
    {
        _device = device;
        _compiler = compiler;

        // The environment starts zeroed; pixel size is only filled in by SetInputOutput.
        _env = new ShaderConstantBuffer<Env>(device.Value, new Env());
        // Default epsilon is 0.01 and the luma weights are the Rec. 709 coefficients.
        _params = new ShaderConstantBuffer<Params>(device.Value, new Params
        {
            GuidedEpsilon = 0.01f,
            Luma = new Vector3(0.2126f, 0.7152f, 0.0722f)
        });

        // All four passes share these two buffers, so one parameter update reaches every pass.
        var buffers = new IShaderBuffer[] { _env, _params };
        _psLuma = new(device.Share(), compiler, buffers);
        _psLumaSq = new(device.Share(), compiler, buffers);
        _psCoeffs = new(device.Share(), compiler, buffers);
        _psBase = new(device.Share(), compiler, buffers);

        // Defaults: 13 taps
        _blurMeanI = new Blur(device.Share(), compiler, 13, 13);
        _blurMeanII = new Blur(device.Share(), compiler, 13, 13);
        _blurMeanAB = new Blur(device.Share(), compiler, 13, 13);

        _fmtIn = new ImageFormat(ImagePixelFormatEnum.RGB24);
        _fmtOut = _fmtIn;

        RebuildSubEffects();
    }

    /// <summary>
    /// Must run again whenever a blur field is replaced, because the array holds the instances
    /// themselves.
    /// </summary>
    private void RebuildSubEffects()
    {
        SubEffects = new IEffect[]
        {
            _psLuma,      // I
            _blurMeanI!,  // mean_I
            _psLumaSq,    // I^2
            _blurMeanII!, // mean_II
            _psCoeffs,    // (a,b) per-pixel
            _blurMeanAB!, // mean_a, mean_b
            _psBase       // out = mean_a*I + mean_b
        };
    }

    /// <summary>
    /// Params is a struct, so Value yields a copy; editing p and assigning it back is what updates
    /// the buffer.
    /// </summary>
    public void SetParameters(float guidedEps, Vector3 luma, int taps)
    {
        var p = _params.Value;
        p.GuidedEpsilon = guidedEps;
        p.Luma = luma;
        _params.Value = p;

        SetBlurTaps(ref _blurMeanI, taps);
        SetBlurTaps(ref _blurMeanII, taps);
        SetBlurTaps(ref _blurMeanAB, taps);

        RebuildSubEffects();
    }

    /// <summary>
    /// Taps are clamped to 3..21 and forced odd: 8 becomes 9, 2 becomes 3, 40 becomes 21. The blur
    /// is disposed and replaced through the ref field only when its size differs.
    /// </summary>
    private void SetBlurTaps(ref Blur? blur, int taps)
    {
        taps = Math.Clamp(taps, 3, 21);
        if ((taps & 1) == 0) taps++; // odd
        var cur = blur!.Taps;
        int tx = taps, ty = taps;
        if (cur.Item1 != tx || cur.Item2 != ty)
        {
            blur.Dispose();
            blur = new Blur(_device.Share(), _compiler, tx, ty);
        }
    }

    public void SetInputOutput(IEffectTexture src, IEffectTexture dstBase)
    {
        // Inputs are null-checked before the lock is taken.
        if (src is null || dstBase is null) throw new ArgumentNullException();

        using (_syncRoot.EnterScope())
        {
            var desc = src.Texture.Description;
            var sz = new Utils.Types.Size(desc.Width, desc.Height);

            // For a 1920x1080 input this stores (1/1920, 1/1080), about (0.000521, 0.000926).
            _env.Value = new Env { PixelSize = new Vector2(1f / sz.Width, 1f / sz.Height) };

            // Scratch textures are created on the first call and recreated whenever the input's
            // size or format changes.
            AllocateScratch(src);

            // Wire passes
            _psLuma.SetInputOutput(src:     src,   dst: _texI!);
            _psLumaSq.SetInputOutput(src:   src,   dst: _texI2!);
            _blurMeanI!.SetInputOutput(_texI!,  dstBase, _meanI);
            _blurMeanII!.SetInputOutput(_texI2!, dstBase, _meanII);
            // Coefficients are computed from the two blurred means, then blurred again below.
            _psCoeffs.SetInputOutput(src1:  _meanI!, src2: _meanII!, dst: _ab!);
            _blurMeanAB!.SetInputOutput(_ab!,    dstBase, _meanAB);
            // The final combine reads the guidance luma and the blurred coefficients and writes
            // the caller's texture.
            _psBase.SetInputOutput(_texI!,  _meanAB!, dstBase);

            // Same rule as the passes: R16G16B16A16_Float maps to RGBA32, anything else to RGB24.
            _fmtIn = new ImageFormat(desc.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
                                            ? ImagePixelFormatEnum.RGBA32
                                            : ImagePixelFormatEnum.RGB24);
            _fmtOut = _fmtIn;

            Output = dstBase;
        }
    }

    /// <summary>
    /// Only _texI is compared because all six textures are created and released together; a change
    /// from 1920x1080 to 1280x720 releases and recreates all six, while the same size and format
    /// reuses them.
    /// </summary>
    private void AllocateScratch(IEffectTexture src)
    {
        var desc = src.Texture.Description;

        if (_texI is not null)
        {
            var old = _texI.Texture.Description;
            if (old.Width != desc.Width || old.Height != desc.Height || old.Format != desc.Format)
            {
                ReleaseScratch();
            }
        }

        // Scratch textures share the input's description
        _texI  ??= new EffectTexture(_device.Share(), desc, true, null, default, true);
        _texI2 ??= new EffectTexture(_device.Share(), desc, true, null, default, true);
        _meanI ??= new EffectTexture(_device.Share(), desc, true, null, default, true);
        _meanII??= new EffectTexture(_device.Share(), desc, true, null, default, true);
        _ab    ??= new EffectTexture(_device.Share(), desc, true, null, default, true);
        _meanAB??= new EffectTexture(_device.Share(), desc, true, null, default, true);
    }

    public IEffectTexture? Output { get; private set; }
    /// <summary>
    /// The filter never resizes: output size equals input size.
    /// </summary>
    public Utils.Types.Size GetOutputSize(Utils.Types.Size inputSize) => inputSize;
    public ImageFormat InputFormat => _fmtIn;
    public ImageFormat OutputFormat => _fmtOut;

    /// <summary>
    /// Vector2 plus padding makes 16 bytes, the size unit for HLSL constant buffers.
    /// </summary>
    private struct Env : IEquatable<Env>
    {
        public Vector2 PixelSize; // (1/W,1/H)
        public Vector2 _pad;
        public bool Equals(Env other) => PixelSize.Equals(other.PixelSize) && _pad.Equals(other._pad);
        public override bool Equals(object? obj) => obj is Env other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(PixelSize, _pad);
    }

    /// <summary>
    /// One float plus a Vector3 also fills exactly 16 bytes.
    /// </summary>
    private struct Params : IEquatable<Params>
    {
        public float   GuidedEpsilon; // eps
        public Vector3 Luma;          // 0.2126, 0.7152, 0.0722
        public bool Equals(Params other) => GuidedEpsilon.Equals(other.GuidedEpsilon) && Luma.Equals(other.Luma);
        public override bool Equals(object? obj) => obj is Params other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(GuidedEpsilon, Luma);
    }

    /// <summary>
    /// Fields are nulled so the ??= assignments in AllocateScratch create fresh textures.
    /// </summary>
    private void ReleaseScratch()
    {
        _texI?.Dispose();
        _texI2?.Dispose();
        _meanI?.Dispose();
        _meanII?.Dispose();
        _ab?.Dispose();
        _meanAB?.Dispose();
        _texI = _texI2 = _meanI = _meanII = _ab = _meanAB = null;
    }

    /// <summary>
    /// Releases blurs and scratch textures first, then the passes before the constant buffers they
    /// reference, and this instance's device reference last.
    /// </summary>
    public void Dispose()
    {
        using var _ = _syncRoot.EnterScope();
        _blurMeanI?.Dispose();
        _blurMeanII?.Dispose();
        _blurMeanAB?.Dispose();
        _blurMeanI = _blurMeanII = _blurMeanAB = null;
        ReleaseScratch();
        _psBase.Dispose();
        _psCoeffs.Dispose();
        _psLumaSq.Dispose();
        _psLuma.Dispose();
        _params.Dispose();
        _env.Dispose();
        _device.Dispose();
    }
}
