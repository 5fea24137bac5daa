/*
 * Holds view models in a thread-safe observable collection and repeats changes of a model
 * collection on them, creating each new view model on the dispatcher's thread.
 * OnSourceCollectionChanged handles each kind of change; unlike ObservableViewModelCollection it
 * accepts notifications without an index, appending added items and finding removed ones by
 * mapping each view model back to its model with _uniqueIdFunc. A reset clears the list and
 * rebuilds it from _source.
 */
using System;
using TelnoRen.Common;

namespace TelnoRen.ViewModel.Interfaces
{
    public class ThreadSafeObservableViewModelCollection<TViewModel, TModel> : ThreadSafeObservableCollection<TViewModel>
    {
        #region Constructors

        #endregion

        #region Methods

        protected static TViewModel CreateViewModel(System.Windows.Threading.Dispatcher dispatcher, Func<TModel, TViewModel> factory, TModel model)
        {
            // On the dispatcher thread the factory runs directly; from any other thread Invoke
            // with Send priority runs it ahead of other pending dispatcher work and blocks the
            // caller until the view model comes back.
            if (dispatcher.CheckAccess())
            {
                return factory(model);
            }
            else
            {
                // Get back on the UI thread
                return (TViewModel)dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Func<TViewModel>)(() => factory(model)));
            }

        }

        /// <summary>
        /// Uses the inherited _dispatcher together with the factory held in _createVMFactoryFunc.
        /// </summary>
        protected virtual TViewModel CreateViewModel(TModel model)
        {
            return CreateViewModel(_dispatcher, _createVMFactoryFunc, model);
        }

        #endregion

        #region Event Handlers

        private void OnSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // NewStartingIndex is -1 when the source gives no position; each item is
                        // then appended at Count, which keeps the order of NewItems.
                        if (e.NewStartingIndex != -1)
                        {
                            Insert(e.NewStartingIndex + i, CreateViewModel((TModel)e.NewItems[i]));
                        }
                        else
                        {
                            Insert(Count, CreateViewModel((TModel)e.NewItems[i]));
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    if (e.OldItems.Count == 1)
                    {
                        Move(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    else
                    {
                        // Same block move as in ObservableViewModelCollection: copy the view
                        // models out, remove them, then reinsert them from NewStartingIndex.
                        System.Collections.Generic.List<TViewModel> items = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(this, e.OldStartingIndex), e.OldItems.Count));

                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            // Without an index, the view models whose mapped model equals the old
                            // item are removed by value instead of by position.
                            if (e.OldStartingIndex != -1)
                                RemoveAt(e.OldStartingIndex);
                            else
                            {
                                // If we're not given an index, search for the object

                                TModel modelObject = (TModel)e.OldItems[i];

                                // NOTE: There may be more than one, remove them all!
                                var viewModels = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Items, viewModel => this._uniqueIdFunc(viewModel).Equals(modelObject)));
                                // The matches are copied to a list first because removing from
                                // Items while enumerating it would break the enumeration; every
                                // match is removed, so duplicates of the same model all go.
                                foreach (var viewModel in viewModels)
                                    base.Remove(viewModel);
                            }
                        }

                        for (int i = 0; i < items.Count; i++)
                        {
                            Insert(e.NewStartingIndex + i, items[i]);
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        // With an index, repeated RemoveAt at that one position removes
                        // consecutive items, as each removal shifts the next into place.
                        if (e.OldStartingIndex != -1)
                            RemoveAt(e.OldStartingIndex);
                        else
                        {
                            // If we're not given an index, search for the object

                            TModel modelObject = (TModel)e.OldItems[i];

                            // NOTE: There may be more than one, remove them all!
                            var viewModels = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Items, viewModel => this._uniqueIdFunc(viewModel).Equals(modelObject)));
                            foreach (var viewModel in viewModels)
                                base.Remove(viewModel);
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        // Old view models are removed as in the Remove branch, then the Add branch
                        // creates new ones for NewItems, appending them if no index was given.
                        if (e.OldStartingIndex != -1)
                            RemoveAt(e.OldStartingIndex);
                        else
                        {
                            // If we're not given an index, search for the object

                            TModel modelObject = (TModel)e.OldItems[i];

                            // NOTE: There may be more than one, remove them all!
                            var viewModels = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Items, viewModel => this._uniqueIdFunc(viewModel).Equals(modelObject)));
                            foreach (var viewModel in viewModels)
                                base.Remove(viewModel);
                        }
                    }

                    goto case System.Collections.Specialized.NotifyCollectionChangedAction.Add;

                // After clearing, the view models are rebuilt from the source collection.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    Clear();

                    // Now Re-add them all
                    foreach (TModel model in _source)
                    {
                        Add(CreateViewModel(model));
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The model collection that a reset rebuilds from.
        /// </summary>
        readonly System.Collections.Generic.ICollection<TModel> _source;
        /// <summary>
        /// Builds one view model from a model; CreateViewModel always runs it on the dispatcher
        /// thread.
        /// </summary>
        readonly Func<TModel, TViewModel> _createVMFactoryFunc;
        /// <summary>
        /// Maps a view model back to its model; the result is compared with Equals to find the view
        /// models to remove when no index is given.
        /// </summary>
        readonly Func<TViewModel, TModel> _uniqueIdFunc;
    }
}
