/*
 * Converts a batch of BGRA textures into one raw GPU buffer laid out as a tensor of three planes
 * per image, in float32, float16 or byte elements. The outer effect allocates the buffer and a raw
 * UAV over it, then splits the batch into compute passes of at most 16 textures that all write
 * through that same UAV, each with its own batch offset. SetInput slices the caller's texture
 * array across the passes in order, UpdateParameters fills each pass's constant buffer and
 * dispatch counts, and Render runs the passes in list order. The shader source class generates one
 * texture declaration and one switch case per input and substitutes them into an embedded HLSL
 * template.
 */
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

/// <summary>
/// Owns the output buffer, its UAV, the passes and one device reference, and releases all of them
/// in Dispose.
/// </summary>
public sealed class BgraToTensorCompute : IEffectSimple
{
	/// <summary>
	/// Each pass binds one shader resource view per texture at registers t0 upward, so this caps a
	/// pass at 16 views; a batch of 40 becomes passes of 16, 16 and 8 with offsets 0, 16 and 32.
	/// </summary>
	private const int MaxTexturesPerPass = 16;

	private readonly uint _batchSize;
	private readonly Ref<Device> _device;
	private readonly ImageFormat _outputImageFormat;
	private readonly UnorderedAccessView _outputUav;
	private readonly List<BgraToTensorComputePass> _passes;

	public BgraToTensorCompute(Ref<Device> device, IShaderCompiler shaderCompiler, ImageMediaType inputMediaType,
		ImageFormat outputImageFormat, uint batchSize)
	{
		_device = device;
		_outputImageFormat = outputImageFormat;
		_batchSize = batchSize;
		// For 640x480 input and a batch of 4 the media type is 640x1920, while OutputImageSize
		// below also multiplies by the three planes, giving 640x5760.
		var outSize = GetOutputMediaTypeSize(outputImageFormat.PixelFormat, inputMediaType.Size, batchSize);
		OutputMediaType = ImageMediaType.Cache.CreateCached(outputImageFormat, outSize, false, inputMediaType.PixelAR);
		OutputImageSize = GetTensorTextureSize(outputImageFormat.PixelFormat, inputMediaType.Size, batchSize);
		var bufferSize = GetBufferSize(outputImageFormat.PixelFormat, inputMediaType.Size, batchSize);
		var bufferDesc = new BufferDescription
		{
			BindFlags = BindFlags.UnorderedAccess,
			CpuAccessFlags = CpuAccessFlags.None,
			OptionFlags = ResourceOptionFlags.BufferAllowRawViews,
			SizeInBytes = bufferSize,
			Usage = ResourceUsage.Default,
			StructureByteStride = 0
		};

		// Assigned before the try so the catch block can iterate it even when buffer or UAV
		// creation throws before the real list exists.
		_passes = [];

		try
		{
			OutputBuffer = new Buffer(device.Value, bufferDesc);
			// The buffer is byte-addressed as 32-bit elements; GetBufferSize rounds the size up to
			// a multiple of 4, so dividing by 4 drops no trailing bytes.
			_outputUav = new UnorderedAccessView(device.Value, OutputBuffer,
				new UnorderedAccessViewDescription
				{
					Format = Format.R32_Typeless,
					Dimension = UnorderedAccessViewDimension.Buffer,
					Buffer = new UnorderedAccessViewDescription.BufferResource
					{
						FirstElement = 0,
						ElementCount = bufferSize / 4,
						Flags = UnorderedAccessViewBufferFlags.Raw
					}
				});

			// Pre-calculate pass count to avoid unnecessary list resizing
			var passCount = (int)Math.Ceiling(batchSize / (double)MaxTexturesPerPass);
			_passes = new List<BgraToTensorComputePass>(passCount);

			Passes = new IEffectPass[passCount];
			for (uint i = 0; i < passCount; i++)
			{
				// Stays positive because i is below passCount; for a batch of 40 the third pass
				// gets Min(16, 40 - 32) = 8.
				var passBatchSize = Math.Min(MaxTexturesPerPass, batchSize - i * MaxTexturesPerPass);
				// Each pass takes its own shared device reference; if the pass constructor throws,
				// that reference is released here, because the outer catch only disposes passes
				// already added to the list.
				var passDevice = device.Share();
				BgraToTensorComputePass pass;
				try
				{
					pass = new BgraToTensorComputePass(passDevice, shaderCompiler, passBatchSize,
						i * MaxTexturesPerPass, _outputUav, OutputMediaType.ImageFormat.PixelFormat);
				}
				catch
				{
					passDevice.Dispose();
					throw;
				}

				_passes.Add(pass);
				Passes[i] = pass;
			}
		}
		catch
		{
			// Cleanup mirrors Dispose: passes first, then the view, then the buffer, and the
			// exception is rethrown.
			foreach (var p in _passes)
				p.Dispose();
			_outputUav?.Dispose();
			OutputBuffer?.Dispose();
			throw;
		}
	}

