/*
 * Compiles a pixel shader into a ShaderToyEffect and renders it into textures from a swap chain
 * that UpdatePipeline sizes. Setting ShaderSource disposes the old effect and builds a new one
 * that keeps the previous parameters, storing any failure in ShaderError instead of throwing.
 * ShaderTime rewrites the parameters using the current swap chain size. For each frame a caller
 * calls Swap to point the effect at the next texture and then Render to draw into it. The setters,
 * Render, Swap, UpdatePipeline and Dispose all take _syncRoot, and Swap and the ShaderTime setter
 * need UpdatePipeline to have created the swap chain first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Effects;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using IDisposable = System.IDisposable;
using Device = SharpDX.Direct3D11.Device;
using SwapChain = MelraLin.Video.Filtering.DirectX.SwapChain;

namespace MelraLin.Video.GUI.WPF.DirectX;

public sealed partial class DxShaderRenderer(
    Ref<Device> device,
    Format surfaceFormat,
    IShaderCompiler shaderCompiler,
    Func<Ref<Device>, Texture2DDescription, SwapChain>? createSwapChain = null)
    : IDisposable
{
    /// <summary>
    /// A Ref without a value is rejected.
    /// </summary>
    private readonly Ref<Device> _device = device.HasValue ? device : throw new ArgumentNullException(nameof(device));
    private readonly Format _surfaceFormat = surfaceFormat;
    private readonly IShaderCompiler _shaderCompiler = shaderCompiler ?? throw new ArgumentNullException(nameof(shaderCompiler));
    /// <summary>
    /// By default each swap chain is built on a new device share, with 1 as its third argument.
    /// </summary>
    private readonly Func<Ref<Device>, Texture2DDescription, SwapChain> _createSwapChain = createSwapChain ?? ((d, desc) => new SwapChain(d, desc, 1));
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    private ShaderToyEffect? _shaderEffect;
    private Exception? _shaderError;
    private ShaderSourceString? _shaderSource;
    private SwapChain? _swapChain;

    /// <summary>
    /// Same as the primary constructor, with the default swap chain factory spelled out.
    /// </summary>
    public DxShaderRenderer(Ref<Device> device, Format surfaceFormat, IShaderCompiler shaderCompiler)
        : this(device, surfaceFormat, shaderCompiler, (d, desc) => new SwapChain(d, desc, 1))
    {
    }

    public Exception? ShaderError
    {
        get => _shaderError;
        set => _shaderError = value;
    }

    [NotNull]
    public string? ShaderSource
    {
        // Returns the last text passed in, even when it failed to compile, because the source is
        // stored before the effect is built.
        get => _shaderSource!.Shader;
        set
        {
            lock (_syncRoot)
            {
                // Carrying the old parameters over keeps time and resolution across a source
                // change; with no effect, a default parameter set is used.
                var parameters = _shaderEffect?.Parameters.Value ?? new ShaderToyEffect.ShaderToyParameters();
                _shaderEffect?.Dispose();
                _shaderEffect = null;

                UpdateShader(value, parameters);
            }
        }
    }

    public double ShaderTime
    {
        // Reads 0 while no effect exists, for example after a failed compile.
        get => _shaderEffect?.Parameters.Value.Time ?? 0;
        set
        {
            lock (_syncRoot)
            {
                // Without an effect the time is dropped, not kept for a later shader.
                if (_shaderEffect != null!)
                {
                    _shaderEffect.Parameters.Value = new ShaderToyEffect.ShaderToyParameters
                    {
                        Time = (float) value,
                        ResX = _swapChain!.Description.Width,
                        ResY = _swapChain.Description.Height,
                        Aspect = (float) ((double) _swapChain.Description.Width / _swapChain.Description.Height)
                    };
                }
            }
        }
    }

    public void Render()
    {
        lock (_syncRoot)
        {
            // Takes _syncRoot before the immediate context; draws nothing while there is no
            // effect.
            lock (_device.Value.ImmediateContext)
            {
                _shaderEffect?.RenderPass(_device.Value.ImmediateContext);
            }
        }
    }

    public IEffectTexture Swap()
    {
        lock (_syncRoot)
        {
            // The returned texture also becomes the effect's output, so the next Render draws into
            // it.
            var lunch = _swapChain!.Swap();
            _shaderEffect?.SetOutput(lunch);

            return lunch;
        }
    }

    public void UpdatePipeline(Size size)
    {
        lock (_syncRoot)
        {
            // Shared lets DxImageSource open the texture through its DXGI shared handle, and the
            // two bind flags let it be both rendered to and sampled.
            var desc = new Texture2DDescription
            {
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                Format = _surfaceFormat,
                Width = (int)size.Width,
                Height = (int)size.Height,
                MipLevels = 1,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                OptionFlags = ResourceOptionFlags.Shared,
                CpuAccessFlags = CpuAccessFlags.None,
                ArraySize = 1
            };

            // The chain is rebuilt only when the description changes, such as on a new size; the
            // new chain is created before the old one is disposed, and Swap then points the effect
            // at it.
            if (_swapChain == null! || !_swapChain.Description.Equals(desc))
            {
                var swapChain = _createSwapChain(_device.Share(), desc);
                _swapChain?.Dispose();
                _swapChain = swapChain;

                Swap();
            }
        }
    }

    private void UpdateShader(string? shader = null,
        ShaderToyEffect.ShaderToyParameters shaderToyParameters = default)
    {
        try
        {
            // PS is the name of the pixel shader entry point in the source.
            _shaderSource = new ShaderSourceString(shader!, "PS");
            _shaderEffect = new ShaderToyEffect(_device.Share(), _shaderSource, _shaderCompiler)
            {
                Parameters =
                {
                    Value = shaderToyParameters
                }
            };

            _shaderError = null;
            // With an unchanged size the description matches and the chain is kept.
            UpdatePipeline(new Size(_swapChain!.Description.Width, _swapChain.Description.Height));
        }
        catch (Exception e)
        {
            // Exceptions, compile errors included, are stored in ShaderError rather than thrown.
            _shaderError = e;
        }
    }

    public void Dispose()
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            // Disposes the effect and the chain before the renderer's share of the device.
            _shaderEffect?.Dispose();
            _shaderEffect = null;
            _swapChain?.Dispose();
            _swapChain = null;
            _device.Dispose();
        }
    }
}

/// <summary>
/// Serves shader text held in memory; Shader and GetShader return the same string.
/// </summary>
public sealed class ShaderSourceString(string shaderSource, string functionName) : IShaderSource
{
    public string Shader => shaderSource;

    public string ShaderFunctionName => functionName;

    public string SourceName => "String";

    public string GetShader() => shaderSource;
}
