using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Unpacks Mono10Packed and Mono12Packed to a 16-bit texture on the GPU.
/// </summary>
/// <remarks>
/// <para><strong>Input:</strong> Raw packed bytes uploaded via a dynamic buffer.</para>
/// <para><strong>Output:</strong> R16 texture via UnorderedAccessView.</para>
/// <para><strong>Pipeline:</strong> Shader reads packed bytes, unpacks in registers, writes directly to UAV.</para>
/// </remarks>
public sealed class ConvertMonoUnpack : IConvert, IDisposable
{
    private readonly Device _device;
    private readonly ImageMediaType _inputMediaType;
    private readonly MonoUnpackGpu _gpuUnpacker;

    private IEffectTexture _output;
    private IEffectTexture _input;
    private ShaderResourceView _inputBufferView;
    private bool _isDisposed;

    private readonly ImageFormat _outputFormat;
    private readonly InputBufferDescriptor _inputResourceDescriptor;

    public ConvertMonoUnpack(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        // Only packed mono formats pass this check; anything else throws before any GPU resources
        // are created.
        if (!inputMediaType.ImageFormat.PixelFormat.IsGrayPackedFormat())
        {
            throw new ArgumentException(
                $"ConvertMonoUnpack only supports packed mono formats, got: {inputMediaType.ImageFormat.PixelFormat}",
                nameof(inputMediaType));
        }

        _device = device.Value;
        _inputMediaType = inputMediaType;

        _gpuUnpacker = new MonoUnpackGpu(device, shaderCompiler);

        _outputFormat = new ImageFormat(
            inputMediaType.ImageFormat.PixelFormat.GetUnpackedGrayFormat(),
            ColorRange.Full,
            ColorSpace.Smpte170m);

        int width = inputMediaType.Size.Width;
        int height = inputMediaType.Size.Height;

        // Gray10Packed stores 4 pixels in 5 bytes and Gray12Packed stores 2 pixels in 3 bytes,
        // with each row rounded up to a whole group. For example, a width of 1001 gives 251 × 5 =
        // 1255 bytes for 10-bit, or 501 × 3 = 1503 bytes for 12-bit.
        int bytesPerRow = inputMediaType.ImageFormat.PixelFormat switch
        {
            ImagePixelFormatEnum.Gray10Packed => ((width + 3) / 4) * 5,
            ImagePixelFormatEnum.Gray12Packed => ((width + 1) / 2) * 3,
            _ => throw new ArgumentException(
                $"Not a packed mono format: {inputMediaType.ImageFormat.PixelFormat}",
                nameof(inputMediaType)),
        };

        int requiredBytes = bytesPerRow * height;
        // Rounds up to a whole number of 32-bit words, for example 1255 becomes 1256, because the
        // raw view addresses the buffer in 4-byte elements.
        requiredBytes = (requiredBytes + 3) & ~3;

        // Buffer needs to be divisible by 4 bytes for the raw R32 SRV
        int bufferBytes = requiredBytes + 4;

        // The buffer is dynamic with CPU write access so that each frame's packed bytes can be
        // uploaded from the CPU.
        BufferDescription bufferDesc = new()
        {
            SizeInBytes = bufferBytes,
            Usage = ResourceUsage.Dynamic,
            BindFlags = BindFlags.ShaderResource,
            CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Write,
            OptionFlags = ResourceOptionFlags.BufferAllowRawViews,
            StructureByteStride = 0,
        };

        // Raw buffer views must use R32_Typeless with the Raw flag, and their element count is
        // given in 32-bit words.
        ShaderResourceViewDescription srvDesc = new()
        {
            Format = Format.R32_Typeless,
            Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.ExtendedBuffer,
            BufferEx = new ShaderResourceViewDescription.ExtendedBufferResource
            {
                FirstElement = 0,
                ElementCount = bufferBytes / sizeof(uint),
                Flags = ShaderResourceViewExtendedBufferFlags.Raw,
            },
        };

        // The input arrives as a buffer, not a texture, so no input texture is described.
        InputTextureConfig = [];

        _inputResourceDescriptor = new InputBufferDescriptor(bufferDesc, srvDesc);
    }

