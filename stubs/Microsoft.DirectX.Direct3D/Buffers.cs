// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D.dll): vertex and index buffers kept
// in managed arrays. Lock hands out the stored array, so changes made through it are kept, as with
// locked video memory.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public abstract class Resource : IDisposable
    {
        public bool Disposed { get; private set; }

        public virtual void Dispose()
        {
            Disposed = true;
        }
    }

    public class VertexBuffer : Resource
    {
        private readonly Array data;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            data = Array.CreateInstance(typeVertexType, numVerts);
        }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            Array source = (Array)data;
            Array.Copy(source, 0, this.data, lockAtOffset, Math.Min(source.Length, this.data.Length - lockAtOffset));
        }

        /// <summary>Returns the whole buffer when both arguments are 0.</summary>
        public Array Lock(int offsetToLock, int sizeToLock)
        {
            return data;
        }

        public void Unlock()
        {
        }
    }

    public class IndexBuffer : Resource
    {
        private readonly Array data;

        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
        {
            data = Array.CreateInstance(typeIndexType, numberIndices);
        }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            Array source = (Array)data;
            Array.Copy(source, 0, this.data, lockAtOffset, Math.Min(source.Length, this.data.Length - lockAtOffset));
        }
    }

    /// <summary>A back buffer in managed memory, 4 bytes per pixel, pitch = width * 4.</summary>
    public class Surface : Resource
    {
        private readonly byte[] memory;
        private readonly int pitch;

        internal Surface(int width, int height)
        {
            pitch = Math.Max(width, 0) * 4;
            memory = new byte[pitch * Math.Max(height, 0)];
        }

        public GraphicsStream LockRectangle(LockFlags flags, out int pitch)
        {
            pitch = this.pitch;
            return new GraphicsStream(memory);
        }

        public void UnlockRectangle()
        {
        }
    }
}
