/*
 * Coordinates the library search panel. It builds every child filter VM on one shared filter
 * collection and drives each child's Active flag from a matching checkbox property. Feature,
 * licence and sport streams set the Show flags. When a filter becomes hidden, or the panel closes,
 * its checkbox is cleared, which withdraws that filter's criteria. Dispose ends the stream
 * subscriptions and the club filter.
 */
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library.Filters;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Reactive.Linq;
using LicenseProducts = TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseProducts;

namespace TelnoRen.ViewModel.Library.Filters
{
    public sealed class SearchFilterVM : ReactiveObject, ISearchFilterVM, IDisposable
    {
        private bool _attributesChecked;
        private bool _clubChecked;
        private bool _shaftFittingChecked;
        private bool _motionCaptureChecked;
        private bool _launchMonitorChecked;
        private bool _searchVisible;
        private bool _ratingChecked;
        private bool _sportChecked;
        private bool _activityChecked;
        private readonly ClubFilterVM _clubFilter;
        /// <summary>
        /// Collects the subscriptions made in the constructor so Dispose can end them together.
        /// </summary>
        private readonly DisposableGroup _subjects = new DisposableGroup();
        private bool _isDisposed;
        private bool _sessionModeChecked;

        public SearchFilterVM(ISearchFiltersVM searchFiltersVM, ISwingExplorerVM swingExplorerVM, UnitValueVMFactory unitVMFactory, ISportActivityModel sportActivityModel, IWorkSessionModel workSessionModel, IGolfClubsVM golfClubsVM, ILicensedProductModel licensedProductModel, IActivityFlagsModel activityFlagsModel, ILicenseService licenseService)
        {
            _clubFilter = new ClubFilterVM(searchFiltersVM, golfClubsVM);
            this.ShaftFittingFilter = new ShaftFittingFilterVM(searchFiltersVM);
            this.LaunchMonitorFilter = new LaunchMonitorFilterVM(workSessionModel, unitVMFactory, searchFiltersVM);
            
            this.RatingFilterVM = new RatingFilterVM(searchFiltersVM);
            this.SportFilterVM = new SportFilterVM(searchFiltersVM, sportActivityModel);
            this.ActivityFilterVM = new ActivityFilterVM(searchFiltersVM, sportActivityModel, activityFlagsModel, licenseService);
            this.SessionModeFilterVM = new SessionModeFilterVM(searchFiltersVM);
            this.MotionCaptureFilter = new MotionCaptureFilterVM(searchFiltersVM);

            // Activities are offered only while the sport model reports that the sport/activity
            // selector is supported.
            sportActivityModel.SupportsSportActivitySelector.Subscribe(isSupported => this.ShowActivities = isSupported).AddTo(_subjects);

            // Session-mode filtering is hidden for any product that carries the Training flag.
            licensedProductModel.Product.Subscribe((product) => ShowSessionMode = !product.HasFlag(LicenseProducts.Training))
                .AddTo(_subjects);

	        // CombineLatest emits only after all five streams have produced a value, then again on
	        // each later change. The golf flag is true only if golf swing is enabled and the sport
	        // filter is either inactive or set to Golf. For example, with golf enabled and the
	        // sport filter active on a non-golf sport, clubs, launch monitor and shaft fitting are
	        // all hidden.
	        licensedProductModel.Features.Activities.Golf.IsGolfSwingEnabled.CombineLatest(
		        licensedProductModel.Features.Analysis.IsShaftFittingPelviRaEnabled,
		        licensedProductModel.Features.Analysis.IsMotionCaptureEnabled,
		        SportFilterVM.SelectedSportStream,
		        SportFilterVM.ActiveStream,
                (golfFeatureFlag, pelviRaEnabled, moCapEnabled, sportVm, active) =>
                    (golfFeatureFlag: golfFeatureFlag && (!active || sportVm.Sport == MelraLin.DomainModel.Core.SportEnum.Golf), pelviRaEnabled, moCapEnabled))
		        .Subscribe(data =>
		        {
			        this.ShowClubs = data.golfFeatureFlag;
			        this.ShowLaunchMonitor = data.golfFeatureFlag;
			        // Shaft fitting needs both the golf condition and the PelviRa feature.
			        this.ShowShaftFitting = data.golfFeatureFlag && data.pelviRaEnabled;
			        this.ShowMotionCapture = data.moCapEnabled;
			        // The Show properties raise no notification of their own, so this call
			        // publishes the new values and unchecks filters that just became hidden.
			        UpdatePerSportFilterAvailability();
		        }).AddTo(_subjects);

            // Closing the swing explorer dialog hides the search panel, which in turn clears the
            // checkboxes listed in SearchVisible.
            swingExplorerVM.CloseDialog += DialogVMCloseDialog;
        }
        
