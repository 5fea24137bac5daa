/*
 * Exposes a Direct3D 11 texture's native pointer as a SafeBuffer that does not own its handle, so
 * disposal never releases the texture.
 */
namespace MelraLin.Video.Filtering;

using System.Runtime.InteropServices;
using SharpDX.Direct3D11;

public sealed class SafeBufferTexture2D : SafeBuffer
{
    public SafeBufferTexture2D(Texture2D texture) : base(false)
    {
        Texture = texture;
        handle = texture.NativePointer;
    }

    public Texture2D Texture { get; }

    protected override bool ReleaseHandle()
    {
        return true;
    }
}
