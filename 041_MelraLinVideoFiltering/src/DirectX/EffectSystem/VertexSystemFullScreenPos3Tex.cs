/*
 * Builds the geometry to draw one full-screen triangle strip for a shader that samples three
 * planes, named Y, U and V. The constructor gets the vertices from FullScreenTriangleHelper and
 * builds each one through CreateVertex. It then creates an input layout checked against the vertex
 * shader's signature and uploads the vertices into one vertex buffer bound at slot 0. Callers read
 * the topology, bindings, layout and vertex count to issue the draw, and Dispose releases the
 * buffer, layout and signature.
 */
using MelraLin.Utils.Types;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;
using Buffer = SharpDX.Direct3D11.Buffer;
using Vector2 = SharpDX.Vector2;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public sealed partial class VertexSystemFullScreenPos3Tex : IVertexSystem
{
    private readonly Size _chromaSize;
    private readonly ShaderSignature _shaderSignature;
    private readonly CustomVertex[] _vertexArray;
    private readonly Buffer _vertexBuffer;
    private bool _isDisposed;
    private readonly int _vertexSize = Marshal.SizeOf<CustomVertex>();

    public VertexSystemFullScreenPos3Tex(Device device, byte[] vertexShaderVertByteCode,
        Size size, Size chromaSize, bool flip = false, bool mirror = false)
    {
        _chromaSize = chromaSize;

        Size = size;

        ArgumentNullException.ThrowIfNull(device, nameof(device));
        ArgumentNullException.ThrowIfNull(vertexShaderVertByteCode,
            nameof(vertexShaderVertByteCode));

        // flip and mirror are handled by the helper; this class only maps each point the helper
        // supplies to a CustomVertex.
        _vertexArray = FullScreenTriangleHelper.CreateVertices<CustomVertex>(
            size,
            CreateVertex,
            flip,
            mirror);

        // The signature comes from the compiled vertex shader, so the layout below must supply
        // every input it declares or the InputLayout constructor throws.
        _shaderSignature = ShaderSignature.GetInputSignature(vertexShaderVertByteCode);

        // Element order must follow the CustomVertex fields: AppendAligned puts POSITION at byte
        // 0, TEXCOORD0 at 16, TEXCOORD1 at 24 and TEXCOORD2 at 32, 40 bytes in all.
        VertexLayout = new InputLayout(
            device,
            _shaderSignature,
            new[]
            {
                new InputElement(
                    "POSITION",
                    0,
                    Format.R32G32B32A32_Float,
                    InputElement.AppendAligned,
                    0),
                new InputElement(
                    "TEXCOORD",
                    0,
                    Format.R32G32_Float,
                    InputElement.AppendAligned,
                    0),
                new InputElement(
                    "TEXCOORD",
                    1,
                    Format.R32G32_Float,
                    InputElement.AppendAligned,
                    0),
                new InputElement(
                    "TEXCOORD",
                    2,
                    Format.R32G32_Float,
                    InputElement.AppendAligned,
                    0)
            });

        _vertexBuffer = Buffer.Create(
            device,
            BindFlags.VertexBuffer,
            _vertexArray);

        // The stride is the marshalled vertex size, 40 bytes, with offset 0 into the buffer.
        VertexBufferBinding vertexBufferBindings = new(
            _vertexBuffer,
            _vertexSize,
            0);

        VertexBufferBindings = new[] { vertexBufferBindings };
    }

    public PrimitiveTopology PrimitiveTopology => PrimitiveTopology.TriangleStrip;

    public SizeF Size { get; private set; }

    public VertexBufferBinding[] VertexBufferBindings { get; }

    public int VertexCount => _vertexArray.Length;

    public InputLayout VertexLayout { get; }

    private record struct CustomVertex
    {
        public Vector4 Position;
        public Vector2 TextureY;
        public Vector2 TextureU;
        public Vector2 TextureV;

        public override string ToString()
        {
            return $"{Position} {TextureY} {TextureU} {TextureV}";
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The disposed flag is set even if a release throws, so a second Dispose does not retry
        // the remaining resources.
        try
        {
            _vertexBuffer.Dispose();
            VertexLayout.Dispose();
            _shaderSignature.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Same position and luma coordinates as the single-texture system; the chroma planes are
    /// addressed with normalized coordinates too, so a point has the same coordinates on every plane
    /// whatever the chroma size.
    /// </summary>
    private CustomVertex CreateVertex(RectangleF uvRect, PointF uv, RectangleF posRect, PointF dst)
    {
        CustomVertex customVertex = new();

        customVertex.Position.X = dst.X;
        customVertex.Position.Y = dst.Y;
        customVertex.Position.Z = 0f;
        customVertex.Position.W = 1;

        // Each texture coordinate is uv times 2 over the rectangle size; with a uvRect width of
        // 1920, uv.X 960 gives 1.0 and uv.X 1920 gives 2.0.
        customVertex.TextureY.X = 2f * uv.X / uvRect.Width;
        customVertex.TextureY.Y = 2f * uv.Y / uvRect.Height;
        customVertex.TextureU = customVertex.TextureY;
        customVertex.TextureV = customVertex.TextureY;

        return customVertex;
    }
}
