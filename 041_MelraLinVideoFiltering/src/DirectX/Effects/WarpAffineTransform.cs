/*
 * Warps a source texture into a destination texture with an affine matrix as a single Direct3D 11
 * pass, with one vertex and one pixel shader entry point taken from the same embedded HLSL
 * resource. Setting Filter inverts the warp and normalizes the background color into one constant
 * buffer that both shader stages read. SetInputOutput then binds the source view and the
 * destination render target under a lock, rebuilds the full-screen vertex system whenever the
 * output size changes, and writes the pixel sizes into that same buffer. Filter has to be assigned
 * before SetInputOutput, because the output size is read from it.
 */
using System.Numerics;
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Matrix = System.Numerics.Matrix3x2;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class WarpAffineTransform :
    EffectSinglePassDxShader,
    IEffectSimple,
    IDisposable
{
    /// <summary>
    /// One resource name serves both stages; the constructor pairs it with the "PS" and "VS" entry
    /// points.
    /// </summary>
    private const string ShaderResourceName = "DirectX.Effects.WarpAffineTransform.hlsl";

    /// <summary>
    /// Value-equality struct whose current value the shared constant buffer holds; Filter fills the
    /// matrix and color, SetInputOutput fills the two sizes.
    /// </summary>
    private struct Parameters : IEquatable<Parameters>
    {
        /// <summary>
        /// Inverse of the filter's warp, so it maps output positions back to input positions.
        /// </summary>
        public SharpDX.Matrix TransformMatrix;
        /// <summary>
        /// Channels scaled from bytes to 0..1, e.g. 255 gives 1.0 and 128 gives about 0.502.
        /// </summary>
        public SharpDX.Color4 BackgroundColor;
        /// <summary>
        /// Source texture width and height in pixels, taken from its description.
        /// </summary>
        public SharpDX.Vector2 InputSize;
        public SharpDX.Vector2 OutputSize;

        public override readonly string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Parameters");
            sb.Append(" { ");
            // PrintMembers always returns true, so a space is always written before the closing
            // brace.
            if (PrintMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');
            return sb.ToString();
        }

        private readonly bool PrintMembers(StringBuilder builder)
        {
            builder.Append("TransformMatrix = ");
            builder.Append(TransformMatrix);
            builder.Append(", BackgroundColor = ");
            builder.Append(BackgroundColor);
            builder.Append(", InputSize = ");
            builder.Append(InputSize);
            builder.Append(", OutputSize = ");
            builder.Append(OutputSize);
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
            // Combines the four member hashes in declaration order, multiplying the running value
            // by -1521134295 before each addition.
            return ((((EqualityComparer<SharpDX.Matrix>.Default.GetHashCode(this.TransformMatrix) * -1521134295) + EqualityComparer<SharpDX.Color4>.Default.GetHashCode(this.BackgroundColor)) * -1521134295 + EqualityComparer<SharpDX.Vector2>.Default.GetHashCode(this.InputSize)) * -1521134295 + EqualityComparer<SharpDX.Vector2>.Default.GetHashCode(this.OutputSize));
        }

        public override readonly bool Equals(object? obj)
        {
            // A null or a value of any other type gives false.
            return obj is Parameters && Equals((Parameters)obj);
        }

        public readonly bool Equals(Parameters other)
        {
            return EqualityComparer<SharpDX.Matrix>.Default.Equals(this.TransformMatrix, other.TransformMatrix) && EqualityComparer<SharpDX.Color4>.Default.Equals(this.BackgroundColor, other.BackgroundColor) && EqualityComparer<SharpDX.Vector2>.Default.Equals(this.InputSize, other.InputSize) && EqualityComparer<SharpDX.Vector2>.Default.Equals(this.OutputSize, other.OutputSize);
        }
    }

    /// <summary>
    /// Only SetInputOutput takes this lock; the Filter setter writes the buffer without it.
    /// </summary>
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// The same buffer instance goes into both the pixel and vertex constant buffer arrays.
    /// </summary>
    private readonly ShaderConstantBuffer<Parameters> _parameters;

    private bool _isDisposed;
    /// <summary>
    /// Both formats start as full-range Nv12 and are replaced on every SetInputOutput call.
    /// </summary>
    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;

    private SharpDX.Direct3D11.ShaderResourceView[] _pixelShaderResources;
    private SharpDX.Direct3D11.RenderTargetView[] _renderTargets;
    /// <summary>
    /// Null until the first SetInputOutput call; rebuilt whenever the output size changes.
    /// </summary>
    private VertexSystemFullScreenPosUv? _vertexSystem;

    private VideoWarpAffineTransformFilter _filter;

    public WarpAffineTransform(
        Ref<Device> device,
        IShaderCompiler shaderCompiler)
        : base(
            device,
            shaderCompiler,
            new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
            new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"))
    {
        // The buffer is created on the device the ref currently holds.
        _parameters = new ShaderConstantBuffer<Parameters>(device.Value);

        PixelShaderConstantBuffers = new IShaderBuffer[]
        {
            _parameters
        };
        VertexShaderConstantBuffers = new IShaderBuffer[]
        {
            _parameters
        };

        _inputFormat = new ImageFormat(
            ImagePixelFormatEnum.Nv12,
            ColorRange.Full,
            ColorSpace.None);
        _outputFormat = new ImageFormat(
            ImagePixelFormatEnum.Nv12,
            ColorRange.Full,
            ColorSpace.None);
    }

    public VideoWarpAffineTransformFilter Filter
    {
        get => _filter;
        set
        {
            // An equal filter leaves the buffer untouched; on the first assignment _filter is
            // null, so the matrix is always computed.
            if (_filter != null && _filter.Equals(value))
            {
                return;
            }

            // Stored before the color is built, because the lines below read this.Filter, which
            // must already return the new value.
            _filter = value;

            //invert because we are going computation from output->input
            Matrix.Invert(value.WarpMatrix, out var invertedWarp);

            // Places the 2x2 linear part in the upper-left, keeps z unchanged and puts the
            // translation in the fourth row; e.g. a warp translating by (10, 20) inverts to (-10,
            // -20) there.
            var matrix = new SharpDX.Matrix(
                invertedWarp.M11, invertedWarp.M12, 0, 0,
                invertedWarp.M21, invertedWarp.M22, 0, 0,
                0, 0, 1, 0,
                invertedWarp.M31, invertedWarp.M32, 0, 1);

            var backColor = new SharpDX.Color4(
                this.Filter.BackgroundColor.R / 255f,
                this.Filter.BackgroundColor.G / 255f,
                this.Filter.BackgroundColor.B / 255f,
                this.Filter.BackgroundColor.A / 255f);

            // The with expression copies the current value and replaces only the matrix and color,
            // so sizes set by SetInputOutput survive.
            this._parameters.Value = this._parameters.Value with
            {
                TransformMatrix = matrix,
                BackgroundColor = backColor,
            };
        }
    }


    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }


    public override SharpDX.Direct3D11.ShaderResourceView[] PixelShaderResources => this._pixelShaderResources;

    public override SharpDX.Direct3D11.RenderTargetView[] RenderTargets => this._renderTargets;

    public override SharpDX.Direct3D11.SamplerState SamplerState { get; protected set; } = null!;

    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }


    public override SharpDX.Direct3D11.ShaderResourceView[] VertexShaderResources => null;

    /// <summary>
    /// The null-forgiving operator hides that this is null before SetInputOutput has run.
    /// </summary>
    public override IVertexSystem VertexSystem => this._vertexSystem!;

    /// <summary>
    /// The source size is ignored; the output is always Filter.OutputSize.
    /// </summary>
    public override Size GetOutputSize(Size srcSize) => Filter.OutputSize;

    public override ImageFormat InputFormat => this._inputFormat;

    public override ImageFormat OutputFormat => this._outputFormat;

    /// <summary>
    /// A second call returns at once; base.Dispose sits in finally so it runs even if disposing a
    /// local resource throws.
    /// </summary>
    public override void Dispose()
    {
        if (this._isDisposed)
        {
            return;
        }

        //for the purposes of this effect we don't own source, dest, so we don't dispose them
        try
        {
            this.SamplerState?.Dispose();
            this._vertexSystem?.Dispose();
            this._parameters.Dispose();
        }
        finally
        {
            base.Dispose();
            this._isDisposed = true;
        }
    }

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        // Arguments are checked before the lock is taken.
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);


        using var sync = this._syncRoot.EnterScope();

        var inputSize = new Size(
            srcTexture.Texture.Description.Width,
            srcTexture.Texture.Description.Height);
        var outputSize = this.GetOutputSize(inputSize);

        // A call with the same output size reuses the vertex system; going from 1920x1080 to
        // 1280x720 disposes it and builds a new one.
        if (this._vertexSystem is null ||
            !this._vertexSystem.Size.Equals(outputSize))

        {
            this._vertexSystem?.Dispose();
            this._vertexSystem = new VertexSystemFullScreenPosUv(
                this.Device.Value,
                this.VertexShaderBytes,
                outputSize);
        }


        // The destination must match Filter.OutputSize exactly; this check runs after the vertex
        // system may already have been rebuilt.
        if (dstTexture.Texture.Description.Width != outputSize.Width ||
            dstTexture.Texture.Description.Height != outputSize.Height)
        {
            throw new ArgumentException("Destination texture not same size as output");
        }

        // Fresh single-element arrays are built on every call, so the getters always return the
        // latest views.
        this._pixelShaderResources = new SharpDX.Direct3D11.ShaderResourceView[]
        {
            srcTexture.ShaderResource
        };

        this._renderTargets = new SharpDX.Direct3D11.RenderTargetView[]
        {
            dstTexture.RenderTarget,
        };

        //update parameters
        this._parameters.Value = this._parameters.Value with
        {
            InputSize = new SharpDX.Vector2(inputSize.Width, inputSize.Height),
            OutputSize = new SharpDX.Vector2(outputSize.Width, outputSize.Height),
        };

        //update formats
        var outputPixFormat = srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.AYuv64 : ImagePixelFormatEnum.Nv12;

        // Input and output share one format: AYuv64 when the source texture is R16G16B16A16_Float,
        // otherwise Nv12.
        this._inputFormat = new ImageFormat(
            outputPixFormat,
            ColorRange.Full,
            ColorSpace.None);

        this._outputFormat = new ImageFormat(
            outputPixFormat,
            ColorRange.Full,
            ColorSpace.None);

        // Output is assigned last, only once every check has passed.
        this.Output = dstTexture;
    }
}
