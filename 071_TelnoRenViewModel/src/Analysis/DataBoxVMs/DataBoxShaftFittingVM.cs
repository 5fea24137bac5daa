/*
 * Presents a shaft fitting analysis in a data box by turning the analysis entry's stage, shaft and
 * key metric streams into bindable properties. Every stream is moved onto the UI dispatcher before
 * it reaches a property, and the subscriptions go into a disposable group. The title is localized
 * and refreshed whenever the culture changes. Commands run the analysis, toggle bookmark unlocking
 * and save bodyweight through the chosen viewport. Dispose unhooks both event handlers and then
 * releases the helpers and subscriptions before calling the base class.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;

using DynamicData;
using DynamicData.Kernel;

using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.Utils.Rx;

using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.Platform;
using static TelnoRen.Model.Interfaces.Platform.Loc;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    internal sealed partial class DataBoxShaftFittingVM : BaseDataBoxVM, IDataBoxShaftFittingVM
    {
        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Holds every subscription made in the constructor and is disposed as the last step of
        /// Dispose.
        /// </summary>
        private readonly DisposableGroup _cds = new();

        private string _title = string.Empty;
        private readonly ICommand _bookmarksSetCommand;
        private readonly ICommand _runCommand;
        /// <summary>
        /// Starts as true and stays true until the first stage arrives; after that it is true only
        /// while the stage is Complete.
        /// </summary>
        private bool _showRerunButton = true;

        private readonly IBookmarksVM _bookmarksVM;
        private readonly IBodyweightViewPortVM _bodyWeightViewPortVM;

        private readonly ObservableAsPropertyHelper<bool> _showLogoProp;
        private readonly ObservableAsPropertyHelper<ShaftFittingStageEnum> _currentStageProp;
        private readonly ObservableAsPropertyHelper<PelviRaShaftDescription> _suggestedShaftProp;
        private readonly ObservableAsPropertyHelper<ReadOnlyObservableCollection<IKeyMetricCardItemVM>> _suggestedShaftMetricsProp;
        private readonly ObservableAsPropertyHelper<bool> _showWideInfoProp;

        public DataBoxShaftFittingVM(
            Ref<IAnalysisEntryPelviRa> analysisEntry,
            IObservable<DataBoxLayout> layoutObs,
            IBookmarksVM bookmarksVM,
            IViewPortStatusPanelVMs viewPortStatusPanel,
            ISettingsModel settingsModel,
            ISchedulers schedulers)
            : base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
        {
            ArgumentNullException.ThrowIfNull(bookmarksVM);
            ArgumentNullException.ThrowIfNull(viewPortStatusPanel);

            _bookmarksVM = bookmarksVM;
            // Unhooked in Dispose, because otherwise the bookmarks view model keeps a reference to
            // this instance through the event.
            _bookmarksVM.IsOpenChanged += HandleBookmarksUnlocked;

            _runCommand = ReactiveCommand.Create(
                execute: () => analysisEntry.Value.RunAnalysis());
            // Each run flips IsUnlocked, so repeated presses alternate between locked and
            // unlocked.
            _bookmarksSetCommand = ReactiveCommand.Create(
                execute: () => _bookmarksVM.IsUnlocked = !_bookmarksVM.IsUnlocked);
            // Seeded directly, because HandleBookmarksUnlocked only reacts to later changes.
            BookmarksShowSetButton = !bookmarksVM.IsUnlocked;

            // Any viewport other than A falls back to viewport B's bodyweight panel.
            _bodyWeightViewPortVM = analysisEntry.Value.ViewPort == MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort.A
                ? viewPortStatusPanel.ViewPortA.BodyweightViewPort
                : viewPortStatusPanel.ViewPortB.BodyweightViewPort;

            // Only the Default and Secondary layouts count as large; every other layout yields
            // false.
            var showLargeDataBox = layoutObs.Select(viewMode => viewMode == DataBoxLayout.Default ||
                                                                viewMode == DataBoxLayout.Secondary);

            // Show Re run button during Apply/Complete flow
            analysisEntry.Value.CurrentStage
                .ObserveOn(schedulers.UiDispatcher)
                .Select(stage => stage == ShaftFittingStageEnum.Complete)
                .SubCatchLog(canShow => ShowRerunButton = canShow)
                .AddTo(_cds);

            _showWideInfoProp = showLargeDataBox
                .ObserveOn(schedulers.UiDispatcher)
                .ToProperty(
                    this,
                    v => v.ShowWideInfo,
                    scheduler: null)
                .AddTo(_cds);

            // The pattern binds to currentStage before && is applied. The logo shows when the box
            // is large and the stage lies from Summary through Apply inclusive, or is
            // ToleranceMode. CombineLatest emits nothing until both the layout and the stage have
            // produced a value.
            _showLogoProp = showLargeDataBox
                .CombineLatest(analysisEntry.Value.CurrentStage,
                               (largeDataBox, currentStage) => largeDataBox &&
                                                               currentStage is >= ShaftFittingStageEnum.Summary and <= ShaftFittingStageEnum.Apply or ShaftFittingStageEnum.ToleranceMode)
                .ObserveOn(schedulers.UiDispatcher)
                .ToProperty(
                    this,
                    v => v.ShowLogo,
                    scheduler: null)
                .AddTo(_cds);

            // Reads Idle until the stage stream emits its first value.
            _currentStageProp = analysisEntry.Value.CurrentStage
                .ObserveOn(schedulers.UiDispatcher)
                .ToProperty(
                    this,
                    v => v.CurrentStage,
                    ShaftFittingStageEnum.Idle,
                    scheduler: null)
                .AddTo(_cds);

            // An empty optional becomes null, so SuggestedShaft is null whenever no shaft is
            // available.
            _suggestedShaftProp = analysisEntry.Value.Shaft
                .Select(shaft => shaft.HasValue ? shaft.Value : null)
                .ObserveOn(schedulers.UiDispatcher)
                .ToProperty(
                    this,
                    v => v.SuggestedShaft,
                    scheduler: null)
                .AddTo(_cds);

            // Any change to the metric list or to the saved general settings rebuilds the whole
            // card collection, using the settings' units. For example, a units change re-creates
            // every card even though the metrics are unchanged. Nothing is produced until both
            // sources have emitted.
            _suggestedShaftMetricsProp = analysisEntry.Value.KeyMetrics
                .ToCollection()
                .CombineLatest(((SettingsFile<GeneralSettings>)settingsModel.General).GetSavedObservable(),
                               (metrics, generalSettings) => (metrics: metrics, generalSettings: generalSettings))
                .ObserveOn(schedulers.UiDispatcher)
                .Select(onNext => new ReadOnlyObservableCollection<IKeyMetricCardItemVM>(
                            [.. onNext.metrics.Select(metric => new KeyMetricCardItemVM
                            {
                                Metric = new KeyMetricItemVM(metric, onNext.generalSettings.Units)
                            })]))
                .ToProperty(
                    this,
                    v => v.SuggestedShaftMetrics,
                    scheduler: null)
                .AddTo(_cds);


            IsReady = true;

            // Called once here so that Name has a value before any culture change happens.
            UpdateLocalizedStrings();
            Loc.Service.CultureChanged += OnCultureChanged;
        }

        private void OnCultureChanged(object sender, CultureInfo cultureInfo)
        {
            UpdateLocalizedStrings();
        }

        private void UpdateLocalizedStrings()
        {
            _title = Loc.Service.GetString("DataBox.Title.ShaftFitting");
            // Name has no setter and reads _title, so the change has to be announced by hand.
            this.RaisePropertyChanged(nameof(Name));
        }

        private void HandleBookmarksUnlocked(bool value)
        {
            BookmarksShowSetButton = !value;
        }

        public override bool HasHelp { get => true; }

        public override string Name => _title;
        public override bool ShowRerunButton
        {
            get => _showRerunButton;
            set => this.RaiseAndSetIfChanged(ref _showRerunButton, value);
        }
        public ICommand RunCommand => _runCommand;


        public override bool ShowInfoButton => false;

        public bool ShowLogo => _showLogoProp.Value;
        public bool ShowWideInfo => _showWideInfoProp.Value;

        public ShaftFittingStageEnum CurrentStage => _currentStageProp.Value;
        public PelviRaShaftDescription SuggestedShaft => _suggestedShaftProp.Value;
        public ReadOnlyObservableCollection<IKeyMetricCardItemVM> SuggestedShaftMetrics => _suggestedShaftMetricsProp.Value;

        [Reactive]
        public partial bool BookmarksShowSetButton { get; set; }

        public ICommand BookmarksSetCommand => _bookmarksSetCommand;

        /// <summary>
        /// Shares the same command instance as RunCommand, so rerunning and running behave the same
        /// way.
        /// </summary>
        public override ICommand RerunCommand => _runCommand;

        /// <summary>
        /// Passes the value straight through from the chosen viewport; this class raises no change
        /// notification for these three members.
        /// </summary>
        public string BodyWeightUnit => _bodyWeightViewPortVM.BodyweightUnit;
        public double? BodyWeightValue => _bodyWeightViewPortVM.EditBodyweightValue;
        public ICommand BodyWeightSaveCommand => _bodyWeightViewPortVM.SaveNewBodyweightCommand;

        public override void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                Loc.Service.CultureChanged -= OnCultureChanged;
                _bookmarksVM.IsOpenChanged -= HandleBookmarksUnlocked;
                _showLogoProp.Dispose();
                _showWideInfoProp.Dispose();
                _currentStageProp.Dispose();
                _suggestedShaftProp.Dispose();
                _suggestedShaftMetricsProp.Dispose();
                _cds.Dispose();
            }
            finally
            {
                // Runs in finally so that the base class is disposed and the flag is set even when
                // an earlier disposal throws; that exception still propagates.
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
