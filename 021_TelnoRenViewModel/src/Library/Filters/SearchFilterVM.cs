/*
 * Builds the library search panel. It creates one child filter view-model per filter kind, all
 * writing to the same search-filters collection, and maps each panel checkbox onto that child's
 * Active flag. Reactive subscriptions to licence, feature and sport state decide which filter
 * groups are shown. When a golf-only group becomes hidden, its checkbox is cleared, which switches
 * its child off. Hiding the panel, directly or when the swing explorer closes its dialog, clears
 * most of the checkboxes. Dispose ends the subscriptions and the club filter.
 */
using MelraLin.WPF.VM.Commands;
using MelraLin.WPF.VM;
using System;
using System.Reactive.Disposables;
using System.Reactive;
using System.Resources;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library.Filters;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using MelraLin.DomainModel.Core;
using System.Reactive.Linq;
using MotionCatalyst.Settings;
using TelnoRen.Utilities;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Features;
using System.Reactive.Subjects;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;

namespace TelnoRen.ViewModel.Library.Filters
{
    public sealed class SearchFilterVM : MelraLin.WPF.VM.ViewModelBase, ISearchFilterVM, IDisposable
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
        private bool _sessionModeChecked;

        public SearchFilterVM(
            ISearchFiltersVM searchFiltersVM, 
            ISwingExplorerVM swingExplorerVM, 
            UnitValueVMFactory unitVMFactory,
            ISportActivityModel sportActivityModel,
            IWorkSessionModel workSessionModel,
            IGolfClubsVM golfClubsVM,
            ILicensedProductModel licensedProductModel,
            IActivityFlagsModel activityFlagsModel,
            ILicenseService licenseService)
        {
            // Every child gets the same searchFiltersVM, so each one adds and removes its own
            // filters in that single shared collection.
            _clubFilter = new ClubFilterVM(searchFiltersVM, golfClubsVM);
            ShaftFittingFilter = new ShaftFittingFilterVM(searchFiltersVM);
            LaunchMonitorFilter = new LaunchMonitorFilterVM(workSessionModel, unitVMFactory, searchFiltersVM);
            RatingFilterVM = new RatingFilterVM(searchFiltersVM);
            SportFilterVM = new SportFilterVM(searchFiltersVM, sportActivityModel);                     
            ActivityFilterVM = new ActivityFilterVM(searchFiltersVM, sportActivityModel, activityFlagsModel, licenseService);
            SessionModeFilterVM = new SessionModeFilterVM(searchFiltersVM);
            MotionCaptureFilter = new MotionCaptureFilterVM(searchFiltersVM);

            // Each subscription is added to _subjects so that Dispose can end them all together.
            sportActivityModel.SupportsSportActivitySelector.Subscribe(isSupported => ShowActivities = isSupported).AddTo(_subjects);
            // Session mode is hidden whenever the licensed product includes the Range flag.
            licensedProductModel.Product.Subscribe(product => ShowSessionMode = !product.HasFlag(MotionCatalystLicense.LicenseProducts.Range)).AddTo(_subjects);            
            // CombineLatest emits only after each of the five sources has produced a value, and
            // then again on every later change. The first tuple item is true when golf swing is
            // enabled and either the sport filter is inactive or its selected sport is golf. For
            // example, golf enabled with the sport filter active and a non-golf sport selected
            // gives false.
            Observable.CombineLatest(
                licensedProductModel.Features.Activities.Golf.IsGolfSwingEnabled,
                licensedProductModel.Features.Analysis.IsShaftFittingPelviRaEnabled,
                licensedProductModel.Features.Analysis.IsMotionCaptureEnabled,
                SportFilterVM.SelectedSportStream,
                SportFilterVM.ActiveStream,
                (golfFeatureFlag, pelviRaEnabled, moCapEnabled, sportVm, active) => (golfFeatureFlag && (!active || sportVm.Sport == SportEnum.Golf), pelviRaEnabled, moCapEnabled))
                .Subscribe(data =>
                {
                    // Clubs and launch monitor follow the golf result alone. Shaft fitting also
                    // needs the PelviRa flag, and motion capture depends only on its own feature
                    // flag.
                    ShowClubs = data.Item1;
                    ShowLaunchMonitor = data.Item1;
                    ShowShaftFitting = data.Item1 && data.Item2;
                    ShowMotionCapture = data.Item3;
                    UpdatePerSportFilterAvailability();
                }).AddTo(_subjects);

            swingExplorerVM.CloseDialog += DialogVMCloseDialog;
        }

        public void Dispose()
        {
            // A repeat call returns here and does nothing.
            if (_isDisposed)
                return;

            try
            {
                _clubFilter.Dispose();
                _subjects.Dispose();
            }
            finally
            {
                // This is set in finally, so a call that throws partway through is not retried by
                // a later Dispose.
                _isDisposed = true;
            }
        }

        /// <summary>
        /// The Show properties are plain auto-properties, so the view learns of these three only
        /// through the explicit notifications here. A group that is now hidden has its checkbox
        /// cleared, which sets that child's Active to false. Groups that are still shown keep their
        /// current checkbox state.
        /// </summary>
        private void UpdatePerSportFilterAvailability()
        {
            RaisePropertyChanged(nameof(ShowClubs));
            if (ShowClubs == false)
            {
                ClubChecked = false;
            }
            
            RaisePropertyChanged(nameof(ShowShaftFitting));
            if (ShowShaftFitting == false)
            {
                ShaftFittingChecked = false;
            }

            RaisePropertyChanged(nameof(ShowLaunchMonitor));
            if (ShowLaunchMonitor == false)
            {
                LaunchmonitorChecked = false;
            }
        }

