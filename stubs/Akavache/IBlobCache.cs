// Stand-in for Akavache: the blob cache contract that the program's persistence layer hands out.
// Only the members that the program calls are here; a part that calls more adds them.
namespace Akavache
{
    /// <summary>
    /// A key/value store of byte blobs.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>The object stored under <paramref name="key"/>; fails with KeyNotFoundException when there is none.</summary>
        System.IObservable<T> GetObject<T>(string key);

        /// <summary>Stores <paramref name="value"/> under <paramref name="key"/>, replacing what was there.</summary>
        System.IObservable<System.Reactive.Unit> InsertObject<T>(string key, T value);
    }
}
