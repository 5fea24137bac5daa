using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Direct3D11 = SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// YADIF (Yet Another Deinterlacing Filter) effect.
/// </summary>
internal abstract class YadifEffectBase : EffectSinglePassDxShader, IEffectComputeShaderPass
{
    private const string ShaderFunctionName = "CSMain";
    /// <summary>
    /// Must equal the numthreads X and Y in the compute shader, otherwise the dispatch counts would
    /// under- or over-cover the frame.
    /// </summary>
    private const int ThreadGroupSize = 16;

    private readonly ShaderConstantBuffer<YadifParameters> _parameters;
    private readonly Direct3D11.ShaderResourceView[] _computeShaderResources;
    private Direct3D11.UnorderedAccessView[] _computeShaderUavs;

    private bool _isDisposed;

    /// <summary>
    /// When true, skips spatial deinterlacing and uses only temporal.
    /// Used for alternate frames to avoid blur.
    /// </summary>
    protected abstract uint SkipSpatialCheck { get; }

    protected YadifEffectBase(Ref<Device> device, IShaderCompiler shaderCompiler)
        : base(
              device,
              shaderCompiler,
              null,
              null,
              computeShaderSource: new YadifComputeShaderSource(ShaderFunctionName))
    {
        _parameters = new ShaderConstantBuffer<YadifParameters>(device.Value);

        ComputeShaderConstantBuffers = new IShaderBuffer[]
        {
            _parameters
        };

        // Resources array for compute shader inputs (prev, cur, next)
        _computeShaderResources = new Direct3D11.ShaderResourceView[3];
        // The array is shared by reference with the base, so SetInput writes into it in place with
        // no need to reassign.
        ComputeShaderResources = _computeShaderResources;

        // Empty UAV array initially, will be set via SetOutput
        _computeShaderUavs = Array.Empty<Direct3D11.UnorderedAccessView>();

        // As there is a single pass, we treat this effect as a set
        Passes = new IEffectPassDxShaderWithInputResources[]
        {
            this,
        };
    }

    /// <summary>
    /// Gets the X dispatch dimension for the compute shader.
    /// </summary>
    public int DispatchX
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the Y dispatch dimension for the compute shader.
    /// </summary>
    public int DispatchY
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the Z dispatch dimension for the compute shader.
    /// </summary>
    public int DispatchZ
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the passes in this effect system.
    /// </summary>
    public IEffectPassDxShaderWithInputResources[] Passes
    {
        get;
    }

    /// <summary>
    /// Pixel shader constant buffers (not used for this effect).
    /// </summary>
    public override IShaderBuffer[] PixelShaderConstantBuffers => null!;

    /// <summary>
    /// Pixel shader resources (not used for this effect).
    /// </summary>
    public override Direct3D11.ShaderResourceView[] PixelShaderResources => null!;

    /// <summary>
    /// Render targets (not used for this effect).
    /// </summary>
    public override Direct3D11.RenderTargetView[] RenderTargets => null!;

    /// <summary>
    /// Sampler state (not used for this effect).
    /// </summary>
    public override Direct3D11.SamplerState SamplerState
    {
        get;
        protected set;
    }

    /// <summary>
    /// Vertex shader constant buffers (not used for this effect).
    /// </summary>
    public override IShaderBuffer[] VertexShaderConstantBuffers => null!;

    /// <summary>
    /// Vertex shader resources (not used for this effect).
    /// </summary>
    public override Direct3D11.ShaderResourceView[] VertexShaderResources => null!;

    /// <summary>
    /// Vertex system (not used for this effect).
    /// </summary>
    public override IVertexSystem VertexSystem => null!;

    /// <summary>
    /// Compute shader unordered access views (output UAV).
    /// </summary>
    public override Direct3D11.UnorderedAccessView[] ComputeShaderUnorderedAccessViews => _computeShaderUavs;

    /// <summary>
    /// Input format - this effect accepts planar YUV formats.
    /// </summary>
    public override ImageFormat InputFormat => new ImageFormat(
        ImagePixelFormatEnum.Nv12,
        ColorRange.Full,
        ColorSpace.None);

    /// <summary>
    /// Output format - same as input for deinterlacing.
    /// </summary>
    public override ImageFormat OutputFormat => new ImageFormat(
        ImagePixelFormatEnum.Nv12,
        ColorRange.Full,
        ColorSpace.None);

    /// <summary>
    /// Sets the output UAV for the compute shader.
    /// </summary>
    /// <param name="outputUav">The output texture UAV.</param>
    public void SetOutput(Direct3D11.UnorderedAccessView outputUav)
    {
        // Replaces the whole array rather than writing into it, so a reader never sees half a
        // change.
        using var _ = SyncRoot.EnterScope();

        _computeShaderUavs =
    [
            outputUav
        ];
    }

    /// <summary>
    /// Sets the input texture - combines multiple input frames into compute shader resources.
    /// </summary>
    /// <param name="srcTexture"> Ignored - use SetInput(prev, cur, next) instead.</param>
    /// <exception cref="NotSupportedException">Yadif deinterlacing requires 3 input frames.</exception>
    public void SetInput(IEffectTexture srcTexture)
    {
        throw new NotSupportedException("Yadif deinterlacing requires 3 input frames (previous, current, next). Use SetInput(prev, cur, next) instead.");
    }

