// Stand-in for Akavache: the blob cache contract that the program's persistence layer hands out.
// Only the members that the program calls are here; a part that calls more adds them.
namespace Akavache
{
    /// <summary>
    /// A key/value store of byte blobs.
    /// </summary>
    public interface IBlobCache
    {
    }
}
