/*
 * Turns the analysis/assessment checkboxes into one session-mode criterion in the shared filter
 * collection. Checking a box sets SessionMode, and while Active is on every SessionMode assignment
 * replaces the registered criterion. Switching Active off withdraws it and clears the mode and
 * both boxes. Dispose withdraws whatever is still registered.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library.Filters;

namespace TelnoRen.ViewModel.Library.Filters
{
    public sealed class SessionModeFilterVM : ReactiveObject, ISessionModeFilterVM, IDisposable
    {
        private bool _active;
        private readonly List<ISearchFilter> _activeFilters = new List<ISearchFilter>();
        private bool _isAnalysisChecked;
        private bool _isAssessmentChecked;
        /// <summary>
        /// Null means no mode is chosen; it is the value after deactivation.
        /// </summary>
        private SessionModeEnum? _sessionMode;
        private readonly ISearchFiltersVM _searchFiltersVM;

        public SessionModeFilterVM(ISearchFiltersVM searchFiltersVM)
        {
            _searchFiltersVM = searchFiltersVM;
        }

        public bool Active {
            get => _active;
            set
            {
                this.RaiseAndSetIfChanged(ref _active, value);

                if (!_active)
                {
                    ResetFilters();
                    // These resets run with _active false, so none of them registers a criterion.
                    SessionMode = null;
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

        public SessionModeEnum? SessionMode {
            get => _sessionMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _sessionMode, value);

                // There is no change check here. Any assignment while active, including the same
                // value or null, withdraws the current criterion and registers a new one, so a
                // null mode also produces a criterion.
                if (_active)
                {
                    ResetFilters();
                    AddNewSessionModeFilter(value);
                }
            }
        }

        public bool IsAnalysisChecked
        {
            get => _isAnalysisChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _isAnalysisChecked, value);

                // Unchecking does not clear SessionMode; the last chosen mode stays in force. The
                // two boxes are not made exclusive either: checking one leaves the other as it
                // was, and the most recently checked one sets the mode.
                if (!_isAnalysisChecked)
                    return;

                SessionMode = SessionModeEnum.Analysis;
                }
            }

        public bool IsAssessmentChecked
        {
            get => _isAssessmentChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _isAssessmentChecked, value);

                if (!_isAssessmentChecked)
                    return;

                SessionMode = SessionModeEnum.Assessment;
            }
        }

        private void AddNewSessionModeFilter(SessionModeEnum? value) 
        {
            // The nullable value is passed through unchanged, so the criterion carries null when
            // no mode is chosen.
            var filter = new SearchFilterSessionMode(value);
            _activeFilters.Add(filter);
            _searchFiltersVM.AddSearchFilters(_activeFilters);
        }

        /// <summary>
        /// Removes this filter's criteria from the shared search filters given in the constructor,
        /// which stay in use by others.
        /// </summary>
        public void Dispose()
        {
            ResetFilters();
        }
    }
}
