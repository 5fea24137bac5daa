/*
 * Keeps an observable list of view models in step with a list of models: the constructor creates
 * one view model per model in source order and subscribes to the source's change notifications,
 * and OnSourceCollectionChanged repeats each add, move, remove, replace or reset on the view
 * models at the same positions. The source must implement INotifyCollectionChanged, or the cast in
 * the constructor throws. The subscription is never removed, so the source keeps this collection
 * reachable.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.ViewModel.Interfaces
{
    public class ObservableViewModelCollection<TViewModel, TModel> : ObservableCollection<TViewModel>
    {
        readonly System.Collections.Generic.ICollection<TModel> _source;
        readonly Func<TModel, TViewModel> _viewModelFactory;

        /// <summary>
        /// Take a collection of models and a function that converts each model into a view model.
        /// </summary>
        public ObservableViewModelCollection(System.Collections.Generic.ICollection<TModel> source, Func<TModel, TViewModel> viewModelFactory)
            : base(System.Linq.Enumerable.Select(source, viewModelFactory))
        {
            _source = source;
            _viewModelFactory = viewModelFactory;

            ((System.Collections.Specialized.INotifyCollectionChanged)_source).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnSourceCollectionChanged);
        }

        /// <summary>
        /// An override affects only view models made after construction; the initial fill hands the
        /// factory straight to the base constructor.
        /// </summary>
        protected virtual TViewModel CreateViewModel(TModel model)
        {
            return _viewModelFactory(model);
        }

        private void OnSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // Positions follow the source: two models added at index 3 become view
                        // models at 3 and 4. NewStartingIndex is used as given, so the source has
                        // to report it.
                        Insert(e.NewStartingIndex + i, CreateViewModel((TModel)e.NewItems[i]));
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    {
                        if (e.OldItems.Count == 1)
                        {
                            Move(e.OldStartingIndex, e.NewStartingIndex);
                        }
                        else
                        {
                            // For a block move the view models are copied out first, removed one
                            // by one at the same index, since each removal shifts the next one
                            // into that slot, and reinserted from NewStartingIndex. Example: two
                            // items moving from 1 to 4 leave positions 1 and 2 and are inserted at
                            // 4 and 5.
                            System.Collections.Generic.List<TViewModel> items = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(this, e.OldStartingIndex), e.OldItems.Count));

                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                RemoveAt(e.OldStartingIndex);
                            }

                            for (int i = 0; i < items.Count; i++)
                            {
                                Insert(e.NewStartingIndex + i, items[i]);
                            }
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveAt(e.OldStartingIndex);
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveAt(e.OldStartingIndex);
                    }

                    // Replacement drops the old view models and creates new ones through the Add
                    // branch at the same index.
                    goto case System.Collections.Specialized.NotifyCollectionChangedAction.Add;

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
    }
}
