/*
 * Keeps a searchable, sorted list of shaft fitting descriptions and turns the user's pick into a
 * search filter. The descriptions are built once and ordered by description text. They are loaded
 * into a DynamicData cache keyed by shaft, and that cache feeds a filtered, sorted, bound view
 * which re-filters on each SearchText change. While Active is true, the selected fitting is
 * published as one filter on the shared filter collection, and the previous filter is removed
 * before a new one is added. Dispose releases the cache and the pipeline subscription.
 */
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library.Filters;

namespace TelnoRen.ViewModel.Library.Filters
{
    /// <summary>
    /// Provides functionality for filtering by shaft fitting.
    /// </summary>
    public sealed class ShaftFittingFilterVM : ReactiveObject, IShaftFittingFilterVM
    {
        private readonly ISearchFiltersVM _searchFiltersVM;
        private readonly ReadOnlyObservableCollection<IShaftFittingDescriptionVM> _filteredShaftFittings;

        private IShaftFittingDescriptionVM _selectedShaftFitting;
        /// <summary>
        /// The filter currently added to the shared collection, or null when none is; Reset removes
        /// exactly this instance.
        /// </summary>
        private ISearchFilter _activeFilter;
        private bool _active;
        private readonly TelnoRen.Utilities.DisposableGroup _cds = new TelnoRen.Utilities.DisposableGroup([]);
        public ShaftFittingFilterVM(ISearchFiltersVM searchFiltersVM)
        {
            _searchFiltersVM = searchFiltersVM;

            // Get the sorted ShaftFittings.
            Shafts = GetSortedShaftFittings();


            // Maps a shaft enum value, cast to int, to its position in the sorted list, and each
            // value must be below the list count. For example, if the shaft with value 3 sorts
            // first, entry 3 holds 0.
            int[] shaftToSortingIndex = new int[Shafts.Count];
            for (int i = 0; i < Shafts.Count; i++)
            {
                int swingThoughtId = (int)Shafts[i].Shaft;
                shaftToSortingIndex[swingThoughtId] = i;
            }


            //Populate the cache with the collection of ShaftFittings
            var shaftFittingCache = new SourceCache<IShaftFittingDescriptionVM, PelviRaShaftEnum>(cd => cd.Shaft)
                .AddTo(_cds);
            // The predicate below reads SearchText at each call and is reapplied whenever
            // SearchText changes. The empty initial text matches every description, and the
            // comparer keeps the bound list in the precomputed order.
            shaftFittingCache.Edit(editable => editable.AddOrUpdate(Shafts));

            // Realize the search test observable.
            var searchTest = Observable
                .Return<Func<IShaftFittingDescriptionVM, bool>>(
                    shaftDescription => shaftDescription.Description.Contains(
                    this.SearchText, StringComparison.CurrentCultureIgnoreCase));

            // The text for the search in the Search box.
            var searchTextStream = this.WhenValueChanged(vm => vm.SearchText)
                .Select(_ => Unit.Default);

            // Provides the sorting strategy for the ShaftFittings.
            var sortingStrategy = Comparer<IShaftFittingDescriptionVM>
                .Create((a, b) => shaftToSortingIndex[(int)a.Shaft] -
                                  shaftToSortingIndex[(int)b.Shaft]);

            // Realize the filtered ShaftFittings.
            shaftFittingCache.Connect()
                .Filter(predicateChanged: searchTest, reapplyFilter: searchTextStream)
                .SortAndBind(out _filteredShaftFittings, sortingStrategy)
                .Do(UpdateSelectedShaft)
                .DisposeMany()
                .Subscribe()
                .AddTo(_cds);

            SelectedShaftFittingStream = this.WhenValueChanged(vm => vm.SelectedShaftFitting);
        }

