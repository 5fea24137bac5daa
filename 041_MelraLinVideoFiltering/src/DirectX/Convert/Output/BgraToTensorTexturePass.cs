/*
 * Runs a compute shader that reads one or more BGRA input textures and writes tensor values into a
 * single output texture viewed as R32_Float. The constructor compiles the entry point named after
 * the output pixel format and binds three things: one constant buffer, one input slot per batch
 * item and one unordered-access view. Before a dispatch, a caller binds inputs with SetInput and
 * the destination with SetOutputTexture, then calls UpdateParameters. UpdateParameters writes the
 * constant buffer and sets the group counts. Only CHWTensorF32 output produces group counts; the
 * other two tensor formats throw there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelraLin.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

internal sealed class BgraToTensorTexturePass :
    EffectSinglePassDxShader,
    IEffectComputeShaderPass
{
    /// <summary>
    /// Embedded HLSL resource holding the compute shader; the entry point inside it is chosen by
    /// GetShaderFunctionName.
    /// </summary>
    private const string ResourceName = "DirectX.Convert.Output.BgraToTensorCompute.hlsl";
    /// <summary>
    /// Pixel and vertex shader sources are passed as null because only the compute stage is used.
    /// The compute source receives the batch size, so the compiled shader serves a fixed number of
    /// inputs. Batch offset and physical width and height are fixed here and copied into every
    /// constants update.
    /// </summary>
    public BgraToTensorTexturePass(
        Ref<Device> device,
        IShaderCompiler shaderCompiler,
        uint passBatchSize,
        uint batchOffset,
        int physicalWidth,
        int physicalHeight,
        ImagePixelFormatEnum outputImagePixelFormat)
        : base(device,
            shaderCompiler,
            null, null,
            new BgraToTensorComputeShaderSource(ResourceName,
                GetShaderFunctionName(outputImagePixelFormat), passBatchSize, true, false))
    {
        BatchSize = passBatchSize;
        _batchOffset = batchOffset;
        _outPixelFormat = outputImagePixelFormat;
        _physicalWidth = physicalWidth;
        _physicalHeight = physicalHeight;

        // The buffer starts from the default value, with every field zero, until UpdateParameters
        // assigns real values.
        _parameters = new ShaderConstantBuffer<Parameters>(device.Value, default);

        ComputeShaderConstantBuffers = [_parameters];

        // One shader-resource slot per batch item. The array object itself is exposed, so later
        // writes by SetInput reach the binding without reassigning the property.
        _computeShaderResources = new ShaderResourceView[passBatchSize];
        ComputeShaderResources = _computeShaderResources;

        // A single slot that SetOutputTexture overwrites in place, so the exposed array always
        // holds the current view.
        _uavArray = new UnorderedAccessView[1];
        ComputeShaderUnorderedAccessViews = _uavArray;

        // The pass lists itself as its only pass.
        Passes = [this];
    }

    public uint BatchSize { get; }
    public int DispatchX { get; private set; }
    public int DispatchY { get; private set; }
    public int DispatchZ { get; private set; }

    public IEffectPassDxShaderWithInputResources[] Passes { get; }
    /// <summary>
    /// Graphics-pipeline members return null because this pass runs only on the compute stage.
    /// </summary>
    public override IShaderBuffer[] PixelShaderConstantBuffers => null!;
    public override ShaderResourceView[] PixelShaderResources => null!;
    public override RenderTargetView[] RenderTargets => null!;
    public override SamplerState SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers => null!;
    public override ShaderResourceView[] VertexShaderResources => null!;
    public override IVertexSystem VertexSystem => null!;

    public override ImageFormat InputFormat =>
        new(
            ImagePixelFormatEnum.BGRA,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Rgb);

    public override ImageFormat OutputFormat =>
        new(
            _outPixelFormat,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Rgb);


    /// <summary>
    /// The previous view is disposed before a new one is made, so repeated calls do not pile up
    /// views. The texture itself is never disposed by this class, so the caller keeps ownership and
    /// must keep it alive while the view is bound. The texture has to accept an R32_Float 2D view
    /// of mip 0.
    /// </summary>
    public void SetOutputTexture(Texture2D outputTexture)
    {
        _outputTextureUav?.Dispose();
        _outputTextureUav = new UnorderedAccessView(Device.Value, outputTexture,
            new UnorderedAccessViewDescription
            {
                Format = SharpDX.DXGI.Format.R32_Float,
                Dimension = UnorderedAccessViewDimension.Texture2D,
                Texture2D = new UnorderedAccessViewDescription.Texture2DResource { MipSlice = 0 },
            });
        _uavArray[0] = _outputTextureUav;
    }

    private UnorderedAccessView _outputTextureUav;

    /// <summary>
    /// Releases only what this pass created: the output view and the constant buffer. Input and
    /// output textures stay with their owners.
    /// </summary>
    public override void Dispose()
    {
        _outputTextureUav?.Dispose();
        _parameters.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Sets the input texture for the pass. Only valid if the batch size is 1.
    /// </summary>
    /// <param name="srcTexture">The texture to set as input.</param>
    public void SetInput(IEffectTexture srcTexture)
    {
        // Throws ArgumentOutOfRangeException for any other batch size before slot 0 is touched.
        ArgumentOutOfRangeException.ThrowIfNotEqual(1u, BatchSize);
        _computeShaderResources[0] = srcTexture.ShaderResource;
    }

    public void SetInput(IEffectTexture[] inputTextures)
    {
        // The count must match the batch size fixed at construction exactly. For example, a batch
        // of 4 given 3 textures throws before any slot changes, so slots are never left
        // half-updated. Texture i goes to slot i.
        ArgumentOutOfRangeException.ThrowIfNotEqual(inputTextures.Length, _computeShaderResources.Length);
        for (var i = 0; i < inputTextures.Length; i++)
        {
            _computeShaderResources[i] = inputTextures[i].ShaderResource;
        }
    }

    /// <summary>
    /// The float size is truncated into uints, so an X of 1919.6 becomes 1919. The constant buffer
    /// is written before the format switch, so even a format that then throws leaves the new values
    /// assigned.
    /// </summary>
    public void UpdateParameters(Vector2 inputSize, uint batchSize, Vector4 subtract, Vector4 divide)
    {
        _parameters.Value = new Parameters
        {
            InputSize = new UInt2((uint)inputSize.X, (uint)inputSize.Y),
            BatchSize = batchSize,
            Subtract = subtract,
            Divide = divide,
            BatchOffset = _batchOffset,
            PhysicalWidth = (uint)_physicalWidth,
            PhysicalHeight = (uint)_physicalHeight
        };

        switch (_outPixelFormat)
        {
            case ImagePixelFormatEnum.Tensor0203BgrF32:
            case ImagePixelFormatEnum.Tensor0203RgbF32:
                throw new NotSupportedException(
                    $"Texture output mode is only supported for CHWTensorF32, not {_outPixelFormat}");
            case ImagePixelFormatEnum.CHWTensorF32:
                // There is one group per 8-pixel step, rounded up to cover partial tiles. For
                // example, 1920x1080 gives 240x135 groups, and a width of 1001 gives 126 rather
                // than 125. Z comes from the batchSize argument, not from the BatchSize property.
                DispatchX = (int)Math.Ceiling(inputSize.X / 8.0);
                DispatchY = (int)Math.Ceiling(inputSize.Y / 8.0);
                DispatchZ = (int)batchSize;
                return;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The entry point name is the enum name itself, so CHWTensorF32 output compiles the function
    /// called CHWTensorF32.
    /// </summary>
    private static string GetShaderFunctionName(ImagePixelFormatEnum outputImagePixelFormat) => outputImagePixelFormat.ToString();

    /// <summary>
    /// Structs use sequential layout by default, so the field order here sets the byte layout given
    /// to the constant buffer. Padding1 and Padding2 are never assigned in this class and stay
    /// zero.
    /// </summary>
    internal struct Parameters : IEquatable<Parameters>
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

        /// <summary>
        /// PrintMembers always returns true, so a space always precedes the closing brace. The
        /// result reads "Parameters { Subtract = ..., ..., Padding2 = 0 }".
        /// </summary>
        public override readonly string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Parameters");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        private readonly bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Subtract = ");
            builder.Append(Subtract.ToString());
            builder.Append(", Divide = ");
            builder.Append(Divide.ToString());
            builder.Append(", InputSize = ");
            builder.Append(InputSize.ToString());
            builder.Append(", BatchSize = ");
            builder.Append(BatchSize.ToString());
            builder.Append(", BatchOffset = ");
            builder.Append(BatchOffset.ToString());
            builder.Append(", PhysicalWidth = ");
            builder.Append(PhysicalWidth.ToString());
            builder.Append(", PhysicalHeight = ");
            builder.Append(PhysicalHeight.ToString());
            builder.Append(", Padding1 = ");
            builder.Append(Padding1.ToString());
            builder.Append(", Padding2 = ");
            builder.Append(Padding2.ToString());
            return true;
        }

        public static bool operator !=(Parameters left, Parameters right) => !(left == right);

        public static bool operator ==(Parameters left, Parameters right) => left.Equals(right);

        /// <summary>
        /// Each field's hash is folded in turn by multiplying the running value and adding the next
        /// hash. Swapping the values of two fields therefore usually changes the result.
        /// </summary>
        public override readonly int GetHashCode() =>
            (((((((EqualityComparer<Vector4>.Default.GetHashCode(Subtract) * -1521134295 +
                   EqualityComparer<Vector4>.Default.GetHashCode(Divide)) * -1521134295 +
                  EqualityComparer<UInt2>.Default.GetHashCode(InputSize)) * -1521134295 +
                 EqualityComparer<uint>.Default.GetHashCode(BatchSize)) * -1521134295 +
                EqualityComparer<uint>.Default.GetHashCode(BatchOffset)) * -1521134295 +
               EqualityComparer<uint>.Default.GetHashCode(PhysicalWidth)) * -1521134295 +
              EqualityComparer<uint>.Default.GetHashCode(PhysicalHeight)) * -1521134295 +
             EqualityComparer<uint>.Default.GetHashCode(Padding1)) * -1521134295 +
            EqualityComparer<uint>.Default.GetHashCode(Padding2);

        public override readonly bool Equals(object obj) => obj is Parameters other && Equals(other);

        /// <summary>
        /// Every field is compared, padding included, so two values are equal only when all nine
        /// fields match.
        /// </summary>
        public readonly bool Equals(Parameters other) =>
            EqualityComparer<Vector4>.Default.Equals(Subtract, other.Subtract) &&
            EqualityComparer<Vector4>.Default.Equals(Divide, other.Divide) &&
            EqualityComparer<UInt2>.Default.Equals(InputSize, other.InputSize) &&
            EqualityComparer<uint>.Default.Equals(BatchSize, other.BatchSize) &&
            EqualityComparer<uint>.Default.Equals(BatchOffset, other.BatchOffset) &&
            EqualityComparer<uint>.Default.Equals(PhysicalWidth, other.PhysicalWidth) &&
            EqualityComparer<uint>.Default.Equals(PhysicalHeight, other.PhysicalHeight) &&
            EqualityComparer<uint>.Default.Equals(Padding1, other.Padding1) &&
            EqualityComparer<uint>.Default.Equals(Padding2, other.Padding2);
    }

    /// <summary>
    /// Set once in the constructor and copied into every constants update; it cannot change per
    /// call.
    /// </summary>
    private readonly uint _batchOffset;
    private readonly ShaderResourceView[] _computeShaderResources;
    private readonly ImagePixelFormatEnum _outPixelFormat;
    private readonly ShaderConstantBuffer<Parameters> _parameters;
    private readonly int _physicalWidth;
    private readonly int _physicalHeight;
    private readonly UnorderedAccessView[] _uavArray;
}
