using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using DynamicData;

namespace MelraLin.Utils.DynamicData
{
    /// <summary>
    /// An observable list that holds nothing and never changes: Connect sends one empty change set.
    /// </summary>
    public sealed class EmptyObservableList<T> : IObservableList<T>
    {
        public IObservable<int> CountChanged => Observable.Return(0);

        public int Count => 0;

        public IEnumerable<T> Items => Array.Empty<T>();

        public IObservable<IChangeSet<T>> Connect(Func<T, bool> predicate = null) =>
            Observable.Return<IChangeSet<T>>(ChangeSet<T>.Empty);

        public IObservable<IChangeSet<T>> Preview(Func<T, bool> predicate = null) => Observable.Never<IChangeSet<T>>();

        public void Dispose()
        {
        }
    }
}