        public bool Active
        {
            get => _active;
            set
            {
                // Set or Reset runs on every assignment, even when the value is unchanged, so
                // assigning true again rebuilds the filter from the current selection.
                this.RaiseAndSetIfChanged(ref _active, value);
                if (_active)
                {
                    Set();
                }
                else
                {
                    Reset();
                }
            }
        }

        public IShaftFittingDescriptionVM SelectedShaftFitting
        {
            get => _selectedShaftFitting;
            set
            {
                // The index is re-announced because it is derived from the selection. When Active
                // is true, the filter is replaced to follow the new selection, and a null
                // selection gives a filter built from a null shaft.
                this.RaiseAndSetIfChanged(ref _selectedShaftFitting, value);
                this.RaisePropertyChanged(nameof(SelectedShaftFittingIndex));
                if (Active)
                {
                    Set();
                }
            }
        }

        public int SelectedShaftFittingIndex
        {
            // Returns -1 when nothing is selected or when the selection is hidden by the current
            // search text.
            get => SelectedShaftFitting != null ? FilteredShaftFitting.IndexOf(SelectedShaftFitting) : -1;
            set
            {
                // Negative values, such as -1 from a cleared list selection, are ignored; a value
                // must be below the filtered count.
                if (value >= 0)
                {
                    SelectedShaftFitting = FilteredShaftFitting[value];
                }
            }
        }

        /// <summary>
        ///     Gets the stream for <see cref="SelectedShaftFitting" />.
        /// </summary>
        public IObservable<IShaftFittingDescriptionVM> SelectedShaftFittingStream { get; }
        public ReadOnlyObservableCollection<IShaftFittingDescriptionVM> FilteredShaftFitting => _filteredShaftFittings;

        

        /// <summary>
        ///     Gets or sets the text used to search the list of shaft fittings.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }
        private string _searchText = string.Empty;

        /// <summary>
        /// Gets the list of ShaftFittings, in the order that they are sorted.
        /// </summary>
        private List<IShaftFittingDescriptionVM> Shafts { get; }
        /// <summary>
        /// Converts the <see cref="PelviRaShaftDescription.ShaftDescriptions"/> to <see cref="ShaftFittingDescriptionVM"/>
        /// And sorted them by their Description.
        /// </summary>
        [SuppressMessage("Style", "IDE0305:Simplify collection initialization")]
        private static List<IShaftFittingDescriptionVM> GetSortedShaftFittings()
        {
            // Wraps each value of the description collection and orders the results by Description
            // with the default string comparer; this order defines the sort index.
            return PelviRaShaftDescription.ShaftDescriptions
                .Select(
                    shaftFitting => new ShaftFittingDescriptionVM(shaftFitting.Value))
                .OrderBy(v => v.Description).ToList<IShaftFittingDescriptionVM>();
        }

        #region Search
        private void Set()
        {
            // Removing the previous filter first keeps at most one shaft filter from this instance
            // in the shared collection.
            Reset();
            _activeFilter = new General.SearchFilterShaftFitting(SelectedShaftFitting?.Shaft);
            _searchFiltersVM.AddSearchFilter(_activeFilter);
        }

        private void Reset()
        {
            if (_activeFilter != null)
            {
                _searchFiltersVM.RemoveSearchFilter(_activeFilter);
            }

            _activeFilter = null;
        }
        #endregion


        #region Update Selected Shaft

        /// <summary>
        /// Runs after each change set, such as a reapplied search, because the selection's position
        /// in the filtered list can shift. It re-announces the index only when a selection exists
        /// and is still visible.
        /// </summary>
        private void UpdateSelectedShaft(IChangeSet<IShaftFittingDescriptionVM, PelviRaShaftEnum> _)
        {
            if (SelectedShaftFitting == null) return;
            if (!FilteredShaftFitting.Contains(SelectedShaftFitting))    return;

            this.RaisePropertyChanged(nameof(SelectedShaftFittingIndex));
        }

        #endregion
        
        public void Dispose()
        {
            _cds?.Dispose();
        }
    }
}
