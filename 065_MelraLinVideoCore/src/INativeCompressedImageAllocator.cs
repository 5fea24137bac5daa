/*
 * Allocates compressed images from definitions, and copies one native image into another.
 */
using System.Buffers;
using TelnoRen.Utilities;

namespace MelraLin.Video.Core;

public interface INativeCompressedImageAllocator : IObjectAllocator<NativeCompressedImage, NativeCompressedImageDef>
{
	void CopyImage(NativeImage src, NativeImage dst);
}