    public ImageFormat InputFormat => _inputMediaType.ImageFormat;
    public ImageFormat OutputFormat => _outputFormat;
    public Texture2DDescription[] InputTextureConfig { get; }
    public (ShaderResourceViewDescription, int)[] InputResourceViewConfig => null;
    public InputResourceDescriptor[] InputResourceConfig => [_inputResourceDescriptor];
    public InputResourceViewConfig[] InputResourceViewConfigs => null;
    public IEffectTexture Output => _output;
    public Size GetOutputSize(Size inputSize) => inputSize;

    /// <summary>
    /// Sets the input and output textures.
    /// The output texture must have an R16 format.
    /// </summary>
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        ValidateOutputFormat(dstTexture.Texture.Description.Format);

        _input = srcTexture;
        _output = dstTexture;
    }

    public void SetBufferInput(ShaderResourceView bufferView, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(bufferView);
        ArgumentNullException.ThrowIfNull(dstTexture);

        ValidateOutputFormat(dstTexture.Texture.Description.Format);

        _inputBufferView = bufferView;
        _output = dstTexture;
    }

    private static void ValidateOutputFormat(Format format)
    {
        // The unordered access view created in Process uses R16_UNorm, so the destination must be
        // an R16 format that is compatible with that view.
        if (format != Format.R16_UNorm && format != Format.R16_Typeless)
        {
            throw new ArgumentException(
                $"Output texture must be R16_Typeless or R16_UNorm, got: {format}");
        }
    }

    /// <summary>
    /// Executes the unpack shader.
    /// </summary>
    /// <remarks>
    /// Reads raw packed bytes from the input buffer's SRV and writes unpacked 16-bit
    /// values directly to the output texture via RWTexture2D.
    /// This preserves the actual bit depth (10/12-bit) unlike the BayerPath approach
    /// which left-shifts to fill 16 bits.
    /// </remarks>
    public void Process(DeviceContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        if (_inputBufferView == null)
        {
            throw new InvalidOperationException("No input buffer set. Call SetBufferInput first.");
        }

        if (_output == null)
        {
            throw new InvalidOperationException("No output texture set.");
        }

        int width = _inputMediaType.Size.Width;
        int height = _inputMediaType.Size.Height;
        ImagePixelFormatEnum pixelFormat = _inputMediaType.ImageFormat.PixelFormat;

        // Create UAV for the output texture
        UnorderedAccessViewDescription uavDesc = new()
        {
            Format = Format.R16_UNorm,
            Dimension = UnorderedAccessViewDimension.Texture2D,
            Texture2D = new UnorderedAccessViewDescription.Texture2DResource
            {
                MipSlice = 0,
            },
        };

        // The view is created on every call and released afterwards, so a new output texture set
        // between calls is picked up.
        UnorderedAccessView outputUav = new UnorderedAccessView(
            _device,
            _output.Texture,
            uavDesc);

        try
        {
            // Only the buffer view is passed to the unpacker; a texture set through SetInputOutput
            // is not read here.
            ShaderResourceView inputSrv = _inputBufferView;

            // Use raw UAV path to preserve actual bit depth:
            //   - Gray10Packed (Mono10p): outputs 10-bit values (0x0000-0x03FF)
            //   - Gray12Packed (Mono12p): outputs 12-bit values (0x0000-0x0FFF)
            _gpuUnpacker.UnpackMono(context, inputSrv, outputUav, width, height, pixelFormat);
        }
        finally
        {
            outputUav?.Dispose();
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The output and input textures belong to the caller, so only the unpacker owned by this
        // instance is released.
        _gpuUnpacker.Dispose();
        _isDisposed = true;
    }
}
