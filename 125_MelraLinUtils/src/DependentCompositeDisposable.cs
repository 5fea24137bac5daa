/*
 * Wraps an Rx CompositeDisposable so that one dependent object is disposed together with a group
 * of other disposables, either before or after them as DisposeOrder chooses. The constructors fill
 * the inner composite in that order, because CompositeDisposable disposes its items in the order
 * they were added. The collection members forward to the inner composite, and Dispose releases it
 * and drops the reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace MelraLin.Utils
{
    /// <summary>
    /// Represents a group of disposable resources that are composed with a dependent object.
    /// </summary>
    /// <typeparam name="T">Disposable type</typeparam>
    public sealed class DependentCompositeDisposable<T> : ICollection<IDisposable>, ICancelable
        where T : IDisposable
    {
        /// <summary>
        /// Holds the dependent and every added item; Dispose sets it to null, which IsDisposed
        /// reads as disposed.
        /// </summary>
        private CompositeDisposable _innerCompositeDisposable;

        public DependentCompositeDisposable(T dependent, params IDisposable[] disposables)
            : this(dependent, DisposeOrder.AfterDisposables, disposables)
        {
        }

        public DependentCompositeDisposable(
            T dependent,
            DisposeOrder disposeOrder,
            params IDisposable[] disposables)
        {
            if (disposables == null)
            {
                throw new ArgumentNullException(nameof(disposables));
            }

            Dependent = dependent;

            _innerCompositeDisposable = new CompositeDisposable();

            // Insertion order decides disposal order. With disposables a and b and
            // AfterDisposables, the inner list is a, b, dependent, and disposal runs in that
            // order.
            switch (disposeOrder)
            {
                case DisposeOrder.BeforeDisposables:
                    _innerCompositeDisposable.Add(dependent);
                    foreach (var innerDisposable in disposables)
                    {
                        _innerCompositeDisposable.Add(innerDisposable);
                    }

                    break;
                case DisposeOrder.AfterDisposables:
                    foreach (var innerDisposable in disposables)
                    {
                        _innerCompositeDisposable.Add(innerDisposable);
                    }
                    _innerCompositeDisposable.Add(dependent);

                    break;
                // Any value outside the two named orders, such as a cast integer, makes the
                // constructor throw.
                default:
                    throw new ArgumentOutOfRangeException(nameof(disposeOrder));
            }
        }

        /// <summary>
        /// This overload has no order parameter and always adds the dependent after the enumerated
        /// items, as AfterDisposables does.
        /// </summary>
        public DependentCompositeDisposable(T dependent, IEnumerable<IDisposable> disposables)
        {
            if (disposables == null)
            {
                throw new ArgumentNullException(nameof(disposables));
            }

            Dependent = dependent;
            _innerCompositeDisposable = new CompositeDisposable(disposables);
            _innerCompositeDisposable.Add(dependent);
        }

        /// <summary>
        /// Still returns the dependent after Dispose, because only the inner composite reference is
        /// cleared.
        /// </summary>
        public T Dependent { get; private set; }

        public void Dispose()
        {
            // After disposal the inner field is null, so the forwarding members below, except
            // IsDisposed, throw NullReferenceException; repeated Dispose calls are ignored.
            _innerCompositeDisposable?.Dispose();
            _innerCompositeDisposable = null;
        }

        #region Forwarding Methods to the inner composite disposable
        // They're mostly just copies from the source of CompositeDisposable class.
        // https://github.com/dotnet/reactive/blob/master/Rx.NET/Source/src/System.Reactive/Disposables/CompositeDisposable.cs

        public bool IsDisposed => _innerCompositeDisposable?.IsDisposed ?? true;

        public int Count => _innerCompositeDisposable.Count;

        /// <summary>
        /// Items added after construction go after the dependent, so they are disposed after it
        /// even under AfterDisposables.
        /// </summary>
        public void Add(IDisposable item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            _innerCompositeDisposable.Add(item);
        }

        /// <summary>
        /// CompositeDisposable.Remove also disposes the item it finds, so removing the dependent
        /// disposes it early.
        /// </summary>
        public bool Remove(IDisposable item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return _innerCompositeDisposable.Remove(item);
        }

        /// <summary>
        /// Disposes and removes every item, including the dependent, while this instance stays
        /// undisposed and can take new items.
        /// </summary>
        public void Clear()
        {
            _innerCompositeDisposable.Clear();
        }

        public bool Contains(IDisposable item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return _innerCompositeDisposable.Contains(item);
        }

        public void CopyTo(IDisposable[] array, int arrayIndex) => _innerCompositeDisposable.CopyTo(array, arrayIndex);

        public bool IsReadOnly => _innerCompositeDisposable.IsReadOnly;

        public IEnumerator<IDisposable> GetEnumerator() => _innerCompositeDisposable.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion
    }
}
