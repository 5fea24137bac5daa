/*
 * Describes a geometric transform (flip, mirror, rotation, aspect scaling, output size and
 * fitting) and renders it on the GPU in one vertex/pixel shader pass whose resampling code is
 * picked by a resize algorithm. A caller builds TransformEffect for one algorithm, assigns a
 * TransformParameters through Params, then calls SetInputOutput. That call reads the source size,
 * rebuilds the vertex system when the size changes, binds source and destination, and uploads
 * transposed position and texture-coordinate matrices plus input and output sizes into one
 * constant buffer shared by both shader stages. Params must be set before SetInputOutput, because
 * assigning it uploads nothing.
 */
using System;
using System.Drawing;

using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

using TelnoRen.Utilities.Ref;

using Device =  SharpDX.Direct3D11.Device;
using RectDx = SharpDX.Mathematics.Interop.RawRectangle;
using RectF = System.Drawing.RectangleF;
using Size = MelraLin.Utils.Types.Size;
using SizeF = MelraLin.Utils.Types.SizeF;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Value-type transform settings. Equality and hashing cover all eight properties, so two instances
/// with the same settings are interchangeable as keys or in comparisons.
/// </summary>
public struct TransformParameters : IEquatable<TransformParameters>
{
    /// <summary>
    /// An explicit parameterless constructor makes the BackgroundColor initializer run for "new
    /// TransformParameters()". A "default" value skips it and leaves the color zeroed, and
    /// TransformEffect's _params field starts as such a default.
    /// </summary>
    public TransformParameters()
    {
    }

    /// <summary>
    /// Flips the image upside-down.
    /// </summary>
    public bool Flip { get; set; }

    /// <summary>
    /// Mirrors the image left-to-right.
    /// </summary>
    public bool Mirror { get; set; }

    /// <summary>
    /// The angle to rotate the output clockwise.
    /// </summary>
    public float Degrees { get; set; }

    /// <summary>
    /// The aspect ratio to scale the (rotated) image by.
    /// </summary>
    public Rational ScaleAR { get; set; }


    /// <summary>
    /// The output size of the image. If null, the input size is used.
    /// </summary>
    public Size? Size { get; set; }

    /// <summary>
    /// Whether to center the image a the output size, if present.
    /// </summary>
    public bool Center { get; set; }

    /// <summary>
    /// Whether to keep the aspect ratio of the original image when fitting to a
    /// larger output size.
    /// </summary>
    public bool KeepAspect { get; set; }
    /// <summary>
    /// Copied into TransformEffect.RenderBackground whenever Params is assigned.
    /// </summary>
    public SharpDX.Color BackgroundColor { get; set; } = SharpDX.Color.Black;