	public Buffer OutputBuffer { get; }
	public Size OutputImageSize { get; }
	public ImageMediaType OutputMediaType { get; }
	public IEffectPass[] Passes { get; }


	/// <summary>
	/// All three supported formats stack the batch vertically as width by height times batch; any
	/// other format throws.
	/// </summary>
	public static Size GetOutputMediaTypeSize(ImagePixelFormatEnum pixelFormat, Size size, uint batchSize)
	{
		return pixelFormat switch
		{
			ImagePixelFormatEnum.Float32 => new Size(size.Width, (int)(size.Height * batchSize)),
			ImagePixelFormatEnum.Float16 => new Size(size.Width, (int)(size.Height * batchSize)),
			ImagePixelFormatEnum.U8 => new Size(size.Width, (int)(size.Height * batchSize)),
			_ => throw new ArgumentOutOfRangeException()
		};
	}

	public static Size GetTensorTextureSize(ImagePixelFormatEnum pixelFormat, Size size, uint batchSize)
	{
		return pixelFormat switch
		{
			// Tensor output sized for the full batch.
			ImagePixelFormatEnum.Float32 => new Size(size.Width, (int)(size.Height * 3 * batchSize)),
			ImagePixelFormatEnum.Float16 => new Size(size.Width, (int)(size.Height * 3 * batchSize)),
			ImagePixelFormatEnum.U8 => new Size(size.Width, (int)(size.Height * 3 * batchSize)),
			_ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, "Unsupported pixel format")
		};
	}

	public ImageFormat InputFormat => new(
		ImagePixelFormatEnum.B8G8R8A8_UNorm,
		ColorRange.Full,
		ColorSpace.sRGB);

	public ImageFormat OutputFormat => _outputImageFormat;

	public void Render(DeviceContext deviceContext)
	{
		foreach (var pass in _passes)
			pass.RenderPass(deviceContext);
	}

	public void SetInput(IEffectTexture inputTextures)
	{
		// Only valid for a batch of one, where the single pass receives the texture.
		ArgumentOutOfRangeException.ThrowIfNotEqual(1u, _batchSize);
		_passes[0].SetInput(inputTextures);
	}

	public void SetInput(IEffectTexture[] inputTextures)
	{
		ArgumentNullException.ThrowIfNull(inputTextures);
		if (inputTextures.Length != _batchSize)
		{
			throw new ArgumentException("Input textures count must match batch size.");
		}

		// Textures are handed out in order, so 40 inputs give the first pass indices 0 to 15, the
		// second 16 to 31 and the third 32 to 39, matching each pass's batch offset.
		var textureOffset = 0;
		foreach (var pass in _passes)
		{
			var passInputCount = (int)pass.BatchSize;
			var passInputTextures = new IEffectTexture[passInputCount];
			Array.Copy(inputTextures, textureOffset, passInputTextures, 0, passInputCount);
			pass.SetInput(passInputTextures);
			textureOffset += passInputCount;
		}
	}

	public void UpdateParameters(Vector2 inputSize, uint batchSize, Vector4 subtract, Vector4 divide)
	{
		// The batchSize argument is not used here; inputSize is truncated to unsigned integers
		// inside each pass.
		foreach (var pass in _passes)
		{
			// Pass each pass its own batch size (clamped to MaxTexturesPerPass) so the compute dispatch
			// only iterates the valid range; the offset feeds the output UAV.
			pass.UpdateParameters(inputSize, pass.BatchSize, subtract, divide);
		}
	}

	private static int GetBufferSize(ImagePixelFormatEnum pixelFormat, Size size, uint batchSize)
	{
		var elementSize = pixelFormat switch
		{
			ImagePixelFormatEnum.Float32 => sizeof(float),
			ImagePixelFormatEnum.Float16 => Marshal.SizeOf<System.Half>(),
			ImagePixelFormatEnum.U8 => sizeof(byte),
			_ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, "Unsupported pixel format")
		};

		// Computed in long so large inputs do not overflow int; float16 at 1920x1080 with a batch
		// of 16 is 1920*1080*3*2*16 = 199,065,600 bytes, and U8 at 1x1 with a batch of 1 is 3
		// bytes, aligned up to 4.
		var total = (long)size.Width * size.Height * 3 * elementSize * batchSize;
		// Align to 4 bytes for raw UAV (Format.R32_Typeless requires 4-byte aligned element count)
		var aligned = (total + 3) & ~3;
		if (aligned > int.MaxValue)
		{
			throw new ArgumentOutOfRangeException(nameof(size),
				"Tensor buffer exceeds 2 GB; split the batch or use 64-bit addressing.");
		}

		return (int)aligned;
	}

	/// <summary>
	/// These interface members are never assigned and stay null; the work is done through Passes.
	/// </summary>
	public RawColor4? RenderBackground { get; }
	public IEffectTexture Output { get; }
	public PixelShader PixelShader { get; }
	public VertexShader VertexShader { get; }
	public ComputeShader ComputeShader { get; }
	public IVertexSystem VertexSystem { get; }
	public SamplerState SamplerState { get; }
	public IShaderBuffer[] PixelShaderConstantBuffers { get; }
	public IShaderBuffer[] VertexShaderConstantBuffers { get; }
	public IShaderBuffer[] ComputeShaderConstantBuffers { get; }
	public RenderTargetView[] RenderTargets { get; }

	/// <summary>
	/// The tensor texture size of the input size for this pixel format and batch.
	/// </summary>
	public Size GetOutputSize(Size inputSize) => GetTensorTextureSize(_outputImageFormat.PixelFormat, inputSize, _batchSize);

	/// <summary>
	/// Passes first, since they reference the UAV, and the UAV references the buffer.
	/// </summary>
	public void Dispose()
	{
		foreach (var p in _passes)
			p.Dispose();
		_passes.Clear();
		_outputUav?.Dispose();
		OutputBuffer?.Dispose();
		// The device reference received by the constructor is released last, after everything
		// created from it.
		_device.Dispose();
	}
}

