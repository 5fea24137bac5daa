/*
 * Base for a single render pass built from one vertex shader and one pixel shader, both compiled
 * in the constructor. Derived classes supply the targets, sampler, constant buffers, vertex system
 * and formats, and EffectExtensions.RenderPass reads these members to bind, draw and unbind. The
 * pass lists itself as its only pass. It owns the shaders and the device reference it is given,
 * and releases them once in Dispose.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public abstract class EffectPassSimpleDxShader : IEffectPassDxShader
{
    private          bool                     _isDisposed;
    private readonly VertexShader             _vertexShader;
    private readonly PixelShader              _pixelShader;
    protected        Ref<Device>           Device { get; }
    /// <summary>
    /// Dispose takes this lock while releasing resources. It is protected so derived classes can
    /// lock on the same object.
    /// </summary>
    protected        readonly System.Threading.Lock SyncRoot = new();

    public abstract IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public abstract RenderTargetView[] RenderTargets { get; }

    public abstract SamplerState SamplerState { get; }

    public virtual IShaderBuffer[] ComputeShaderConstantBuffers { get; } = [];

    public abstract IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public abstract IVertexSystem VertexSystem { get; }

    public abstract ImageFormat InputFormat  { get; }
    public abstract ImageFormat OutputFormat { get; }

    protected EffectPassSimpleDxShader(
        Ref<Device>                  device,
        IShaderCompiler              shaderCompiler,
        IShaderSource                pixelShaderSource,
        IShaderSource                vertexShaderSource,
        string                       vsProfile = "vs_5_0",
        string                       psProfile = "ps_5_0"
    )
    {
        // Both shader sources are required here, unlike EffectSinglePassDxShader, where each
        // source is optional.
        ArgumentNullException.ThrowIfNull( pixelShaderSource, nameof( pixelShaderSource ) );
        ArgumentNullException.ThrowIfNull( vertexShaderSource, nameof( vertexShaderSource ) );
        ArgumentNullException.ThrowIfNull( shaderCompiler, nameof( shaderCompiler ) );
        Device = device;
        // Passes holds only this object, so rendering it as a simple effect runs exactly this one
        // pass.
        Passes = new IEffectPassDxShader[] { this };

        D3DNativeLibloader.Initialize();

        // Level-3 optimization with validation skipped. The same flags are used for both
        // compilations.
        ShaderFlags shaderFlags = 0;
        shaderFlags |= ShaderFlags.OptimizationLevel3;
        shaderFlags |= ShaderFlags.SkipValidation;

        try
        {
            string vsPayload = vertexShaderSource.GetShader();
            var    vsBytes   = shaderCompiler.GetBytecode( vertexShaderSource, vsProfile, vsPayload, shaderFlags );
            _vertexShader = new VertexShader( Device.Value, vsBytes );

            string psPayload = pixelShaderSource.GetShader();
            var    psBytes   = shaderCompiler.GetBytecode( pixelShaderSource, psProfile, psPayload, shaderFlags );
            _pixelShader = new PixelShader( Device.Value, psBytes );
        }
        catch ( Exception )
        {
            _pixelShader?.Dispose();
            _vertexShader?.Dispose();
            throw;
        }
    }
    public IEffectTexture Output { get; protected set; }
    public IEffectPass[]  Passes { get; }
    public PixelShader    PixelShader => _pixelShader;

    public VertexShader VertexShader => _vertexShader;

    /// <summary>
    /// This is null unless a derived class overrides it. If overridden, RenderPass binds it but
    /// dispatches only for IEffectComputeShaderPass.
    /// </summary>
    public virtual ComputeShader ComputeShader { get; }

    /// <summary>
    /// Repeat calls return at once. _isDisposed is set in finally, so the object is marked disposed
    /// even if releasing a resource throws.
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
                _pixelShader.Dispose();
                _vertexShader.Dispose();
                // The Ref<Device> given to the constructor is disposed here, so the pass owns that
                // reference.
                Device.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Returns the input size unchanged; passes that change the size override this.
    /// </summary>
    public virtual Size GetOutputSize( Size inputSize )
    {
        return inputSize;
    }

    /// <summary>
    /// It has no setter and nothing in this class assigns it, so it stays null and RenderPass never
    /// clears targets for these passes.
    /// </summary>
    public System.Nullable<SharpDX.Mathematics.Interop.RawColor4> RenderBackground { get; }
}
