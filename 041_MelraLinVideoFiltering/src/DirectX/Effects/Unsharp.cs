/*
 * Unsharp-mask effect built from two sub-effects, a Blur and a Mask, which share one temporary
 * texture. SetInputOutput hands the source, destination and temporary texture to both, and the
 * Mask's Sharpness is exposed directly. Changing Taps replaces the Blur and the SubEffects entry
 * pointing to it.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class Unsharp : IEffectCombined
{
    private readonly Lock _syncRoot = new();
    private readonly Ref<Device> _device;
    private readonly Mask _mask;
    private readonly IShaderCompiler _shaderCompiler;
    private Blur _blur;
    private bool _isDisposed;
    /// <summary>
    /// Reused for as long as the source texture description stays unchanged.
    /// </summary>
    private EffectTexture? _tempTexture;

    public Unsharp(Ref<Device> device, IShaderCompiler shaderCompiler)
    {
        _device = device;
        _shaderCompiler = shaderCompiler;

        // Starts with 13×13 taps; each sub-effect gets its own shared device reference.
        _blur = new Blur(device.Share(), shaderCompiler, 13, 13);
        _mask = new Mask(device.Share(), shaderCompiler);

        SubEffects = [_blur, _mask];
    }

    public IEffectTexture Output { get; private set; }

    public float Sharpness
    {
        get =>  _mask.Sharpness;
        set => _mask.Sharpness = value;
    }

    public IEffect[] SubEffects { get; }

    public (int Width, int Height) Taps
    {
        get => _blur.Taps;
        // The old blur is disposed and replaced, with each dimension clamped to 3–13, so (1, 20)
        // becomes (3, 13). The new blur receives textures only from SetInputOutput.
        set
        {
            if (!_blur.Taps.Equals(value))
            {
                lock (_syncRoot)
                {
                    _blur.Dispose();
                    _blur = new Blur(_device.Share(), _shaderCompiler, value.Width.Clamp(3, 13), value.Height.Clamp(3, 13));
                    // Keeps SubEffects pointing at the live blur.
                    SubEffects[0] = _blur;
                }
            }
        }
    }

    public Size GetOutputSize(Size inputSize)
    {
        return inputSize;
    }


    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        lock (_syncRoot)
        {
            // A new source description, such as a new size or format, replaces the temporary
            // texture.
            if (_tempTexture == null || !_tempTexture.Texture.Description.Equals(srcTexture.Texture.Description))
            {
                _tempTexture?.Dispose();
                _tempTexture = new EffectTexture(_device.Share(), srcTexture.Texture.Description, true, null, default, true);
            }

            _blur.SetInputOutput(srcTexture, dstTexture, _tempTexture);
            _mask.SetInputOutput(srcTexture, _tempTexture, dstTexture);

            Output = dstTexture;
        }
    }

    /// <summary>
    /// The blur reads the source and the mask writes the result.
    /// </summary>
    public MelraLin.Video.Core.ImageFormat InputFormat => _blur.InputFormat;

    public MelraLin.Video.Core.ImageFormat OutputFormat => _mask.OutputFormat;

    public void Dispose()
    {
        using Lock.Scope _ = _syncRoot.EnterScope();
        // Disposal runs under the same lock as SetInputOutput and the Taps change; later calls
        // return at once.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _blur.Dispose();
            _mask.Dispose();
            _tempTexture?.Dispose();
        }
        finally
        {
            // This instance's device reference is released last and even if a sub-effect's Dispose
            // throws.
            _device.Dispose();
            _isDisposed = true;
        }
    }
}
