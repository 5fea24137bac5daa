/*
 * A single-method contract that returns an unsigned 64-bit size from its implementer.
 */
namespace MelraLin.Video.Utilities;

public interface INativeAllocatorSizeCheck
{
    ulong GetAllocatedSize();
}