    /// <summary>
    /// Sets the input textures for YADIF (3 consecutive frames).
    /// </summary>
    /// <param name="srcTextures">Array of 3 textures: previous, current, and next frames.</param>
    public void SetInput(params IEffectTexture[] srcTextures)
    {
        ArgumentNullException.ThrowIfNull(srcTextures, nameof(srcTextures));
        // Order matters: the textures go to slots 0, 1 and 2 as previous, current and next.
        ArgumentOutOfRangeException.ThrowIfNotEqual(srcTextures.Length, 3, nameof(srcTextures));
        using var _ = SyncRoot.EnterScope();

        _computeShaderResources[0] = srcTextures[0].ShaderResource;
        _computeShaderResources[1] = srcTextures[1].ShaderResource;
        _computeShaderResources[2] = srcTextures[2].ShaderResource;
    }

    /// <summary>
    /// Sets the input textures for YADIF (3 consecutive frames).
    /// </summary>
    /// <param name="prevTexture">Previous frame.</param>
    /// <param name="curTexture">Current frame.</param>
    /// <param name="nextTexture">Next frame.</param>
    public void SetInput(IEffectTexture prevTexture, IEffectTexture curTexture, IEffectTexture nextTexture)
    {
        // Unlike the params overload, no null check is done here, so a null texture throws only on
        // dereference.
        using var _ = SyncRoot.EnterScope();

        this._computeShaderResources[0] = prevTexture.ShaderResource;
        this._computeShaderResources[1] = curTexture.ShaderResource;
        this._computeShaderResources[2] = nextTexture.ShaderResource;
    }

    /// <summary>
    /// Updates the YADIF parameters.
    /// </summary>
    /// <param name="width">Frame width.</param>
    /// <param name="height">Frame height.</param>
    /// <param name="parity">Parity (0 = current field, 1 = previous field).</param>
    /// <param name="tff">Top field first.</param>
    public void UpdateParameters(uint width, uint height, uint parity, uint tff)
    {
        using var _ = SyncRoot.EnterScope();
        SetParametersCore(width, height, parity, tff);
    }


    /// <summary>
    /// Updates the YADIF parameters based on the field order.
    /// </summary>
    /// <param name="width">Frame width.</param>
    /// <param name="height">Frame height.</param>
    /// <param name="parity">Parity (0 = current field, 1 = previous field).</param>
    /// <param name="frameInterlaceOptions">Original interlace options</param>
    /// <param name="fieldOrderOverride">Optional order field override.</param>
    public void UpdateParameters(
        uint width,
        uint height,
        uint parity,
        InterlaceOptions frameInterlaceOptions,
        YadifFieldOrder fieldOrderOverride = YadifFieldOrder.Auto)
    {
        // An explicit override wins; Auto falls back to the frame metadata.
        var isTopFieldFirst = YadifFieldOrderHelper.ResolveIsTopFieldFirst(fieldOrderOverride, frameInterlaceOptions);
		UpdateParameters(width, height, parity, YadifFieldOrderHelper.ToShaderTffValue(isTopFieldFirst));
    }

	/// <summary>
	/// Updates the YADIF parameters for frame 1.
	/// </summary>
	/// <param name="width">Frame width.</param>
	/// <param name="height">Frame height.</param>
	/// <param name="tff">Top field first.</param>
	public void UpdateParametersForFirstField(uint width, uint height, bool tff)
	{
		using var _ = SyncRoot.EnterScope();
        // The first field interpolates the current field when top field first (parity 0) and the
        // previous field when bottom field first (parity 1).
        this.SetParametersCore(width, height, parity: tff ? 0u : 1u, tff: tff ? 1u : 0u);
    }

	/// <summary>
	/// Updates the YADIF parameters for the second field.
	/// </summary>
	/// <param name="width">Frame width.</param>
	/// <param name="height">Frame height.</param>
	/// <param name="tff">Top field first.</param>
	public void UpdateParametersForSecondField(uint width, uint height, bool tff)
    {
        using var _ = SyncRoot.EnterScope();
        // The second field flips the parity of the first, so the two calls together give both
        // fields of a frame.
        SetParametersCore(width, height, parity: tff ? 1u : 0u, tff: tff ? 1u : 0u);
    }

	/// <summary>
	/// Callers must hold SyncRoot; the public wrappers take it before calling.
	/// </summary>
	protected void SetParametersCore(uint width, uint height, uint parity, uint tff)
    {
        var outParam = new YadifParameters
        {
            Width = width,
            Height = height,
            Parity = parity,
            Tff = tff,
            SkipSpatialCheck = this.SkipSpatialCheck,
        };

        this._parameters.Value = outParam;

        // Calculate dispatch dimensions
        this.DispatchX = (int)Math.Ceiling(width / (double)ThreadGroupSize);
        this.DispatchY = (int)Math.Ceiling(height / (double)ThreadGroupSize);
        this.DispatchZ = 1;
    }

    public override void Dispose()
    {
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            // Takes the lock so the buffer is not disposed while another thread is writing
            // parameters.
            using var _ = SyncRoot.EnterScope();
            this._parameters.Dispose();
        }
        finally
        {
            base.Dispose();
            this._isDisposed = true;
        }
    }
}
