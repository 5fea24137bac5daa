/*
 * Keeps one session-mode search filter in the shared search-filters collection. Two checkboxes
 * feed SessionMode: checking Analysis or Assessment sets the matching value. While Active is true,
 * every SessionMode set removes the filter added before and adds a SearchFilterSessionMode for the
 * value. Turning Active off removes the filter and clears both the mode and the checkboxes.
 * Dispose also removes it.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library.Filters;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Library.Filters
{
    public sealed class SessionModeFilterVM : ReactiveObject, ISessionModeFilterVM, IDisposable
    {
        private bool _active;
        private bool _isAnalysisChecked;
        private bool _isAssessmentChecked;
        private SessionModeEnum? _sessionMode;
        private readonly List<ISearchFilter> _activeFilters = new List<ISearchFilter>();
        private readonly ISearchFiltersVM _searchFiltersVM;

        public SessionModeFilterVM(
            ISearchFiltersVM searchFiltersVM)
        {
            _searchFiltersVM = searchFiltersVM;
        }

        public bool Active
        {
            get { return _active; }
            set
            {
                // Every set to false runs the reset below, even if Active was already false.
                this.RaiseAndSetIfChanged(ref _active, value);

                if (!_active)
                {
                    this.ResetFilters();
                    // Active is already false here, so this clears the mode to null without adding
                    // a filter.
                    SessionMode = default;
                    IsAnalysisChecked = false;
                    IsAssessmentChecked = false;
                }
            }
        }

        private void ResetFilters()
        {
            _searchFiltersVM.RemoveSearchFilters(_activeFilters);
            _activeFilters.Clear();
        }

        public SessionModeEnum? SessionMode
        {
            get { return _sessionMode; }
            set
            {
                // The rebuild runs on every set while Active is true, even with an unchanged
                // value. A null mode still produces a filter.
                this.RaiseAndSetIfChanged(ref _sessionMode, value);

                if (_active)
                {
                    ResetFilters();
                    AddNewSessionModeFilter(value);
                }
            }
        }

        public bool IsAnalysisChecked
        {
            get { return _isAnalysisChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isAnalysisChecked, value);
                // Unchecking only records the flag. The mode and its filter stay until the other
                // box is checked or Active turns off.
                if (!_isAnalysisChecked)
                    return;

                SessionMode = SessionModeEnum.Analysis;
            }
        }

        public bool IsAssessmentChecked
        {
            get { return _isAssessmentChecked; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isAssessmentChecked, value);
                if (!_isAssessmentChecked)
                    return;

                // If Analysis was checked before, active filtering now swaps to an Assessment
                // filter. The IsAnalysisChecked flag itself keeps its value.
                SessionMode = SessionModeEnum.Assessment;
            }
        }

        private void AddNewSessionModeFilter(SessionModeEnum? value)
        {
            var sessionModeFilter = new SearchFilterSessionMode(value);
            _activeFilters.Add(sessionModeFilter);
            _searchFiltersVM.AddSearchFilters(_activeFilters);
        }

        public void Dispose()
        {
            // Removes this filter's current entry from the shared collection.
            ResetFilters();
        }
    }
}