        private void DialogVMCloseDialog()
        {
            // Going through SearchVisible clears the listed checkboxes, so closing the dialog also
            // switches off the Active flags of those children.
            SearchVisible = false;
        }

        public IClubFilterVM ClubFilter => _clubFilter;

        public IShaftFittingFilterVM ShaftFittingFilter { get; }

        public ILaunchMonitorFilterVM LaunchMonitorFilter { get; }

        public IRatingFilterVM RatingFilterVM { get; }
        public ISportFilterVM SportFilterVM { get; }
        public IActivityFilterVM ActivityFilterVM { get; }
        public ISessionModeFilterVM SessionModeFilterVM { get; }

        public IMotionCaptureFilterVM MotionCaptureFilter { get; }

        public bool SearchVisible
        {
            get { return _searchVisible; }
            set
            {
                // This guard stops a repeated false from re-running the checkbox resets.
                if (_searchVisible == value)
                    return;

                SetValue(ref _searchVisible, value, false, "SearchVisible");

                if (!_searchVisible)
                {
                    // Clearing these checkboxes sets the matching children's Active to false.
                    // ActivityChecked and SessionModeChecked are left unchanged here.
                    AttributesChecked = false;
                    ClubChecked = false;
                    ShaftFittingChecked = false;
                    MotionCaptureChecked = false;
                    RatingChecked = false;
                    LaunchmonitorChecked = false;
                    SportChecked = false;
                }
            }
        }

        public bool AttributesChecked
        {
            get { return _attributesChecked; }
            set
            {
                // This is only the panel's own flag; no child filter is tied to it.
                if (_attributesChecked == value)
                    return;

                SetValue(ref _attributesChecked, value, false, "AttributesChecked");
            }
        }

        public bool ClubChecked
        {
            get { return _clubChecked; }
            set
            {
                // An unchanged value returns early, so the child's Active is not set again. The
                // shaft fitting and motion capture setters use the same guard.
                if (_clubChecked == value)
                    return;

                SetValue(ref _clubChecked, value, false, "ClubChecked");

                this.ClubFilter.Active = this._clubChecked;
            }
        }

        public bool ShaftFittingChecked
        {
            get { return _shaftFittingChecked; }
            set
            {
                if (_shaftFittingChecked == value)
                    return;

                SetValue(ref _shaftFittingChecked, value, false, "ShaftFittingChecked");

                this.ShaftFittingFilter.Active = this._shaftFittingChecked;
            }
        }

        public bool MotionCaptureChecked
        {
            get { return _motionCaptureChecked; }
            set
            {
                if (_motionCaptureChecked == value)
                    return;

                SetValue(ref _motionCaptureChecked, value, false, "MotionCaptureChecked");

                MotionCaptureFilter.Active = this._motionCaptureChecked;
            }
        }

        public bool LaunchmonitorChecked
        {
            get { return _launchMonitorChecked; }
            set
            {
                // There is no equality guard here. Every set, even with the same value, is passed
                // on to the child's Active. RatingFilterVM, for example, removes its filter again
                // on each false.
                SetValue(ref _launchMonitorChecked, value, false, "LaunchmonitorChecked");

                LaunchMonitorFilter.Active = _launchMonitorChecked;
            }
        }

        public bool RatingChecked
        {
            get { return _ratingChecked; }
            set
            {
                SetValue(ref this._ratingChecked, value, false, "RatingChecked");

                this.RatingFilterVM.Active = _ratingChecked;
            }
        }

        public bool SportChecked
        {
            get { return _sportChecked; }
            set
            {
                // Besides passing Active on, it re-runs the availability check, so the golf-only
                // groups are announced again and cleared if they are currently hidden.
                SetValue(ref _sportChecked, value, false, "SportChecked");
                SportFilterVM.Active = _sportChecked;
                UpdatePerSportFilterAvailability();
            }
        }

        public bool ActivityChecked
        {
            get { return _activityChecked; }
            set
            {
                SetValue(ref _activityChecked, value, false, "ActivityChecked");
                ActivityFilterVM.Active = _activityChecked;
            }
        }

        public bool SessionModeChecked
        {
            get { return _sessionModeChecked; }
            set
            {
                SetValue(ref _sessionModeChecked, value, false, "SessionModeChecked");
                SessionModeFilterVM.Active = _sessionModeChecked;
            }
        }

        /// <summary>
        /// ShowActivities and ShowSessionMode are written by the constructor's subscriptions and
        /// raise no change notification of their own.
        /// </summary>
        public bool ShowActivities { get; set; }
        public bool ShowSessionMode { get; set; }
        public bool ShowClubs { get; set; }
        public bool ShowShaftFitting { get; set; }
        public bool ShowMotionCapture { get; set; }
        public bool ShowLaunchMonitor { get; set; }

        /// <summary>
        /// Held as the concrete ClubFilterVM, which Dispose calls. ClubFilter exposes it through
        /// its interface.
        /// </summary>
        private readonly ClubFilterVM _clubFilter;
        private readonly DisposableGroup _subjects = new DisposableGroup();
        private bool _isDisposed;
    }
}
