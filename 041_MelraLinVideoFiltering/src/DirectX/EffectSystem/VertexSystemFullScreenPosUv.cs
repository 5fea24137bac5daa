/*
 * Builds the vertex data for a full-screen triangle strip with one texture coordinate per vertex.
 * The constructor gets the vertices from FullScreenTriangleHelper through CreateVertex and makes
 * an input layout checked against the vertex shader's signature. It then uploads the vertices into
 * a single vertex buffer bound at slot 0. The draw side reads the topology, binding, layout and
 * vertex count, and Dispose releases the buffer, layout and signature once.
 */
using MelraLin.Utils.Types;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Buffer = SharpDX.Direct3D11.Buffer;
using Vector2 = SharpDX.Vector2;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public sealed class VertexSystemFullScreenPosUv : IVertexSystem
{
    private readonly CustomVertex[] _vertexArray;
    private bool _isDisposed;
    private readonly Buffer _vertexBuffer;
    private readonly InputLayout _vertexLayout;
    private readonly ShaderSignature _shaderSignature;
    private readonly int _vertexSize = Marshal.SizeOf<CustomVertex>();

    public VertexSystemFullScreenPosUv(Device device, byte[] vertexShaderVertByteCode,
        SizeF size, bool flip = false, bool mirror = false)
    {
        Size = size;

        ArgumentNullException.ThrowIfNull(vertexShaderVertByteCode,
            nameof(vertexShaderVertByteCode));

        _vertexArray = FullScreenTriangleHelper.CreateVertices<CustomVertex>(
            size,
            CreateVertex,
            flip,
            mirror);

        _shaderSignature = ShaderSignature.GetInputSignature(vertexShaderVertByteCode);

        // POSITION then TEXCOORD0 match the CustomVertex fields at byte offsets 0 and 16, for a
        // 24-byte stride; the shader's input signature must be satisfiable by these elements or
        // layout creation throws.
        _vertexLayout = new InputLayout(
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
                    0)
            });

        _vertexBuffer = Buffer.Create(
            device,
            BindFlags.VertexBuffer,
            _vertexArray);

        VertexBufferBinding vertexBufferBindings = new(
            _vertexBuffer,
            _vertexSize,
            0);

        VertexBufferBindings = new[] { vertexBufferBindings };
    }

    public SizeF Size { get; private set; }

    public PrimitiveTopology PrimitiveTopology => PrimitiveTopology.TriangleStrip;

    public InputLayout VertexLayout => _vertexLayout;

    public VertexBufferBinding[] VertexBufferBindings { get; }

    public int VertexCount => _vertexArray.Length;

    private static CustomVertex CreateVertex(RectangleF uvRect, PointF uv, RectangleF posRect, PointF dst)
    {
        CustomVertex customVertex = new();

        customVertex.Position.X = dst.X;
        customVertex.Position.Y = dst.Y;

        customVertex.Position.Z = 0f;
        customVertex.Position.W = 1;

        // The coordinate is uv times 2 over the rectangle size; for a height of 1080, uv.Y 540
        // gives 1.0 and uv.Y 1080 gives 2.0, while Position keeps dst with Z 0 and W 1.
        customVertex.UV.X = 2f * uv.X / uvRect.Width;
        customVertex.UV.Y = 2f * uv.Y / uvRect.Height;

        return customVertex;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The flag is set in finally, so if one release throws, the releases after it are skipped
        // and a later Dispose does not retry them.
        try
        {
            _vertexBuffer.Dispose();
            _vertexLayout.Dispose();
            _shaderSignature.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    [DebuggerDisplay("{Position} {UV}")]
    private struct CustomVertex
    {
        public Vector4 Position;
        public Vector2 UV;

        public override string ToString() => $"{Position} {UV}";
    }
}
