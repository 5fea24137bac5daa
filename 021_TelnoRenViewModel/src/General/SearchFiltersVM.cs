/*
 * Keeps a mutable set of search filters in a DynamicData SourceList and exposes it as an
 * observable list, so subscribers get change sets when filters change. Every add, remove and edit
 * method writes straight to that one list, and Dispose tears it down once.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public class SearchFiltersVM : ReactiveObject, ISearchFiltersVM, IDisposable
    {
        #region Private fields
        /// <summary>
        /// The only store for the filters; SearchFilters returns this same instance typed as
        /// IObservableList, so consumers can observe it without the mutation methods.
        /// </summary>
        private readonly SourceList<ISearchFilter> _searchFilters = new();

        private bool _isDisposed;
        #endregion

        #region Properties

        #region Public properties
        /// <summary>
        /// Gets the search filters
        /// </summary>
        public IObservableList<ISearchFilter> SearchFilters
        {
            get { return _searchFilters; }
        }
        #endregion

        #endregion

        #region Constructors
        #endregion

        #region Public methods
        public void Dispose()
        {
            // A second Dispose call returns here and does nothing.
            if (_isDisposed)
            {
                return;
            }
            try
            {
                _searchFilters.Dispose();
            }
            finally
            {
                // Set in finally so that, even if disposing the list throws, the object still
                // counts as disposed and later calls skip it.
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Add some search filters
        /// </summary>
        /// <param name="searchFilters"></param>
        public void AddSearchFilters(IEnumerable<ISearchFilter> searchFilters)
        {
            // AddRange publishes the whole batch as a single change set instead of one per filter.
            _searchFilters.AddRange(searchFilters);
        }

        /// <summary>
        /// Add a search filter
        /// </summary>
        /// <param name="filter"></param>
        public void AddSearchFilter(ISearchFilter filter)
        {
            _searchFilters.Add(filter);
        }

        /// <summary>
        /// Remove some search filters
        /// </summary>
        /// <param name="searchFilters"></param>
        public void RemoveSearchFilters(List<ISearchFilter> searchFilters)
        {
            // Removes the given filters in one change set.
            _searchFilters.RemoveMany(searchFilters);
        }

        /// <summary>
        /// Remove a search filter
        /// </summary>
        /// <param name="filter"></param>
        public void RemoveSearchFilter(ISearchFilter filter)
        {
            _searchFilters.Remove(filter);
        }

        /// <summary>
        /// Edit the filters
        /// </summary>
        /// <param name="action"></param>
        public void Edit(Action<IExtendedList<ISearchFilter>> action)
        {
            // Changes made inside the action are batched and published as one change set after it
            // returns.
            _searchFilters.Edit(action);
        }
        #endregion

        #region Private methods
        #endregion
    }
}
