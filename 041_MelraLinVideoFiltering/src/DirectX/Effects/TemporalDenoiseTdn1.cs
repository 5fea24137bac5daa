/*
 * Temporal video denoising on the GPU, done as two passes per frame. The combine pass blends the
 * current source with a stored history texture into the destination through a full-screen pixel
 * shader. The copy pass then overwrites that history with either the destination or the source.
 * SetInputOutput must run before the passes render: it sizes the history texture, configures both
 * passes and registers a callback that marks history valid and advances the frame counter after
 * each copy. Tuning properties edit the combine pass's constant-buffer struct, and one lock
 * serialises reconfiguration, debug-mode swaps and disposal.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Utils.Types;

using Log = MotionCatalyst.Logging.Log;


using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

using TelnoRen.Utilities.Ref;

using Device = SharpDX.Direct3D11.Device;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class TemporalDenoiseTdn1 : IEffectSimple
{
	public float Strength
	{
		get => _combinePass.Params.Strength;
		set 
		{ 
			// Params hands back a copy of the struct, so changing a field on it alone would be
			// lost; the whole struct is written back so the constant buffer's setter sees the
			// change. The other tuning setters follow the same read, modify and write-back
			// pattern.
			var p = _combinePass.Params; 
			p.Strength = value; 
			_combinePass.Params = p; 
		}
	}
	
	public float SigmaMotion
	{
		get => _combinePass.Params.SigmaMotion;
		set 
		{ 
			var p = _combinePass.Params; 
			p.SigmaMotion = value; 
			_combinePass.Params = p; 
		}
	}
	
	public float MinBlend
	{
		get => _combinePass.Params.MinBlend;
		set 
		{ 
			var p = _combinePass.Params; 
			p.MinBlend = value; 
			_combinePass.Params = p; 
		}
	}
	
	public float MaxBlend
	{
		get => _combinePass.Params.MaxBlend;
		set 
		{ 
			var p = _combinePass.Params; 
			p.MaxBlend = value; 
			_combinePass.Params = p; 
		}
	}
	
	public float ClampK
	{
		get => _combinePass.Params.ClampK;
		set 
		{ 
			var p = _combinePass.Params; 
			p.ClampK = value; 
			_combinePass.Params = p; 
		}
	}
	
	public float EdgeStop
	{
		get => _combinePass.Params.EdgeStop;
		set 
		{ 
			var p = _combinePass.Params; 
			p.EdgeStop = value; 
			_combinePass.Params = p; 
		}
	}
	
	public bool UseFilteredHistory
	{
		// Bit 0 matches F_UseFilteredHistory in TdnParams; for example, Flags 0x7F with the setter
		// given false becomes 0x7E. SetInputOutput reads this flag to pick the copy source, so
		// changing it affects which texture feeds the history only on the next SetInputOutput
		// call.
		get => (_combinePass.Params.Flags & 1u) != 0;
		set 
		{ 
			var p = _combinePass.Params; 
			p.Flags = value ? (p.Flags | 1u) : (p.Flags & ~1u); 
			_combinePass.Params = p; 
		}
	}
	
	public VideoTemporalDenoiseDebugModeEnum DebugMode
	{
		get => _debugMode;
		set
		{
			// The debug mode is baked into the shader source, so a change needs a whole new
			// combine pass; an unchanged value returns early and avoids that rebuild.
			if (_debugMode == value)
				return;

			using (_syncRoot.EnterScope())
			{
				// The new pass is built before the old one is disposed, so an exception here
				// leaves the old pass and mode in place. The new pass starts from the Medium
				// preset and has no textures until SetInputOutput configures it again.
				var newPass = CreateCombinePass(value);
				_combinePass.Dispose();
				_combinePass = newPass;
				_debugMode = value;
				// _passes still holds the old pass reference, so the array is rebuilt around the
				// new one.
				_passes = new IEffectPass[]
				{
					_combinePass,
					_historyCopyPass
				};
			}
		}
	}

	private readonly Lock _syncRoot = new();
	/// <summary>
	/// The effect owns the reference it was given and releases it in Dispose, or in the constructor
	/// if the combine pass cannot be built. Each pass takes its own share.
	/// </summary>
	private readonly Ref<Device> _device;
	private readonly IShaderCompiler _shaderCompiler;

	private CombinePass _combinePass;
	private readonly HistoryCopyPass _historyCopyPass;

	private Texture2D? _historyTex;
	private ShaderResourceView? _historySrv;

	/// <summary>
	/// Becomes true only in the history copy callback; ResetHistory and a rebuilt history texture
	/// clear it. While it is false, the shader receives HistoryValid = 0.
	/// </summary>
	private bool _hasHistory;
	/// <summary>
	/// Incremented after every history copy and never reset, so it wraps past uint.MaxValue.
	/// </summary>
	private uint _frameIndex;
	private VideoTemporalDenoiseDebugModeEnum _debugMode;

	private ImageFormat _inputFormat = new(
		ImagePixelFormatEnum.Nv12,
		ColorRange.Limited,
		ColorSpace.Bt709); // Default to NV12 Limited

	private IEffectPass[] _passes;
	private ImageFormat _outputFormat = new(
		ImagePixelFormatEnum.Nv12,
		ColorRange.Limited,
		ColorSpace.Bt709);

	public TemporalDenoiseTdn1(Ref<Device> device, IShaderCompiler shaderCompiler, VideoTemporalDenoiseDebugModeEnum debugMode = VideoTemporalDenoiseDebugModeEnum.None)
	{
		_device = device;
		_shaderCompiler = shaderCompiler;
		_debugMode = debugMode;

		try
		{
			// A failure here releases the device reference before rethrowing, because the caller
			// passed ownership of it.
			_combinePass = CreateCombinePass(debugMode);
		}
		catch
		{
			_device.Dispose();
			throw;
		}

		_historyCopyPass = new HistoryCopyPass(_device);

		// Order matters: the combine pass must read last frame's history before the copy pass
		// overwrites it with this frame.
		_passes = new IEffectPass[]
		{
			_combinePass,
			_historyCopyPass
		};

		// Default preset
		ApplyPreset(VideoTemporalDenoiseProfileEnum.Medium);
	}

	private CombinePass CreateCombinePass(VideoTemporalDenoiseDebugModeEnum debugMode)
	{
		// The pass gets its own device share; if its constructor throws, nothing else holds that
		// share, so it is released here.
		var deviceShare = _device.Share();
		try
		{
			// The lambda reads _hasHistory and _frameIndex each time it is invoked, so the pass
			// sees later changes without being reconfigured.
			return new CombinePass(deviceShare, _shaderCompiler, debugMode, () => PerFrameState);
		}
		catch
		{
			deviceShare.Dispose();
			throw;
		}
	}

	public void ApplyPreset(VideoTemporalDenoiseProfileEnum profile)
	{
		_combinePass.Params = CombinePass.TdnParams.Preset(profile);
	}

	public void ResetHistory()
	{
		// Only the flag is cleared; the texture keeps its old pixels but the shader is told they
		// are invalid until the next copy sets the flag again. The frame index keeps counting.
		_hasHistory = false;
	}

	private (bool HistoryValid, uint FrameIndex) PerFrameState => (_hasHistory, _frameIndex);

	public Size GetOutputSize(Size inputSize) => inputSize;

	public ImageFormat InputFormat => _inputFormat;
	public ImageFormat OutputFormat => _outputFormat;

	public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);

		using (_syncRoot.EnterScope())
		{
			// Half-float RGBA sources are labelled RgbAdpcm and every other format is treated as
			// Nv12; range and color space are always Limited and Bt709.
			ImagePixelFormatEnum pixelFormat = srcTexture.Texture.Description.Format switch {
				Format.R16G16B16A16_Float => ImagePixelFormatEnum.RgbAdpcm,
				_ => ImagePixelFormatEnum.Nv12,
			};
				
			_inputFormat = new ImageFormat(pixelFormat, ColorRange.Limited, ColorSpace.Bt709);
			_outputFormat = _inputFormat;

			EnsureHistoryTexture(srcTexture);

			var snapshot = new Size(
				srcTexture.Texture.Description.Width,
				srcTexture.Texture.Description.Height);
			// The flag and index passed here seed the env buffer, but PerFrameEnvBuffer reloads
			// both from PerFrameState when it uploads, so copy-callback changes still reach the
			// shader.
			_combinePass.Configure(snapshot, srcTexture, _historySrv!, dstTexture, _hasHistory, _frameIndex);

			// Copying the destination feeds the denoised output back as next frame's history, so
			// filtering accumulates; copying the source keeps unfiltered history. CopyResource
			// needs matching size and format, and the history is built from the source
			// description.
			var historyContent = UseFilteredHistory ? dstTexture.Texture : srcTexture.Texture;
			_historyCopyPass.Configure(_historyTex!, historyContent, () =>
			{
				_hasHistory = true;
				_frameIndex++;
			});
		}
	}

	public IEffectPass[] Passes => _passes;

	private void EnsureHistoryTexture(IEffectTexture src)
	{
		var d = src.Texture.Description;
		// An existing history is reused only when width, height and format all match; for example,
		// 1920x1080 input followed by 1280x720 rebuilds it, and the first frame at the new size
		// runs with HistoryValid = 0.
		if (_historyTex != null &&
		    _historySrv != null &&
		    _historyTex.Description.Width == d.Width &&
		    _historyTex.Description.Height == d.Height &&
		    _historyTex.Description.Format == d.Format)
			return;

		_historySrv?.Dispose();
		_historyTex?.Dispose();
		_historySrv = null!;
		_historyTex = null!;
		_hasHistory = false;

		var desc = new Texture2DDescription
		{
			Width = d.Width,
			Height = d.Height,
			ArraySize = 1,
			MipLevels = 1,
			Format = d.Format,
			BindFlags = BindFlags.ShaderResource,
			CpuAccessFlags = CpuAccessFlags.None,
			SampleDescription = new SampleDescription(1, 0),
			Usage = ResourceUsage.Default,
			OptionFlags = ResourceOptionFlags.None
		};

		_historyTex = new Texture2D(_device.Value, desc);
		_historySrv = new ShaderResourceView(_device.Value, _historyTex);
	}

	/// <summary>
	/// Full-screen pixel-shader pass whose vertex and pixel shaders come from one embedded source
	/// with entry points "VS" and "PS", generated for the given debug mode.
	/// </summary>
	private sealed class CombinePass : EffectSinglePassDxShader
	{
		private const string ShaderResourceName = "DirectX.Effects.TemporalDenoiseTdn1.hlsl";
		

		private readonly PerFrameEnvBuffer _env;
		private readonly ShaderConstantBuffer<TdnParams> _params;
		private ShaderResourceView[]? _psResources;
		private RenderTargetView[]? _rtv;
		private VertexSystemFullScreenPosUv? _vs;
		private ImageFormat _format;
		private readonly SamplerState _sampler;

		public CombinePass(
			Ref<Device> device,
			IShaderCompiler compiler,
			VideoTemporalDenoiseDebugModeEnum debugMode,
			Func<(bool HistoryValid, uint FrameIndex)> perFrameState)
			: base(
				device,
				compiler,
				new TemporalDenoiseTdn1ShaderSource(debugMode, ShaderResourceName, "PS"),
				new TemporalDenoiseTdn1ShaderSource(debugMode, ShaderResourceName, "VS"),
				null,
				"vs_5_0",
				"ps_5_0",
				"cs_5_0"
			)
		{
			_env = new PerFrameEnvBuffer(device.Value, perFrameState);
			_params = new ShaderConstantBuffer<TdnParams>(
				device: device.Value,
				value: TdnParams.Preset(VideoTemporalDenoiseProfileEnum.Medium),
				resourceUsage: ResourceUsage.Default,
				cpuAccessFlags: CpuAccessFlags.None
			);

			var samplerDesc = new SamplerStateDescription
			{
				Filter = Filter.MinMagMipPoint,
				AddressU = TextureAddressMode.Clamp,
				AddressV = TextureAddressMode.Clamp,
				AddressW = TextureAddressMode.Clamp,
				BorderColor = Color.Black,
				ComparisonFunction = Comparison.Never,
				MinimumLod = 0,
				MaximumLod = float.MaxValue
			};

			_sampler = new SamplerState(device.Value, samplerDesc);

			// The env buffer goes to both stages; the tuning parameters are needed only by the
			// pixel shader.
			PixelShaderConstantBuffers = [_env, _params];
			VertexShaderConstantBuffers = [_env];
			SamplerState = _sampler;
		}

		public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
		public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

		public override SamplerState? SamplerState { get; protected set; }

		/// <summary>
		/// These arrays stay null until Configure runs, so the pass must not render before
		/// SetInputOutput.
		/// </summary>
		public override ShaderResourceView[] PixelShaderResources => _psResources!;
		public override RenderTargetView[] RenderTargets => _rtv!;
		public override IVertexSystem VertexSystem => _vs!;
		public override ShaderResourceView[]? VertexShaderResources => null;

		public TdnParams Params
		{
			get => _params.Value;
			set => _params.Value = value;
		}

		public void Configure(
			Size size,
			IEffectTexture src,
			ShaderResourceView historySrv,
			IEffectTexture dst,
			bool historyValid,
			uint frameIndex)
		{
			// The vertex system depends on frame size, so it is rebuilt only when the size
			// changes. Clearing the field first keeps a disposed object out of it if the new
			// constructor throws.
			if (_vs == null || _vs.Size != size)
			{
				_vs?.Dispose();
				_vs = null;
				_vs = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size, flip: false, mirror: false);
			}

			var envParams = _env.Value;
			// Size of one texel in UV units; for 1920x1080 that is about (0.000521, 0.000926). The
			// per-frame upload keeps this value and replaces only the history flag and frame
			// index.
			envParams.PixelSize = new Vector2(1f / size.Width, 1f / size.Height);
			envParams.HistoryValid = historyValid ? 1u : 0u;
			envParams.FrameIndex = frameIndex;
			_env.Value = envParams;

			_psResources = new[] { src.ShaderResource, historySrv };
			_rtv = new[] { dst.RenderTarget };

			var pixelFormat = src.Texture.Description.Format switch
			{
				Format.R16G16B16A16_Float => ImagePixelFormatEnum.RgbAdpcm,
				_ => ImagePixelFormatEnum.Nv12,
			};

			_format = new ImageFormat(pixelFormat, ColorRange.Limited, ColorSpace.Bt709);
			Output = dst;
		}

		public override ImageFormat InputFormat => _format;
		public override ImageFormat OutputFormat => _format;

		public override void Dispose()
		{
			_vs?.Dispose();
			_sampler?.Dispose();

			_env.Dispose();
			_params.Dispose();

			base.Dispose();
		}

		/// <summary>
		/// Per-frame environment parameters (history validity, frame index, pixel size).
		/// </summary>
		private record struct EnvParams
		{
			public Vector2 PixelSize;
			public uint HistoryValid;
			public uint FrameIndex;
		}

		/// <summary>
		/// Wrapper that automatically injects per-frame environment parameters (history validity, frame index)
		/// before each shader invocation, while keeping the shader code unchanged.
		/// This is a Decorator pattern implementation.
		/// </summary>
		private sealed class PerFrameEnvBuffer : IShaderBuffer
		{
			private readonly ShaderConstantBuffer<EnvParams> _inner;
			private readonly Func<(bool HistoryValid, uint FrameIndex)> _perFrameState;

			public PerFrameEnvBuffer(
				Device device,
				Func<(bool HistoryValid, uint FrameIndex)> perFrameState)
			{
				_inner = new ShaderConstantBuffer<EnvParams>(
					device: device,
					value: default,
					resourceUsage: ResourceUsage.Default,
					cpuAccessFlags: CpuAccessFlags.None
				);

				_perFrameState = perFrameState;
			}

			public EnvParams Value
			{
				get => _inner.Value;
				set => _inner.Value = value;
			}

			public SharpDX.Direct3D11.Buffer Buffer => _inner.Buffer;

			/// <summary>
			/// Uploads per-frame data (history flag, frame index) to GPU.
			/// Only updates GPU buffer if values have changed.
			/// </summary>
			public void UpdateResource(DeviceContext deviceContext)
			{
				var (hasHistory, frameIndex) = _perFrameState();

				var newHistoryValid = hasHistory ? 1u : 0u;
				var newFrameIndex = frameIndex;

				var currentVal = _inner.Value;
				// Value is reassigned only when the history flag or frame index differs from what
				// the buffer holds; PixelSize keeps the value Configure set.
				if (currentVal.HistoryValid != newHistoryValid || currentVal.FrameIndex != newFrameIndex)
				{
					currentVal.HistoryValid = newHistoryValid;
					currentVal.FrameIndex = newFrameIndex;
					_inner.Value = currentVal;
				}

				_inner.UpdateResource(deviceContext);
			}

			public void Dispose()
			{
				_inner.Dispose();
			}
		}

		/// <summary>
		/// Layout is twelve floats, Flags and three pads, each 4 bytes, for 64 bytes in total, a
		/// multiple of the 16 bytes constant buffers require. Field order must match the shader's
		/// buffer.
		/// </summary>
		internal record struct TdnParams
		{
			public float Strength;        // overall denoise strength
			public float SigmaMotion;     // how fast weight decays with motion (motion is normalized in shader)
			public float MinBlend;        // floor: ensures some temporal smoothing even at low confidence
			public float MaxBlend;        // cap: limits ghosting (0.80-0.95 typical for video)
			public float ClampK;          // YUV clamp width (in normalized luma units)
			public float EdgeStop;        // edge-stop threshold for spatial filter (luma units)
			public float ChromaSigma;     // Gaussian sigma for chroma guide weighting (in normalized units)
			public float GatePow;         // confidence shaping

			public float StaticBoost;     // how much to boost when “static”
			public float StaticVarSigma;  // variance gate sigma (in luma units^2-ish)
			public float ReactiveK;       // history-vs-current reactive mask strength
			public float JitterStrength;  // 0..1, deliberately a bit higher for 'dirty' look

			public uint Flags;

			public uint _Pad0;
			public uint _Pad1;
			public uint _Pad2;

			// Flags (must match HLSL)
			private const uint F_UseFilteredHistory = 1u << 0; // else use original history
			private const uint F_UseColorMotion = 1u << 1;
			private const uint F_UseStaticBoost = 1u << 2;
			private const uint F_UseReactiveMask = 1u << 3;
			private const uint F_UseTemporalJitter = 1u << 4;
			private const uint F_UseHistoryClamp = 1u << 5;
			private const uint F_UseGradMaxEdge = 1u << 6;     // bitstep "grad-max" edge stop

			/// <summary>
			/// ORs the given bits together; Gentle's three flags give 1 + 2 + 64 = 67 (0x43), and
			/// the seven flags of the other presets give 127 (0x7F).
			/// </summary>
			private static uint F(params uint[] fs)
			{
				uint x = 0;
				foreach (var f in fs) x |= f;
				return x;
			}

			/// <summary>
			/// From Gentle through Bitstep, Strength rises from 0.70 to 1.50, SigmaMotion falls
			/// from 0.10 to 0.04 and MaxBlend rises from 0.65 to 0.92. Default and any unlisted
			/// value return the Medium values.
			/// </summary>
			public static TdnParams Preset(VideoTemporalDenoiseProfileEnum p)
			{
				switch (p)
				{
					case VideoTemporalDenoiseProfileEnum.Gentle:
						return new TdnParams
						{
							Strength = 0.70f,
							SigmaMotion = 0.10f,
							MinBlend = 0.00f,
							MaxBlend = 0.65f,
							ClampK = 0.00f,          // YUV: disabled
							EdgeStop = 0.26f,
							ChromaSigma = 0.14f,
							GatePow = 2.0f,
							StaticBoost = 0.00f,
							StaticVarSigma = 0.020f,
							ReactiveK = 12.0f,
							JitterStrength = 0.00f,
							Flags = F(F_UseFilteredHistory, F_UseColorMotion, F_UseGradMaxEdge)
						};

					case VideoTemporalDenoiseProfileEnum.Medium:
						return new TdnParams
						{
							Strength = 0.90f,
							SigmaMotion = 0.08f,
							MinBlend = 0.04f,
							MaxBlend = 0.80f,
							ClampK = 0.015f,         // YUV: mild spike killer
							EdgeStop = 0.24f,
							ChromaSigma = 0.14f,
							GatePow = 2.0f,
							StaticBoost = 0.10f,
							StaticVarSigma = 0.020f,
							ReactiveK = 12.0f,
							JitterStrength = 0.15f,
							Flags = F(F_UseFilteredHistory, F_UseColorMotion, F_UseGradMaxEdge, F_UseStaticBoost, F_UseTemporalJitter, F_UseReactiveMask, F_UseHistoryClamp)
						};

					case VideoTemporalDenoiseProfileEnum.Strong:
						return new TdnParams
						{
							// “Bitstep”-inspired; tuned conservative by default.
							Strength = 1.30f,
							SigmaMotion = 0.05f,
							MinBlend = 0.00f,
							MaxBlend = 0.88f,
							ClampK = 0.015f,         // YUV: mild spike killer
							EdgeStop = 0.20f,
							ChromaSigma = 0.14f,
							GatePow = 2.0f,
							StaticBoost = 0.16f,
							StaticVarSigma = 0.020f,
							ReactiveK = 12.0f,
							JitterStrength = 0.30f,
							Flags = F(F_UseFilteredHistory, F_UseColorMotion, F_UseGradMaxEdge, F_UseStaticBoost, F_UseTemporalJitter, F_UseReactiveMask, F_UseHistoryClamp)
						};

					case VideoTemporalDenoiseProfileEnum.Bitstep:
						return new TdnParams
						{
							// Closer to “Bitstep wants stronger”, but still safe on YUV.
							Strength = 1.50f,
							SigmaMotion = 0.04f,
							MinBlend = 0.00f,
							MaxBlend = 0.92f,
							ClampK = 0.018f,
							EdgeStop = 0.18f,
							ChromaSigma = 0.14f,
							GatePow = 2.0f,
							StaticBoost = 0.20f,
							StaticVarSigma = 0.020f,
							ReactiveK = 12.0f,
							JitterStrength = 0.35f,
							Flags = F(F_UseFilteredHistory, F_UseColorMotion, F_UseGradMaxEdge, F_UseStaticBoost, F_UseTemporalJitter, F_UseReactiveMask, F_UseHistoryClamp)
						};

					case VideoTemporalDenoiseProfileEnum.Default:
					default:
						// Same values as Medium.
						return new TdnParams
						{
							Strength = 0.90f,
							SigmaMotion = 0.08f,
							MinBlend = 0.04f,
							MaxBlend = 0.80f,
							ClampK = 0.015f,
							EdgeStop = 0.24f,
							ChromaSigma = 0.14f,
							GatePow = 2.0f,
							StaticBoost = 0.10f,
							StaticVarSigma = 0.020f,
							ReactiveK = 12.0f,
							JitterStrength = 0.15f,
							Flags = F(F_UseFilteredHistory, F_UseColorMotion, F_UseGradMaxEdge, F_UseStaticBoost, F_UseTemporalJitter, F_UseReactiveMask, F_UseHistoryClamp)
						};
				}
			}
		}
	}

	/// <summary>
	/// Copies the current frame (filtered or original) to the previous-frame history buffer after rendering.
	/// </summary>
	private sealed class HistoryCopyPass : IEffectPassCustom
	{
		private readonly Ref<Device> _device;
		private Texture2D? _historyDest;
		private Texture2D? _copySource;
		private Action? _onAfterCopy;

		public HistoryCopyPass(Ref<Device> device)
		{
			// Keeps its own device share and releases only that share on disposal.
			_device = device.Share();
		}

		public IEffectTexture? Output => null;
		public RawColor4? RenderBackground => null;

		/// <summary>
		/// Stores references only; the history belongs to the effect and the copy source belongs to
		/// the caller's textures.
		/// </summary>
		public void Configure(Texture2D historyDest, Texture2D copySource, Action onAfterCopy)
		{
			_historyDest = historyDest;
			_copySource = copySource;
			_onAfterCopy = onAfterCopy;
		}

		public void Render(DeviceContext deviceContext)
		{
			if (_historyDest == null || _copySource == null)
			{
				// Without configuration, the callback is also skipped, so history stays invalid
				// and the frame index does not advance.
				Log.Video.Error("HistoryCopyPass: Skipping render - textures not configured");
				return;
			}

			deviceContext.CopyResource(_copySource, _historyDest);
			
			// Runs only after the copy is issued, so history is marked valid only once the texture
			// has been given a frame.
			_onAfterCopy?.Invoke();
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
		// The passes are disposed first, releasing their device shares, then the history
		// resources, then the effect's own device reference last.
		using var _ = _syncRoot.EnterScope();
		_combinePass.Dispose();
		_historyCopyPass.Dispose();
		_historySrv?.Dispose();
		_historyTex?.Dispose();
		_historySrv = null;
		_historyTex = null;
		_hasHistory = false;
		_device.Dispose();
	}
}
