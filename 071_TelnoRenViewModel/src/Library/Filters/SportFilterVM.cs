/*
 * Keeps a searchable list of sport descriptions, with BaseballBatAndPitch and BaseballPitch first
 * and the rest alphabetical, and turns the selected sport into a search filter. The selection
 * starts at the first listed sport and then follows the sport activity model's Sport stream. A
 * DynamicData cache keyed by sport feeds a filtered, sorted, bound view that re-filters on each
 * SearchText change. While Active is true, the selected sport is published as one filter on the
 * shared filter collection and is replaced whenever the selection changes. Dispose releases the
 * subscriptions and the cache.
 */
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace TelnoRen.ViewModel.Library.Filters
{
    /// <summary>
    /// Provides functionality for filtering by sport.
    /// </summary>
    public sealed class SportFilterVM : ReactiveObject, ISportFilterVM, IDisposable
    {
        private readonly ISearchFiltersVM _searchFiltersVM;
        private readonly ReadOnlyObservableCollection<ISportDescriptionVM> _filteredSports;
        private ISearchFilter _activeFilter;
        private ISportDescriptionVM _selectedSport;
        private bool _active;
        /// <summary>
        /// Position of each sport in the sorted list, indexed by the sport enum value cast to int;
        /// each value must be below the number of sport descriptions.
        /// </summary>
        private readonly int[] _sportToSortingIndex = new int[SportDescription.Sports.Count];
        /// <summary>
        /// Holds the model subscription, the cache and the pipeline subscription; it is set to null
        /// on Dispose so that a second call does nothing.
        /// </summary>
        private DisposableGroup? _cds = new DisposableGroup([]);
        public SportFilterVM(ISearchFiltersVM searchFiltersVM, ISportActivityModel sportActivityModel)
        {
            _searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));

            // Get the sorted sports.
            Sports = GetSortedSports();
            for (int i = 0; i < Sports.Count; i++)
            {
                int sportId = (int)Sports[i].Sport;
                _sportToSortingIndex[sportId] = i;
            }

            // Starts on the first sorted sport, which is a baseball entry when either baseball
            // sport is present.
            _selectedSport = Sports[0];

            // Each sport emitted by the model becomes the selection, and it must be one of the
            // listed sports or First throws.
            _cds.Add(sportActivityModel.Sport.Subscribe(OnProductModelSportChanged));
            //Populate the cache with the collection of sports
            var sportCache = new SourceCache<ISportDescriptionVM, SportEnum>(sd => sd.Sport);
            _cds.Add(sportCache);
            // The predicate below reads SearchText at each call and is reapplied whenever
            // SearchText changes, so the empty initial text matches every sport. The comparer
            // orders by the precomputed index, which keeps the bound list in sorted order.
            sportCache.Edit(editable => editable.AddOrUpdate(Sports));


            // Realize the search test observable.
            var searchTest = Observable
                .Return<Func<ISportDescriptionVM, bool>>(
                    sportDescription => sportDescription.Description.Contains(
                    this.SearchText, StringComparison.CurrentCultureIgnoreCase));

            // The text for the search in the Search box.
            var searchTextStream = this.WhenValueChanged(vm => vm.SearchText)
                .Select(_ => Unit.Default);

            // Provides the sorting strategy for the sports.
            var sortingStrategy = Comparer<ISportDescriptionVM>
                .Create((a, b) => _sportToSortingIndex[(int)a.Sport] -
                _sportToSortingIndex[(int)b.Sport]);

            // Realize the filtered sports.
            _cds.Add(sportCache.Connect()
                .Filter(predicateChanged: searchTest, reapplyFilter: searchTextStream)
                .SortAndBind(out _filteredSports, sortingStrategy)
                .Do(UpdateSelectedSport)
                .DisposeMany()
                .Subscribe());

            SelectedSportStream = this.WhenValueChanged(vm => vm.SelectedSport);

            ActiveStream = this.WhenValueChanged(vm => vm.Active);
        }
        public bool Active
        {
            get => _active;
            set
            {
                // Set or Reset runs on every assignment, even an unchanged one, so assigning true
                // again rebuilds the filter.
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

        public ISportDescriptionVM SelectedSport
        {
            get => _selectedSport;
            set
            {
                // An equal sport returns early, so repeated model emissions neither raise
                // notifications nor rebuild the filter; a null value throws here.
                if (value.Equals(_selectedSport)) return;
                this.RaiseAndSetIfChanged(ref _selectedSport, value);
                this.RaisePropertyChanged(nameof(SelectedSportIndex));
                if (Active)
                {
                    Set();
                }
            }
        }

        public int SelectedSportIndex
        {
            // Returns -1 when the selected sport is hidden by the current search text.
            get => FilteredSports.IndexOf(SelectedSport);
            set
            {
                // Negative values are ignored; a value must be below the filtered count.
                if (value >= 0)
                {
                    SelectedSport = FilteredSports[value];
                }
            }
        }

        /// <summary>
        ///     Gets the stream for <see cref="SelectedSport" />.
        /// </summary>
        public IObservable<ISportDescriptionVM> SelectedSportStream { get; }

        public IObservable<bool> ActiveStream { get; }

        public ReadOnlyObservableCollection<ISportDescriptionVM> FilteredSports => _filteredSports;
        /// <summary>
        ///     Gets or sets the text used to search the list of sports.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }
        private string _searchText = string.Empty;

        /// <summary>
        /// Gets the list of sports, in the order that they are sorted.
        /// </summary>
        private List<ISportDescriptionVM> Sports { get; }
        /// <summary>
        /// Converts the <see cref="SportDescription.Sports"/> to <see cref="SportDescriptionVM"/>
        /// And sorted them by their Description.
        /// </summary>
        [SuppressMessage("Style", "IDE0305:Simplify collection initialization")]
        private static List<ISportDescriptionVM> GetSortedSports()
        {
            // Takes the two baseball entries in their source order, removes them from the
            // alphabetical list with Except, and puts them in front with InsertRange. For example,
            // a source of A, BaseballPitch, C, BaseballBatAndPitch gives BaseballPitch,
            // BaseballBatAndPitch, A, C.
            var basebalAndTraining = SportDescription.Sports.Where(s => s.Sport == SportEnum.BaseballBatAndPitch ||
                s.Sport == SportEnum.BaseballPitch).ToArray();

            var sports = SportDescription
                .Sports
                .OrderBy(s => s.Description)
                .Except(basebalAndTraining).ToList();
            sports.InsertRange(0, basebalAndTraining);

            return sports
                .Select(
                    v => new SportDescriptionVM(v)).ToList<ISportDescriptionVM>();
        }

        #region OnProductModelSportChanged
        /// <summary>
        /// When the ActiveProductModel is changed<br/>
        /// change the SelectedSport to reflect the ProductModel.
        /// </summary>
        private void OnProductModelSportChanged(SportEnum sportEnum)
        {
            // Assigning through the property keeps the index notification and the filter update.
            SelectedSport = Sports.First(s => s.Sport == sportEnum);
        }
        #endregion

        #region Search
        private void Set()
        {
            // Removing the previous filter first keeps at most one sport filter from this instance
            // in the shared collection.
            Reset();
            _activeFilter = new SearchFilterSport(SelectedSport.Sport);
            _searchFiltersVM.AddSearchFilter(_activeFilter);
        }

        private void Reset()
        {
            if (_activeFilter == null) return;

            _searchFiltersVM.RemoveSearchFilter(_activeFilter);
            _activeFilter = null;
        }
        #endregion

        #region Update Selected Sport

        private void UpdateSelectedSport(IChangeSet<ISportDescriptionVM, SportEnum> _)
        {
            // Runs after each change set, because a reapplied search can move the selection within
            // the filtered list; the index is re-announced only while the selection is visible.
            if (FilteredSports.Contains(SelectedSport) == false) return;
            this.RaisePropertyChanged(nameof(SelectedSportIndex));
        }

        #endregion

        /// <summary>
        /// Dispose of unmanaged resources owned by this
        /// </summary>
        public void Dispose()
        {
            _cds?.Dispose();
            _cds = null;
        }
    }
}
