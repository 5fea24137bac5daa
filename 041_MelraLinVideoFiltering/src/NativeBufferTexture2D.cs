/*
 * Wraps a D3D11 texture as a NativeBuffer whose handle is the texture's native pointer and whose
 * size is its width times four. ReleaseHandle only reports success.
 */
using MelraLin.MotionCatalyst.DomainModel;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering
{
	public sealed class NativeBufferTexture2D : NativeBuffer
	{
		public Texture2D Texture { get; }

		public NativeBufferTexture2D(Texture2D texture) : base(texture.NativePointer, (ulong)(texture.Description.Width * 4), false)
		{
			Texture = texture;
			handle = texture.NativePointer;
		}

		protected override bool ReleaseHandle()
		{
			return true;
		}
	}
}