/// <summary>
/// A compute-only pass: vertex and pixel members return null, and it binds one view per input
/// texture, one constant buffer and the shared output UAV.
/// </summary>
internal sealed class BgraToTensorComputePass : EffectSinglePassDxShader, IEffectComputeShaderPass
{
	private const string ResourceName = "DirectX.Convert.Output.BgraToTensorCompute.hlsl";

	private readonly uint _batchOffset;
	private readonly ShaderResourceView[] _computeShaderResources;
	private readonly ImagePixelFormatEnum _outPixelFormat;
	private readonly ShaderConstantBuffer<Parameters> _parameters;

	/// <summary>
	/// Vertex and pixel shader sources are null; the compute entry point is named after the output
	/// pixel format, and with the default useTypedBuffer and the false texture flag the shader is
	/// built for raw buffer output.
	/// </summary>
	public BgraToTensorComputePass(Ref<Device> device, IShaderCompiler shaderCompiler, uint passBatchSize,
		uint batchOffset, UnorderedAccessView outputUav,
		ImagePixelFormatEnum outputImagePixelFormat, bool useTypedBuffer = false)
		: base(device, shaderCompiler,
			null,
			null,
			new BgraToTensorComputeShaderSource(ResourceName, GetShaderFunctionName(outputImagePixelFormat), passBatchSize, false, useTypedBuffer),
			"vs_5_0", "ps_5_0", "cs_5_0")
	{
		BatchSize = passBatchSize;
		// The index of this pass's first texture within the whole batch, written into the constant
		// buffer on every UpdateParameters call.
		_batchOffset = batchOffset;
		_outPixelFormat = outputImagePixelFormat;
		_parameters =
			new ShaderConstantBuffer<Parameters>(device.Value, default, ResourceUsage.Default,
				CpuAccessFlags.None);
		ComputeShaderConstantBuffers = [_parameters];
		// Allocated once and exposed by reference as ComputeShaderResources, so SetInput replaces
		// the bound views in place without reassigning the property.
		_computeShaderResources = new ShaderResourceView[passBatchSize];
		ComputeShaderResources = _computeShaderResources;
		ComputeShaderUnorderedAccessViews = [outputUav];
		Passes = [this];
	}