    /// <summary>
    /// Width is scaled by ScaleAR and rounded while height is kept. An explicit Size replaces that
    /// result entirely, and a quarter turn then swaps the sides. Example: 640x480 with ScaleAR 4/3
    /// and no Size gives 853x480 (640*1.333=853.3), and Degrees 90 turns that into 480x853.
    /// </summary>
    public Size CalculateOutputSize(Size inputSize)
    {
        var outputSize = new Size((int)Math.Round(inputSize.Width * (double)ScaleAR), inputSize.Height);

        outputSize = Size ?? outputSize;

        // The C# remainder keeps the sign of Degrees, so -90 stays -90 and is matched through
        // Math.Abs, while 450 becomes 90. Only exact quarter turns swap; 180, 45 or 90.5 leave the
        // size as is.
        var visualLocalAngle = Degrees % 360;

        if (Math.Abs(visualLocalAngle) == 90 || Math.Abs(visualLocalAngle) == 270)
        {
            outputSize = new Size(outputSize.Height, outputSize.Width);
        }

        return outputSize;
    }
    /// <summary>
    /// Scales and offsets a -1..1 quad so it covers the placement rectangle in normalized device
    /// coordinates, then rotates it. Unlike CalculateOutputSize, this ignores ScaleAR and does not
    /// swap sides for rotation. The rectangle comes from ResizeHelpers.CalculateSize using
    /// KeepAspect and Center.
    /// </summary>
    public SharpDX.Matrix CreateScreenSpaceMatrix(Size inputSize)
    {
        var outputSize = Size ?? inputSize;

        var rect = ResizeHelpers.CalculateSize(inputSize, outputSize, KeepAspect, Center);

        // Pixel edges become NDC, where x runs -1..1 from left to right and y runs 1..-1 from top
        // to bottom. Example: a rectangle spanning the full output width gives left -1 and right
        // 1, so the x scale is 1 and the x offset is 0, which is the identity.
        var left = (rect.Left / outputSize.Width) * 2.0f - 1.0f;
        var right = (rect.Right / outputSize.Width) * 2.0f - 1.0f;
        var top = 1.0f - (rect.Top / outputSize.Height) * 2.0f;
        var bottom = 1.0f - (rect.Bottom / outputSize.Height) * 2.0f;

        // With row vectors (v * M) the left factor applies first, so the quad is sized about its
        // centre before being moved onto the rectangle's centre.
        var matrix = SharpDX.Matrix.Scaling((right - left) / 2, (top - bottom) / 2, 1)
            * SharpDX.Matrix.Translation((right + left) / 2, (top + bottom) / 2, 0.0f);

        // 2. Create the rotation matrix (Rotation around Z axis)
        float radians = (float)MelraLin.Utils.Math.MathUtils.ToRadians(-Degrees);

        // Negating Degrees makes a positive angle turn clockwise on screen, because a positive
        // RotationZ turns counter-clockwise in the y-up NDC space.
        var rotationMatrix = SharpDX.Matrix.RotationZ(radians);
        // Rotation comes after placement, so it turns about the NDC origin (the output centre)
        // rather than about the rectangle's own centre.
        matrix = matrix * rotationMatrix;

        return matrix;
    }

    /// <summary>
    /// Texture-coordinate transform for row vectors: Mirror turns u into 1 - u and Flip turns v
    /// into 1 - v; without either it is the identity.
    /// </summary>
    public SharpDX.Matrix CreateUvTransformMatrix()
    {
        return SharpDX.Matrix.Scaling(Mirror ? -1f : 1f, Flip ? -1f : 1f, 1f)
            * SharpDX.Matrix.Translation(Mirror ? 1f : 0f, Flip ? 1f : 0f, 0f);
    }

