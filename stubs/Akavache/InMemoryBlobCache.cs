// Stand-in for Akavache: a blob cache held in memory (used when no persistent store is configured).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

namespace Akavache
{
    public class InMemoryBlobCache : IBlobCache
    {
        private readonly ISerializer _serializer;
        private readonly ConcurrentDictionary<string, byte[]> _blobs = new ConcurrentDictionary<string, byte[]>();

        public InMemoryBlobCache(ISerializer serializer) { _serializer = serializer; }

        public IObservable<T> GetObject<T>(string key) => Observable.Defer(() =>
            _blobs.TryGetValue(key, out var bytes)
                ? Observable.Return(_serializer.Deserialize<T>(bytes))
                : Observable.Throw<T>(new KeyNotFoundException($"The given key '{key}' was not present in the cache.")));

        public IObservable<Unit> InsertObject<T>(string key, T value) => Observable.Start(() =>
        {
            _blobs[key] = _serializer.Serialize(value);
        });
    }
}
