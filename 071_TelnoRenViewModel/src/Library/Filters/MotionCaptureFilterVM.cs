/*
 * Turns one checkbox into at most one motion-capture criterion in a filter collection shared with
 * other filters. Active gates the behaviour. While it is off, no criterion is registered, and
 * switching it off withdraws any registered criterion and clears the checkbox. While it is on,
 * each real change of IsHasMotionCaptureChecked withdraws the old criterion and registers one for
 * the new value.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library.Filters
{
    public sealed class MotionCaptureFilterVM : ReactiveObject, IMotionCaptureFilterVM
    {
        /// <summary>
        /// Criteria this instance has handed to the shared collection; ResetFilters uses it to
        /// withdraw exactly those and nothing registered by other filters.
        /// </summary>
        private readonly List<ISearchFilter> _activeFilters = new List<ISearchFilter>();
        private readonly ISearchFiltersVM _searchFiltersVM;
        private bool _active;
        private bool _isHasMotionCaptureChecked;

        public MotionCaptureFilterVM(ISearchFiltersVM searchFiltersVM)
        {
            _searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));
        }

        public bool Active {
            get => _active;
            set
            {
                this.RaiseAndSetIfChanged(ref _active, value);

                // Clearing the checkbox here registers nothing, because _active is already false
                // when the setter below checks it.
                if (!_active)
                {
                    ResetFilters();
                    IsHasMotionCaptureChecked = false;
                }
            }
        }

        public bool IsHasMotionCaptureChecked {
            get => _isHasMotionCaptureChecked;
            set
            {
                var previousValue = _isHasMotionCaptureChecked;

                this.RaiseAndSetIfChanged(ref _isHasMotionCaptureChecked, value);

                // The setter body runs even when RaiseAndSetIfChanged saw no change, so
                // previousValue guards the swap. After activation the checkbox is still false, so
                // only a switch to true registers a criterion; switching back to false then
                // registers a false criterion.
                if (previousValue != _isHasMotionCaptureChecked && _active)
                {
                    ResetFilters();
                    AddNewMotionCaptureFilter(value);
                }
            }
        }

        private void AddNewMotionCaptureFilter(bool isHasMotionCaptureChecked)
        {
            var filter = new SearchFilterMotionCapture(isHasMotionCaptureChecked);
            _activeFilters.Add(filter);
            // After the reset the list holds only the new criterion, so only that one is added.
            _searchFiltersVM.AddSearchFilters(_activeFilters);
        }

        private void ResetFilters()
        {
            // Removal must come before Clear because the same list instance is passed; clearing
            // first would withdraw nothing.
            _searchFiltersVM.RemoveSearchFilters(_activeFilters);
            _activeFilters.Clear();
        }
    }
}