	public uint BatchSize { get; }

	public int DispatchX { get; private set; }
	public int DispatchY { get; private set; }
	public int DispatchZ { get; private set; }

	public IEffectPassDxShaderWithInputResources[] Passes { get; }

	public override IShaderBuffer[] PixelShaderConstantBuffers => null!;
	public override ShaderResourceView[] PixelShaderResources => null!;
	public override RenderTargetView[] RenderTargets => null!;
	public override SamplerState SamplerState { get; protected set; }
	public override IShaderBuffer[] VertexShaderConstantBuffers => null!;
	public override ShaderResourceView[] VertexShaderResources => null!;
	public override IVertexSystem VertexSystem => null!;

	public override ImageFormat InputFormat => new(
		ImagePixelFormatEnum.B8G8R8A8_UNorm,
		ColorRange.Full,
		ColorSpace.sRGB);

	public override ImageFormat OutputFormat => new(
		_outPixelFormat,
		ColorRange.Full,
		ColorSpace.sRGB);

	public override void Dispose()
	{
		_parameters?.Dispose();

		base.Dispose();
	}

	public void SetInput(IEffectTexture srcTexture)
	{
		ArgumentOutOfRangeException.ThrowIfNotEqual(1u, BatchSize);
		_computeShaderResources[0] = srcTexture.ShaderResource;
	}

	public void SetInput(IEffectTexture[] inputTextures)
	{
		// The texture count must equal this pass's batch size, the length fixed at construction.
		ArgumentOutOfRangeException.ThrowIfNotEqual(inputTextures.Length, _computeShaderResources.Length);
		for (var i = 0; i < inputTextures.Length; i++)
		{
			_computeShaderResources[i] = inputTextures[i].ShaderResource;
		}
	}

