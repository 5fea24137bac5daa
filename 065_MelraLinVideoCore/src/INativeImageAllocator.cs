/*
 * Allocates native images from definitions, copies between images, and tells whether two
 * definitions allow reuse.
 */
using System.Buffers;
using TelnoRen.Utilities;
using MelraLin.Video.Core.Extensions;

namespace MelraLin.Video.Core;

public interface INativeImageAllocator : IObjectAllocator<NativeImage, NativeImageDef>
{
	void CopyImage(NativeImage srcImage, NativeImage dst);
	bool CanReuse(NativeImageDef a, NativeImageDef b);
}
