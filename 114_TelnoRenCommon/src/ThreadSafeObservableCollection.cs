using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace TelnoRen.Common
{
    /// <summary>
    /// Observable collection that may be changed from any thread: every change runs on the
    /// dispatcher of the thread that created the collection, so bound views see it on their own
    /// thread. A change made on that thread runs at once; from another thread the caller waits
    /// until the dispatcher has made it.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        protected readonly Dispatcher _dispatcher;

        public ThreadSafeObservableCollection()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void InsertItem(int index, T item)
        {
            OnDispatcher(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            OnDispatcher(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            OnDispatcher(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnDispatcher(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            OnDispatcher(() => base.ClearItems());
        }

        private void OnDispatcher(System.Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }
    }
}