	public void UpdateParameters(Vector2 inputSize, uint batchSize, Vector4 subtract, Vector4 divide)
	{
		// PhysicalWidth, PhysicalHeight and the padding fields are left at zero.
		_parameters.Value = new Parameters
			{ InputSize = new UInt2((uint)inputSize.X, (uint)inputSize.Y), BatchSize = batchSize, Subtract = subtract, Divide = divide, BatchOffset = _batchOffset };
		// At 1920x1080 with 16 images, Float32 dispatches 240x135x16, Float16 120x135x48 and U8
		// 60x135x48; the two narrower formats use one Z slice per plane of each image.
		switch (_outPixelFormat)
		{
			case ImagePixelFormatEnum.Float32:
				DispatchX = (int)Math.Ceiling(inputSize.X / 8.0);
				DispatchY = (int)Math.Ceiling(inputSize.Y / 8.0);
				DispatchZ = (int)batchSize;
				break;
			case ImagePixelFormatEnum.Float16:
				// Each thread writes 2 pixels (one half2 per plane), so halve the X dispatch.
				DispatchX = (int)Math.Ceiling(inputSize.X / (8.0 * 2));
				DispatchY = (int)Math.Ceiling(inputSize.Y / 8.0);
				DispatchZ = (int)batchSize * 3;
				break;
			case ImagePixelFormatEnum.U8:
				// The X divisor is 32, four times that of Float32, so each group column covers
				// four times as many pixels.
				DispatchX = (int)Math.Ceiling(inputSize.X / (8.0 * 4));
				DispatchY = (int)Math.Ceiling(inputSize.Y / 8.0);
				DispatchZ = (int)batchSize * 3;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Two Vector4s (32 bytes), a UInt2 (8) and six uints (24) total 64 bytes, a multiple of the 16
	/// bytes constant buffers are sized in.
	/// </summary>
	internal record struct Parameters
	{
		public Vector4 Subtract;
		public Vector4 Divide;
		public UInt2 InputSize;
		public uint BatchSize;
		public uint BatchOffset;
		public uint PhysicalWidth;
		public uint PhysicalHeight;
		public uint Padding1;
		public uint Padding2;
	}

	private static string GetShaderFunctionName(ImagePixelFormatEnum outputImagePixelFormat)
	{
		// The entry point is the enum name, such as Float32, Float16 or U8.
		return outputImagePixelFormat.ToString();
	}
}

/// <summary>
/// Builds the compute shader text for a fixed number of inputs from an embedded template.
/// </summary>
internal sealed class BgraToTensorComputeShaderSource : ShaderSourceEmbeddedResource
{
	private readonly Effects.ShaderTemplateEngineCaching<ResourceFileNameWithInputCount> _templateEngine;
	private readonly bool _outputToTexture;
	private readonly bool _outputToTypedBuffer;

	public BgraToTensorComputeShaderSource(string shaderResourceName, string shaderFunctionName, uint inputCount,
		bool outputToTexture = false, bool outputToTypedBuffer = false)
		: base(shaderResourceName, shaderFunctionName)
	{
		// Zero inputs are rejected, and texture and typed-buffer output cannot both be requested.
		if (inputCount < 1)
			throw new ArgumentOutOfRangeException(nameof(inputCount), "Input count must be >= 1");
		if (outputToTexture && outputToTypedBuffer)
			throw new ArgumentException("Cannot use both outputToTexture and outputToTypedBuffer");

		_outputToTexture = outputToTexture;
		_outputToTypedBuffer = outputToTypedBuffer;
		var textureDeclarationBuilder = new StringBuilder();
		var texSampleCases = new StringBuilder();
		// With an input count of 2 this yields InputTexture0 at t0 and InputTexture1 at t1, plus
		// switch cases 0 and 1 loading from them.
		for (int texIndex = 0; texIndex < inputCount; texIndex++)
		{
			textureDeclarationBuilder.AppendLine($"Texture2D<float4> InputTexture{texIndex} : register(t{texIndex});");
			texSampleCases.AppendLine(
				$"        case {texIndex}: return InputTexture{texIndex}.Load(uint3(coords, 0));");
		}

		// The record combines resource name, input count and both output flags, so two of these
		// values are equal only when all four match.
		_templateEngine = new Effects.ShaderTemplateEngineCaching<ResourceFileNameWithInputCount>(new(
			shaderResourceName,
			inputCount,
			outputToTexture,
			outputToTypedBuffer),[
			("[TEXTURE_DECLARATIONS]", textureDeclarationBuilder.ToString()),
			("[TEXTURE_SAMPLING_CASES]", texSampleCases.ToString())]);
	}

	/// <summary>
	/// Loads the embedded source through the base class, substitutes both placeholders, then
	/// prepends at most one define; with both flags false none is added.
	/// </summary>
	public override string GetShader()
	{
		var materialShader = base.GetShader();
		var generatedShader = _templateEngine.Template(materialShader);

		// Prepend output mode defines
		if (_outputToTexture)
			generatedShader = "#define OUTPUT_TO_TEXTURE\n" + generatedShader;
		else if (_outputToTypedBuffer)
			generatedShader = "#define OUTPUT_TO_TYPED_BUFFER\n" + generatedShader;

		return generatedShader;
	}

	private sealed record ResourceFileNameWithInputCount(
		string ResourceFileName,
		uint InputCount,
		bool OutputToTexture,
		bool OutputToTypedBuffer);
}