    /// <summary>
    /// Formats as "TransformParameters { Flip = ..., BackgroundColor = ... }". PrintMembers always
    /// returns true, so a space always precedes the closing brace.
    /// </summary>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("TransformParameters");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Flip = ");
        builder.Append(Flip.ToString());
        builder.Append(", Mirror = ");
        builder.Append(Mirror.ToString());
        builder.Append(", Degrees = ");
        builder.Append(Degrees.ToString());
        builder.Append(", ScaleAR = ");
        builder.Append(ScaleAR.ToString());
        builder.Append(", Size = ");
        builder.Append(Size.ToString());
        builder.Append(", Center = ");
        builder.Append(Center.ToString());
        builder.Append(", KeepAspect = ");
        builder.Append(KeepAspect.ToString());
        builder.Append(", BackgroundColor = ");
        builder.Append(BackgroundColor.ToString());
        return true;
    }

    public static bool operator !=(TransformParameters left, TransformParameters right)
    {
        return !(left == right);
    }

    public static bool operator ==(TransformParameters left, TransformParameters right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Combines the per-property hashes in declaration order with the multiplier -1521134295;
    /// overflow wraps in the default unchecked context. The result stays consistent with Equals
    /// because both use the default comparers over the same eight properties.
    /// </summary>
    public override int GetHashCode()
    {
        return ((((((global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(Flip) * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(Mirror)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<float>.Default.GetHashCode(Degrees)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<Rational>.Default.GetHashCode(ScaleAR)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<System.Nullable<Size>>.Default.GetHashCode(Size)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(Center)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(KeepAspect)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<SharpDX.Color>.Default.GetHashCode(BackgroundColor);
    }

    public override bool Equals(object? obj)
    {
        return obj is TransformParameters other && Equals(other);
    }

    /// <summary>
    /// Degrees is compared through float.Equals, so two NaN angles count as equal here, unlike with
    /// the == operator on floats.
    /// </summary>
    public bool Equals(TransformParameters other)
    {
        return global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Flip, other.Flip) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Mirror, other.Mirror) && global::System.Collections.Generic.EqualityComparer<float>.Default.Equals(Degrees, other.Degrees) && global::System.Collections.Generic.EqualityComparer<Rational>.Default.Equals(ScaleAR, other.ScaleAR) && global::System.Collections.Generic.EqualityComparer<System.Nullable<Size>>.Default.Equals(Size, other.Size) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Center, other.Center) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(KeepAspect, other.KeepAspect) && global::System.Collections.Generic.EqualityComparer<SharpDX.Color>.Default.Equals(BackgroundColor, other.BackgroundColor);
    }
}
/// <summary>
/// Single-pass shader effect that applies TransformParameters. The resize algorithm is fixed at
/// construction and selects both the pixel shader entry point and the sampler filter.
/// </summary>
public sealed class TransformEffect : EffectSinglePassDxShader, IEffectSimple
{
    /// <summary>
    /// Serializes SetInputOutput so the vertex system, bound views, formats and constant buffer are
    /// replaced together.
    /// </summary>
    private readonly System.Threading.Lock _syncRoot = new();
    /// <summary>
    /// The one embedded HLSL file supplies both the vertex entry "VS" and the chosen pixel entry.
    /// </summary>
    private const string ShaderResourceName = "DirectX.Effects.Transform.hlsl";

    public ResizeAlgorithmEnum ResizeAlgorithm { get; }

    /// <summary>
    /// Compiles the shader pair for vs_5_0/ps_5_0 with no compute shader source, creates one
    /// constant buffer bound to both stages, and builds a sampler to match the algorithm.
    /// </summary>
    public TransformEffect(Ref<Device> device, IShaderCompiler shaderCompiler, ResizeAlgorithmEnum resizeAlgorithm)
        : base(device, shaderCompiler,
            new PixelShaderSourceEmbeddedResource(ShaderResourceName, ChoosePixelShader(resizeAlgorithm)),
            new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
            null, "vs_5_0", "ps_5_0", "cs_5_0")
    {
        ResizeAlgorithm = resizeAlgorithm;
        // The buffer uses default usage with no CPU access, and its contents are written later by
        // SetInputOutput.
        _parameters = new(device.Value, default, ResourceUsage.Default, CpuAccessFlags.None, ResourceOptionFlags.None, 0);

        // Only LinearHW and LinearPSAntialias sample linearly; every other listed algorithm gets
        // point sampling. An undefined enum value never reaches this switch, because
        // ChoosePixelShader already throws while the base-constructor arguments are built.
        var filter = Filter.MinMagMipPoint;
        TextureAddressMode addressMode = default;
        switch (resizeAlgorithm)
        {
            case ResizeAlgorithmEnum.LinearHW:
            case ResizeAlgorithmEnum.LinearPSAntialias:
                filter = Filter.MinMagMipLinear;
                addressMode = TextureAddressMode.Border;
                break;
            case ResizeAlgorithmEnum.LinearPS:
            case ResizeAlgorithmEnum.LinearCV2:
            case ResizeAlgorithmEnum.LinearPIL:
            case ResizeAlgorithmEnum.InterArea:
            case ResizeAlgorithmEnum.Cubic:
            case ResizeAlgorithmEnum.Neighbor:
            case ResizeAlgorithmEnum.Lanczos3:
            case ResizeAlgorithmEnum.Lanczos4:
                filter = Filter.MinMagMipPoint;
                addressMode = TextureAddressMode.Border;
                break;
        }

        // Border addressing with a black border color makes samples outside the source read as
        // black, and the LOD range admits every mip level.
        var samplerDescription = new SamplerStateDescription
        {
            Filter = filter,
            AddressU = addressMode,
            AddressV = addressMode,
            AddressW = addressMode,
            BorderColor = (RawColor4)SharpDX.Color.Black,
            ComparisonFunction = Comparison.Never,
            MinimumLod = 0f,
            MaximumLod = float.MaxValue
        };

        // The same buffer instance goes to both stages, so one upload in SetInputOutput reaches
        // both.
        PixelShaderConstantBuffers = [_parameters];
        VertexShaderConstantBuffers = [_parameters];
        SamplerState = new SamplerState(device.Value, samplerDescription);
    }

    /// <summary>
    /// Maps each algorithm to its pixel shader entry in the HLSL file. Any value outside the enum
    /// throws ArgumentOutOfRangeException, which aborts construction.
    /// </summary>
    private static string ChoosePixelShader(ResizeAlgorithmEnum resizeAlgorithmEnum)
    {
        switch (resizeAlgorithmEnum)
        {
            case ResizeAlgorithmEnum.LinearHW:
                return "PS_Sampler";
            case ResizeAlgorithmEnum.LinearPS:
                return "PS_Bilinear";
            case ResizeAlgorithmEnum.LinearPSAntialias:
                return "PS_BilinearAntialias";
            case ResizeAlgorithmEnum.LinearCV2:
                return "PS_BilinearCV2";
            case ResizeAlgorithmEnum.LinearPIL:
                return "PS_BilinearPIL";
            case ResizeAlgorithmEnum.InterArea:
                return "PS_InterArea";
            case ResizeAlgorithmEnum.Cubic:
                return "PS_Cubic";
            case ResizeAlgorithmEnum.Neighbor:
                return "PS_NearestNeighbor";
            case ResizeAlgorithmEnum.Lanczos3:
                return "PS_Lanczos3";
            case ResizeAlgorithmEnum.Lanczos4:
                return "PS_Lanczos4";
            default:
                throw new ArgumentOutOfRangeException(nameof(resizeAlgorithmEnum));
        }
    }
    /// <summary>
    /// Starts black and then mirrors Params.BackgroundColor each time Params is assigned.
    /// </summary>
    public RawColor4? RenderBackground { get; private set; } = SharpDX.Color.Black;

    public TransformParameters Params
    {
        get
        {
            return _params;
        }
        // Storing new parameters uploads nothing; SetInputOutput must run afterwards before the
        // shader sees them.
        set
        {

            _params = value;
            RenderBackground = (RawColor4)value.BackgroundColor;
        }
    }


    /// <summary>
    /// Holds one Parameters value. Its field layout must line up with the shader's constant buffer,
    /// and the note below explains the transposition this requires.
    /// </summary>
    private readonly ShaderConstantBuffer<Parameters> _parameters;

    // HLSL : matrix (Column-Major)
    // C#   : SharpDX.Matrix (Row-Major)
    //
    // Since SharpDX.Matrix is Row-Major and uses a ROW-VECTOR convention (v * M),
    // while the shader uses a COLUMN-VECTOR convention (M * v),
    // a LAYOUT CONFLICT occurs when passing the data directly.
    //
    // HENCE: the matrix MUST be transposed once on the C# side.
    //
    // [ Memory image of SharpDX.Matrix (Row-Major) ]
    // Row0: [ m11, m12, m13, m14 ]
    // Row1: [ m21, m22, m23, m24 ]
    // Row2: [ m31, m32, m33, m34 ]
    // Row3: [ m41, m42, m43, m44 ]
    //
    // [ Interpretation of same memory on HLSL side (Column-Major) ]
    // Column0: [ m11, m21, m31, m41 ]  <-- This becomes the X-axis transformation!
    // Column1: [ m12, m22, m32, m42 ]  <-- This becomes the Y-axis transformation!
    // Column2: [ m13, m23, m33, m43 ]  <-- This becomes the Z-axis transformation!
    // Column3: [ m14, m24, m34, m44 ]  <-- This becomes the Translation/Offset!
    //
    // [ The Trap ]
    // If the matrix is not transposed, the translation component (Offset) will be
    // misinterpreted as the third row, causing it to be incorrectly multiplied by the W component.
    // This results in the translation value being scaled down by 1/W and having no visible effect on screen.
    //
    //
    // Summary:
    // Whether to keep the matrix axes as is while reinterpreting the memory layout,
    // or to transpose the matrix and have HLSL process it as-is via its standard behavior,
    // the correctness is determined by whether both layout conventions (C# and HLSL) are reconciled into a single aligned approach.


    internal struct Parameters : IEquatable<Parameters>
    {
        /// <summary>
        /// Field order fixes the buffer layout: two 64-byte matrices followed by two 8-byte
        /// vectors, 144 bytes in total, which is a multiple of 16.
        /// </summary>
        public SharpDX.Matrix PosTransform;
        public SharpDX.Matrix UvTransform;
        /// <summary>
        /// Pixel sizes stored as floats. InputSize is the source texture size, and OutputSize is
        /// the result of CalculateOutputSize.
        /// </summary>
        public SharpDX.Vector2 InputSize;
        public SharpDX.Vector2 OutputSize;

        public override readonly string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("Parameters");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private readonly bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("PosTransform = ");
            builder.Append(PosTransform.ToString());
            builder.Append(", UvTransform = ");
            builder.Append(UvTransform.ToString());
            builder.Append(", InputSize = ");
            builder.Append(InputSize.ToString());
            builder.Append(", OutputSize = ");
            builder.Append(OutputSize.ToString());
            return true;
        }

        public static bool operator !=(Parameters left, Parameters right)
        {
            return !(left == right);
        }

        public static bool operator ==(Parameters left, Parameters right)
        {
            return left.Equals(right);
        }

        public override readonly int GetHashCode()
        {
            return ((System.Collections.Generic.EqualityComparer<SharpDX.Matrix>.Default.GetHashCode(PosTransform) * -1521134295 + global::System.Collections.Generic.EqualityComparer<SharpDX.Matrix>.Default.GetHashCode(UvTransform)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<SharpDX.Vector2>.Default.GetHashCode(InputSize)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<SharpDX.Vector2>.Default.GetHashCode(OutputSize);
        }

        public override readonly bool Equals(object? obj)
        {
            return obj is Parameters other && Equals(other);
        }

        public readonly bool Equals(Parameters other)
        {
            return global::System.Collections.Generic.EqualityComparer<SharpDX.Matrix>.Default.Equals(PosTransform, other.PosTransform) && global::System.Collections.Generic.EqualityComparer<SharpDX.Matrix>.Default.Equals(UvTransform, other.UvTransform) && global::System.Collections.Generic.EqualityComparer<SharpDX.Vector2>.Default.Equals(InputSize, other.InputSize) && global::System.Collections.Generic.EqualityComparer<SharpDX.Vector2>.Default.Equals(OutputSize, other.OutputSize);
        }
    }

    /// <summary>
    /// Each member selects a pixel shader entry in ChoosePixelShader and a sampler filter in the
    /// constructor. A new member needs a case in ChoosePixelShader, or construction throws.
    /// </summary>
    public enum ResizeAlgorithmEnum
    {
        LinearHW,
        LinearPS,
        LinearPSAntialias,
        LinearCV2,
        LinearPIL,
        InterArea,
        Cubic,
        Neighbor,
        Lanczos3,
        Lanczos4
    }
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    /// <summary>
    /// These arrays stay null until SetInputOutput has run, so it must be called before the effect
    /// is drawn.
    /// </summary>
    public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources!;
    public override RenderTargetView[] RenderTargets => _renderTargets!;
    public override SamplerState? SamplerState { get; protected set; }

    public override IShaderBuffer[]? VertexShaderConstantBuffers { get; }
    /// <summary>
    /// The vertex stage reads no textures.
    /// </summary>
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override IVertexSystem VertexSystem => _vertexSystem!;

    /// <summary>
    /// Reads the current Params, so the reported size follows whatever parameters are set at the
    /// time of the call.
    /// </summary>
    public override Size GetOutputSize(Size sizeB) => Params.CalculateOutputSize(sizeB);


    private bool _isDisposed;
    private TransformParameters _params;
    /// <summary>
    /// Placeholder formats until SetInputOutput inspects the source texture.
    /// </summary>
    private ImageFormat _inputFormat = new(ImagePixelFormatEnum.bgr24, ColorRange.FullRangePC, ColorSpace.bt709);
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.bgr24, ColorRange.FullRangePC, ColorSpace.bt709);
    private ShaderResourceView[]? _pixelShaderResources;
    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;

    public override ImageFormat InputFormat => _inputFormat;
    public override ImageFormat OutputFormat => _outputFormat;

    /// <summary>
    /// Releases the sampler, vertex system and constant buffer, then calls base.Dispose in finally
    /// so the base resources are released even if one of these throws. The flag turns later calls
    /// into no-ops.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            // Avoid double-dispose for now
            return;
        }

        try
        {
            SamplerState?.Dispose();
            _vertexSystem?.Dispose();
            _parameters.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Prepares one draw. Example: a 1920x1080 source with ScaleAR 1, Degrees 90 and no Size
    /// uploads InputSize 1920x1080 and OutputSize 1080x1920.
    /// </summary>
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        lock (_syncRoot)
        {
            var inputSize = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
            var outputSize = GetOutputSize(inputSize);


            // The vertex system is reused while the input size stays the same. When it changes,
            // the old one is disposed before the replacement is built.
            if (_vertexSystem == null || !_vertexSystem.Size.Equals((SizeF)inputSize))
            {
                _vertexSystem?.Dispose();

                _vertexSystem = new VertexSystemFullScreenPosUv(
Device.Value,
VertexShaderBytes,
(SizeF)inputSize, false, false);


            }

            _pixelShaderResources =
            [
                srcTexture.ShaderResource,
            ];

            _renderTargets =
            [
                dstTexture.RenderTarget
            ];

            // Only a half-float RGBA source is reported as rgba64le; every other DXGI format is
            // reported as bgr24. The output format always matches the input.
            ImagePixelFormatEnum imageFormat = srcTexture.Texture.Description.Format switch
            {
                global::SharpDX.DXGI.Format.R16G16B16A16_Float => ImagePixelFormatEnum.rgba64le,
                _ => ImagePixelFormatEnum.bgr24
            };

            _inputFormat = new ImageFormat(imageFormat, ColorRange.FullRangePC, ColorSpace.bt709);
            _outputFormat = new ImageFormat(imageFormat, ColorRange.FullRangePC, ColorSpace.bt709);

            Output = dstTexture;

            // Both matrices are built for row vectors and transposed here, following the layout
            // note above Parameters, before upload.
            var uvTransform = Params.CreateUvTransformMatrix();
            uvTransform.Transpose();

            // The position matrix uses the input size, while OutputSize below comes from
            // GetOutputSize, which also applies ScaleAR and the quarter-turn swap.
            var posTransform = Params.CreateScreenSpaceMatrix(inputSize);
            posTransform.Transpose();

            _parameters.Value = new Parameters
            {
                PosTransform = posTransform,  // Screen Space Matrix
                UvTransform = uvTransform,    // Texture Space Matrix
                InputSize = new SharpDX.Vector2(inputSize.Width, inputSize.Height),
                OutputSize = new SharpDX.Vector2(outputSize.Width, outputSize.Height)
            };
        }
    }
}
