/*
 * Maps the selected rating onto at most one rating criterion in the shared filter collection, with
 * the same lifecycle as the other filter VMs. Switching Active off withdraws the criterion and
 * resets Rating to Unspecified. While Active is on, each real rating change swaps the old
 * criterion for a new one.
 */
using System;
using System.Collections.Generic;
using MelraLin.DomainModel.Core;
using ReactiveUI;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library.Filters
{
    public sealed class RatingFilterVM : ReactiveObject, IRatingFilterVM
    {
        private readonly List<ISearchFilter> _activeFilters = new List<ISearchFilter>();
        private bool _active;
        private RatingEnum _rating;
        private readonly ISearchFiltersVM _searchFiltersVM;

        public RatingFilterVM(ISearchFiltersVM searchFiltersVM)
        {
            _searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));
        }
        
        public bool Active {
            get => _active;
            set
            {
                this.RaiseAndSetIfChanged(ref _active, value);

                if (!_active)
                {
                    ResetFilters();
                    // This runs with _active already false, so it registers no criterion. After
                    // reactivation, picking Unspecified again is no change and registers nothing;
                    // another rating has to be picked first.
                    Rating = RatingEnum.Unspecified;
                }
            }
        }

        private void ResetFilters()
        {
            // Withdraw first and then clear: both steps work on the same list, so reversing them
            // would leave stale criteria in the shared collection.
            _searchFiltersVM.RemoveSearchFilters(_activeFilters);
            _activeFilters.Clear();
        }

        public RatingEnum Rating {
            get => _rating;
            set
            {
                var previousValue = _rating;

                this.RaiseAndSetIfChanged(ref _rating, value);

                // Re-setting the current rating, or any change while inactive, leaves the shared
                // collection untouched.
                if (previousValue != _rating && _active)
                {
                    ResetFilters();
                    AddNewRatingFilter(value);
                }
            }
        }

        private void AddNewRatingFilter(RatingEnum value) 
        {
            var filter = new SearchFilterRating(value);
            _activeFilters.Add(filter);
            _searchFiltersVM.AddSearchFilters(_activeFilters);
        }
    }
}
