/*
 * Disposable vertex setup for drawing: topology, input layout, vertex buffer bindings, vertex
 * count and a floating-point size.
 */
using MelraLin.Utils.Types;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IVertexSystem : IDisposable
{
    public PrimitiveTopology PrimitiveTopology { get; }

    public InputLayout VertexLayout { get; }

    public VertexBufferBinding[] VertexBufferBindings { get; }

    public int VertexCount { get; }

    public SizeF Size { get; }
}
