/*
 * Holds the bodyweight display and editing state for one viewport, A or B. The constructor
 * combines the system state with that viewport's weight stream. In Playback, each change shows the
 * weight and hides the measure option. Only viewport A also reacts in Capture, on the UI
 * dispatcher: it enables measuring when force data exists and asks for the bodyweight dialog when
 * no weight is known. Unit changes re-express the held weight and refresh the label. The commands
 * open, save (after a minimum check) and cancel the editor, and Dispose ends every subscription.
 */
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Messages.Analysis;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using UnitsNet;
using UnitsNet.Units;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class BodyweightViewPortVM : ReactiveObject, IBodyweightViewPortVM
    {
        /// <summary>
        /// Collects all the constructor's subscriptions so that Dispose can end them together.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();
        private readonly IUserWeightModel _userWeightModel;
        private readonly IToastVM _toastVM;
        private readonly ViewPort _viewPort;
        private bool _bodyWeightChecked;
        private MassUnit _massUnit;
        /// <summary>
        /// Keeps the weight last shown as a Mass, so it can be converted when the unit changes and
        /// restored on cancel; a zero value is displayed as a dash.
        /// </summary>
        private Mass _activeStudentWeight;
        private bool _isDisposed;

        public BodyweightViewPortVM(IUserWeightModel userWeightModel, ISystemStateModel systemStateModel, ISchedulers schedulers, IToastVM toastVM, ViewPort viewPort)
        {
            ArgumentNullException.ThrowIfNull(schedulers, nameof(schedulers));
            _userWeightModel = userWeightModel ?? throw new ArgumentNullException(nameof(userWeightModel));
            _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
            _viewPort = viewPort;

            // Any viewport other than A reads UserWeightB.
            var weightObservable =
                viewPort == ViewPort.A
                    ? userWeightModel.UserWeightA
                    : userWeightModel.UserWeightB;

            // CombineLatest emits once both streams have a value and again whenever either
            // changes, so entering Playback re-delivers the current weight; this branch runs on
            // the emitting thread, unlike the Capture branch.
            systemStateModel
                .SystemStateObservable
                .CombineLatest(weightObservable, (state, weight) => (state, weight))
                .Where(w => w.state == SystemStateEnum.Playback)
                .Subscribe(onNext => HandleNewPlaybackWeight(onNext.weight))
                .AddTo(_cds);

            // Live weights during Capture are handled for viewport A only.
            if (viewPort == ViewPort.A)
            {
                systemStateModel
                    .SystemStateObservable
                    .CombineLatest(weightObservable, (state, weight) => (state, weight))
                    .ObserveOn(schedulers.UiDispatcher)
                    .Where(w => w.state == SystemStateEnum.Capture)
                    .Subscribe(onNext => HandleNewLiveWeight(onNext.weight))
                    .AddTo(_cds);
            }

            // DistinctUntilChanged skips repeated identical units, so the held weight is not
            // reconverted needlessly.
            userWeightModel
                .SelectedMassUnit
                .DistinctUntilChanged()
                .Subscribe(HandleUnitChange)
                .AddTo(_cds);
        }

        private void HandleUnitChange(MassUnit unit)
        {
            _massUnit = unit;
            BodyweightUnit = UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(unit);
            // The unit and its abbreviation are updated first, so that a zero weight is rendered
            // with the new abbreviation, for example "- kg" after switching to kilograms.
            SetNewActiveStudentWeight(_activeStudentWeight.ToUnit(_massUnit));
        }

        private void HandleNewPlaybackWeight(Mass? weight)
        {
            ShowMeasureBodyweight = false;

            // A missing weight becomes a zero Mass, which is shown as a dash and not as a number.
            SetNewActiveStudentWeight(weight?.ToUnit(_massUnit) ?? default);
        }

        private void HandleNewLiveWeight(Mass? weight)
        {
            ShowMeasureBodyweight = _userWeightModel.HasForceDataForMeasure();

            SetNewActiveStudentWeight(weight?.ToUnit(_massUnit) ?? default);

            // A null weight means the current person has none stored, so the dialog to measure one
            // is requested.
            if (weight == null)
            {
                Messenger.Default.Send(new ShowBodyweightDialogMessage());
            }
        }

        [Reactive]
        public string? BodyweightUnit { get; private set; }

        /// <summary>
        /// Unchecking also closes the editor; change notification is raised on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public bool BodyweightChecked
        {
            get => _bodyWeightChecked;
            set
            {
                _bodyWeightChecked = value;
                if (value == false)
                {
                    ShowEditBodyweight = false;
                }
                this.RaisePropertyChanged(nameof(BodyweightChecked));
            }
        }

        [Reactive]
        public bool ShowEditBodyweight { get; set; }

        [Reactive]
        public bool ShowMeasureBodyweight { get; set; }

        [Reactive]
        public double? EditBodyweightValue { get; set; }

        [Reactive]
        public string? ActiveStudentWeight { get; private set; }

        public ICommand MeasureNewBodyweightCommand => _measureNewBodyweightCommand
                                                       ?? (_measureNewBodyweightCommand = new DelegateCommand(HandleMeasureNewBodyweight));

        private DelegateCommand? _measureNewBodyweightCommand;


        public ICommand EditBodyweightCommand => _editNewBodyweightCommand
                                                 ?? (_editNewBodyweightCommand = new DelegateCommand(HandleEditNewBodyweight));

        private DelegateCommand? _editNewBodyweightCommand;

        public ICommand SaveNewBodyweightCommand => _saveNewBodyweightCommand
                                                    ?? (_saveNewBodyweightCommand = new DelegateCommand(HandleSaveNewBodyweight));

        private DelegateCommand? _saveNewBodyweightCommand;

        public ICommand CancelNewBodyweightCommand => _cancelNewBodyweightCommand
                                                      ?? (_cancelNewBodyweightCommand = new DelegateCommand(HandleCancelNewBodyweight));

        private DelegateCommand? _cancelNewBodyweightCommand;

        private void HandleMeasureNewBodyweight()
        {
            BodyweightChecked = false;
            ShowEditBodyweight = false;
            Messenger.Default.Send(new ShowBodyweightDialogMessage());
        }

        private void HandleEditNewBodyweight()
        {
            ShowEditBodyweight = true;
        }

        private void HandleSaveNewBodyweight()
        {
            // An empty entry counts as 0 in the current unit. The comparison with the minimum
            // works across units, so 100 entered in pounds is checked as that mass.
            var newWeight = Mass.From(EditBodyweightValue ?? default, _massUnit);
            if (newWeight < PersonWeightConstants.MinimumPersonWeight)
            {
                _toastVM.ShowToast($"Please enter a weight of minimum {PersonWeightConstants.MinimumPersonWeight.ToUnit(_massUnit)}");
                return;
            }

            // The two ViewPort enums are converted by their numeric values, so both must keep
            // matching values; the editor closes only after the checks above pass.
            _userWeightModel.SaveWeightForViewPort((TelnoRen.Model.Interfaces.ViewPort)_viewPort, newWeight);
            ShowEditBodyweight = false;
        }

        private void SetNewActiveStudentWeight(Mass weight)
        {
            _activeStudentWeight = weight;
            // A zero weight shows as "- " plus the unit, and any other weight shows its ToString
            // text; resetting EditBodyweightValue discards any unsaved entry in the editor.
            ActiveStudentWeight = weight.Value == 0 ? $"- {BodyweightUnit}" : weight.ToString();
            EditBodyweightValue = weight.Value;
        }

        private void HandleCancelNewBodyweight()
        {
            // Restores the editor to the weight last shown, in the current unit.
            EditBodyweightValue = _activeStudentWeight.Value;
            ShowEditBodyweight = false;
        }

        public void Dispose()
        {
            // A repeated call does nothing; the finally block marks the object disposed even if
            // ending the subscriptions throws, so the disposal is never retried.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
