/*
 * Base for a single pass that may use any mix of vertex, pixel and compute shaders, along with
 * shader resources and unordered-access views. The constructor compiles only the shaders whose
 * sources are given and leaves the rest null; EffectExtensions.Apply skips null shaders and null
 * resource arrays. Derived classes provide the targets, sampler, constant buffers, vertex system
 * and resource arrays. The pass is its own only pass and owns its shaders and device reference
 * until Dispose.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public abstract class EffectSinglePassDxShader : IEffectPassDxShaderWithInputResources
{
    /// <summary>
    /// Holds the compiled vertex-shader bytecode for derived classes. It stays null when no vertex
    /// source is given.
    /// </summary>
    protected readonly         byte[]        VertexShaderBytes;
    private                    bool          _isDisposed;
    private readonly           VertexShader  _vertexShader;
    private readonly           PixelShader   _pixelShader;
    private readonly           ComputeShader _computerShader;
    protected                  Ref<Device>      Device { get; }
    protected readonly         System.Threading.Lock  SyncRoot = new();

    /// <summary>
    /// The compute-side arrays default to empty, so the Apply and Unapply loops run zero times
    /// unless a derived class sets them during initialization.
    /// </summary>
    public virtual IShaderBuffer[] ComputeShaderConstantBuffers { get; protected init; } = [];

    public virtual ShaderResourceView[] ComputeShaderResources { get; protected init; } = [];

    public virtual UnorderedAccessView[] ComputeShaderUnorderedAccessViews { get; protected init; } = [];

    protected EffectSinglePassDxShader(
        Ref<Device>     device,
        IShaderCompiler shaderCompiler,
        IShaderSource   pixelShaderSource    = null,
        IShaderSource   vertexShaderSource   = null,
        IShaderSource   computeShaderSource  = null,
        string          vsProfile            = "vs_5_0",
        string          psProfile            = "ps_5_0",
        string          csProfile            = "cs_5_0"
    )
    {
        // Only the compiler is required; any of the three shader sources may be null.
        ArgumentNullException.ThrowIfNull( shaderCompiler, nameof( shaderCompiler ) );
        Device = device;
        // Passes holds only this object.
        Passes = new IEffectPassDxShaderWithInputResources[] { this };

        D3DNativeLibloader.Initialize();

        ShaderFlags shaderFlags = 0;
        shaderFlags |= ShaderFlags.OptimizationLevel3;
        shaderFlags |= ShaderFlags.SkipValidation;

        // Shaders are compiled in vertex, pixel, compute order. A failure at any step disposes the
        // shaders already created and rethrows.
        try
        {
            if ( vertexShaderSource != null )
            {
                string vsPayload = vertexShaderSource.GetShader();
                VertexShaderBytes = shaderCompiler.GetBytecode( vertexShaderSource, vsProfile, vsPayload, shaderFlags );
                _vertexShader = new VertexShader( Device.Value, VertexShaderBytes );
            }

            if ( pixelShaderSource != null )
            {
                string psPayload = pixelShaderSource.GetShader();
                var    psBytes   = shaderCompiler.GetBytecode( pixelShaderSource, psProfile, psPayload, shaderFlags );
                _pixelShader = new PixelShader( Device.Value, psBytes );
            }
            if ( computeShaderSource != null )
            {
                string csPayload = computeShaderSource.GetShader();
                var    csBytes   = shaderCompiler.GetBytecode( computeShaderSource, csProfile, csPayload, shaderFlags );
                _computerShader = new ComputeShader( Device.Value, csBytes );
            }
        }
        catch ( Exception )
        {
            _computerShader?.Dispose();
            _pixelShader?.Dispose();
            _vertexShader?.Dispose();
            throw;
        }
    }
    public IEffectTexture    Output { get; protected set; }
    public IEffectPass[]                Passes { get; }
    public PixelShader          PixelShader      => _pixelShader;
    public ComputeShader  ComputeShader => _computerShader;
    public VertexShader          VertexShader     => _vertexShader;
    public abstract IShaderBuffer[]   PixelShaderConstantBuffers { get; }

    public abstract ShaderResourceView[] PixelShaderResources { get; }

    public abstract RenderTargetView[] RenderTargets { get; }

    /// <summary>
    /// Abstract with a protected setter, so derived classes decide where the value is stored and
    /// may change it after construction.
    /// </summary>
    public abstract SamplerState SamplerState { get; protected set; }

    public abstract IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public abstract ShaderResourceView[] VertexShaderResources { get; }

    public abstract IVertexSystem VertexSystem { get; }

    public abstract ImageFormat InputFormat  { get; }
    public abstract ImageFormat OutputFormat { get; }


    /// <summary>
    /// Releases use null-conditional calls because any shader may be absent. The flag is set in
    /// finally, so later calls return early even if a release throws.
    /// </summary>
    public virtual void Dispose()
    {
        if ( _isDisposed )
        {
            return;
        }

        try
        {
            using ( SyncRoot.EnterScope() )
            {
                _computerShader?.Dispose();
                _pixelShader?.Dispose();
                _vertexShader?.Dispose();
                // Releases the Ref<Device> passed to the constructor.
                Device.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The output size equals the input size unless a derived class overrides this.
    /// </summary>
    public virtual Size GetOutputSize( Size inputSize )
    {
        return inputSize;
    }

    /// <summary>
    /// Nothing in this class assigns it, so it stays null and RenderPass skips clearing render
    /// targets.
    /// </summary>
    public System.Nullable<SharpDX.Mathematics.Interop.RawColor4> RenderBackground { get; }
}