        public IClubFilterVM ClubFilter => _clubFilter;
        public IShaftFittingFilterVM ShaftFittingFilter { get; }
        public ILaunchMonitorFilterVM LaunchMonitorFilter { get; }
        public IRatingFilterVM RatingFilterVM { get; }
        public ISportFilterVM SportFilterVM { get; }
        public IActivityFilterVM ActivityFilterVM { get; }
        public ISessionModeFilterVM SessionModeFilterVM { get; }
        public IMotionCaptureFilterVM MotionCaptureFilter { get; }

        public void Dispose()
        {
            // A repeated call returns at once. The finally block marks the instance disposed even
            // if a Dispose call throws, so a later call does not retry.
            if (_isDisposed)
                return;
            
            try
            {
                _clubFilter.Dispose();
                _subjects.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

		/// <summary>
		/// Applies the current ShowClubs, ShowShaftFitting and ShowLaunchMonitor values. For each
		/// one that is false, it unchecks the filter, which sets that child's Active to false and
		/// withdraws its criteria.
		/// </summary>
		private void UpdatePerSportFilterAvailability()
		{
			this.RaisePropertyChanged(nameof(ShowClubs));
			if (!ShowClubs)
			{
				this.ClubChecked = false;
			}
			this.RaisePropertyChanged(nameof(ShowShaftFitting));
			if (!ShowShaftFitting)
			{
				this.ShaftFittingChecked = false;
			}
			this.RaisePropertyChanged(nameof(ShowLaunchMonitor));
			if (!ShowLaunchMonitor)
			{
				this.LaunchmonitorChecked = false;
			}
		}

		private void DialogVMCloseDialog()
        {
            this.SearchVisible = false;
        }

		public bool SearchVisible
		{
            get => _searchVisible;
            set
            {
                if (_searchVisible == value)
                    return;
	
                this.RaiseAndSetIfChanged(ref _searchVisible, value);

                // Hiding the panel unchecks these seven filters. Each setter passes false to its
                // child's Active, so their criteria leave the shared collection.
                if (!_searchVisible)
                {
                    this.AttributesChecked = false;
                    this.ClubChecked = false;
                    this.ShaftFittingChecked = false;
                    this.MotionCaptureChecked = false;
                    this.RatingChecked = false;
                    this.LaunchmonitorChecked = false;
                    this.SportChecked = false;
                }
            }
        }

        public bool AttributesChecked
        {
            get => _attributesChecked;
            set
            {
                if (_attributesChecked == value)
                    return;
	
                this.RaiseAndSetIfChanged(ref _attributesChecked, value);
            }
        }
	
        public bool ClubChecked
        {
            get => _clubChecked;
            set
            {
                if (_clubChecked == value)
                    return;                                
	
                this.RaiseAndSetIfChanged(ref _clubChecked, value);
	
                // The early return above means the child is only toggled on a real change.
                ClubFilter.Active = _clubChecked;
            }
        }

		public bool ShaftFittingChecked
		{
            get => _shaftFittingChecked;
            set
            {
                if (_shaftFittingChecked == value)
                    return;
	
                this.RaiseAndSetIfChanged(ref _shaftFittingChecked, value);
	
                ShaftFittingFilter.Active = _shaftFittingChecked;
            }
        }

        public bool MotionCaptureChecked
        {
            get => _motionCaptureChecked;
            set
            {
                if (_motionCaptureChecked == value)
                    return;

                this.RaiseAndSetIfChanged(ref _motionCaptureChecked, value);

                MotionCaptureFilter.Active = _motionCaptureChecked;
            }
        }

        public bool LaunchmonitorChecked
        {
            get => _launchMonitorChecked;
            set
            {
                // Unlike the guarded setters above, this one and those below pass Active to the
                // child on every assignment, even when the value did not change.
                this.RaiseAndSetIfChanged(ref _launchMonitorChecked, value);

                LaunchMonitorFilter.Active = _launchMonitorChecked;
            }
        }

        public bool RatingChecked
        {
            get => _ratingChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _ratingChecked, value);
                RatingFilterVM.Active = _ratingChecked; 
            }
        }

        public bool SportChecked
        {
            get => _sportChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _sportChecked, value);
                SportFilterVM.Active = _sportChecked;
				// Re-applies the availability rules with the Show values that are current at this
				// point, so filters hidden for the current sport get unchecked.
				UpdatePerSportFilterAvailability();
            }
        }

        public bool ActivityChecked
        {
            get => _activityChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _activityChecked, value);
                ActivityFilterVM.Active = _activityChecked;
            }
        }

        public bool SessionModeChecked
        {
            get => _sessionModeChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _sessionModeChecked, value);
                SessionModeFilterVM.Active = _sessionModeChecked;
            }
        }

        /// <summary>
        /// Plain auto-properties: assigning them raises no PropertyChanged. Only
        /// UpdatePerSportFilterAvailability raises it, for three of them.
        /// </summary>
        public bool ShowActivities { get; set; }
        public bool ShowSessionMode { get; set; }
        public bool ShowClubs { get; set; }
        public bool ShowShaftFitting { get; set; }
        public bool ShowMotionCapture { get; set; }
        public bool ShowLaunchMonitor { get; set; }
	}
}
