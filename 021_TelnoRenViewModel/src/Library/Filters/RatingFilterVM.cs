/*
 * Keeps one rating search filter in the shared search-filters collection in step with the selected
 * rating. While Active is true, each change of Rating removes the filter added before and adds a
 * SearchFilterRating for the new value. Turning Active off removes that filter and sets Rating
 * back to RatingNull.
 */
using System;
using System.Collections.Generic;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.DomainModel.Core;
using TelnoRen.ViewModel.General;

namespace TelnoRen.ViewModel.Library.Filters
{
    public sealed class RatingFilterVM : MelraLin.WPF.VM.ViewModelBase, IRatingFilterVM
    {
        private bool _active;
        private RatingEnum _rating;
        private readonly List<ISearchFilter> _activeFilters = new List<ISearchFilter>();
        private readonly ISearchFiltersVM _searchFiltersVM;

        public RatingFilterVM(
            ISearchFiltersVM searchFiltersVM)
        {
            this._searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));
        }

        public bool Active
        {
            get { return _active; }
            set
            {
                this.SetValue(ref this._active, value, false, "Active");

                if (!this._active)
                {
                    this.ResetFilters();
                    // Active is already false here, so the Rating setter only stores RatingNull
                    // and adds no filter.
                    this.Rating = RatingEnum.RatingNull;
                }
            }
        }

        private void ResetFilters()
        {
            this._searchFiltersVM.RemoveSearchFilters(this._activeFilters);
            this._activeFilters.Clear();                      
        }

        public RatingEnum Rating
        {
            get { return this._rating; }
            set
            {
                if (SetValue(ref this._rating, value, false, "Rating"))
                {
                    // While inactive, a new rating is only stored. Switching Active on later does
                    // not build a filter for it; one appears only when Rating changes again.
                    if (!this._active)
                        return;

                    this.ResetFilters();
                    this.AddNewRatingFilter(value);
                }
            }
        }

        private void AddNewRatingFilter(RatingEnum value)
        {
            var ratingFilter = new SearchFilterRating(value);
            _activeFilters.Add(ratingFilter);
            this._searchFiltersVM.AddSearchFilters(this._activeFilters);
        }
    }
}
