/*
 * Builds the center-of-mass settings panel for one viewport, and the constructor picks that
 * viewport's gender, weight and "required" streams from the models. It combines whether CoM is
 * enabled with the required flags and a weight-without-gender check, throttles the result and sets
 * three visibility flags on the UI dispatcher. CoM counts as enabled when the saved settings,
 * mocap availability and no weighing in progress all allow it. Gender and weight streams are
 * mirrored into bindable properties, with the weight converted to the current mass unit, and Save
 * or Cancel write back through the models. Every subscription is held in one group that Dispose
 * releases.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;

using MelraLin.Utils.Rx;

using MotionCatalyst.Settings;

using Splat;

using System.Reactive.Linq;
using System.Windows.Input;

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;

using MotionCatalyst.Settings.Program;

using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

using UnitsNet;
using UnitsNet.Units;

using ISchedulers = MelraLin.Utils.Rx.ISchedulers;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class MotionCaptureCoMSettingsVM : ReactiveObject, IMotionCaptureCoMSettingsVM
{
    private readonly DisposableGroup                  _cds = new();
    private readonly IMotionCaptureCoMSettingsModel   _motionCaptureCoMSettingsModel;
    private readonly ISettingsModel                   _settingsModel;
    private readonly ViewPort                         _viewPort;
    private          ICommand?                        _cancelCommand;
    private          ICommand?                        _saveCommand;
    private          GenderEnum?                      _studentGender;
    private          double?                          _studentWeight;
    /// <summary>
    /// Starts as kilograms until SelectedMassUnit emits, and the weight subscription converts each
    /// incoming weight with whatever unit is current at that moment.
    /// </summary>
    private          MassUnit                         _massUnit = MassUnit.Kilogram;

    public MotionCaptureCoMSettingsVM(
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
        ISettingsModel settingsModel,
        IUserWeightModel userWeightModel,
        ISchedulers schedulers,
        ViewPort viewPort)
    {
        _viewPort = viewPort;
        _motionCaptureCoMSettingsModel = motionCaptureCoMSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureCoMSettingsModel));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

        // Any viewport other than A or B throws from the constructor, and the same holds for the
        // three switches below.
        var studentGenderObservable = viewPort switch
        {
            ViewPort.A => motionCaptureCoMSettingsModel.StudentGenderViewPortA,
            ViewPort.B => motionCaptureCoMSettingsModel.StudentGenderViewPortB,
            _ => throw new NotImplementedException()
        };

        var studentWeightObservable = viewPort switch
        {
            ViewPort.A => userWeightModel.UserWeightA,
            ViewPort.B => userWeightModel.UserWeightB,
            _ => throw new NotImplementedException()
        };

        var isGenderRequiredObservable = viewPort switch
        {
            ViewPort.A => motionCaptureCoMSettingsModel.IsGenderRequiredViewPortA,
            ViewPort.B => motionCaptureCoMSettingsModel.IsGenderRequiredViewPortB,
            _ => throw new NotImplementedException()
        };

        var isWeightRequiredObservable = viewPort switch
        {
            ViewPort.A => motionCaptureCoMSettingsModel.IsWeightRequiredViewPortA,
            ViewPort.B => motionCaptureCoMSettingsModel.IsWeightRequiredViewPortB,
            _ => throw new NotImplementedException()
        };

        // Initialized, InProgress and SteadyingEntry count as weighing, and DistinctUntilChanged
        // stops repeated stages from re-emitting the same flag.
        IObservable<bool> isWeighingInProgressObservable = userWeightModel.WeighingStage
            .Select(weighingStage => weighingStage is WeighingStageEnum.Initialized or WeighingStageEnum.InProgress or WeighingStageEnum.SteadyingEntry)
            .DistinctUntilChanged();

        // CombineLatest emits nothing until all three sources have produced a value, so the
        // panel's visibility is not updated before then.
        var isCoMEnabledObservable =
            settingsModel.MotionCaptureSettings.GetSavedObservable().CombineLatest(
                motionCaptureSettingsModel.IsMocapAvailableAndChecked,
                isWeighingInProgressObservable,
                resultSelector: (moCapSettings, moCapEnabled, isWeighingInProgress) => moCapEnabled &&
                                                                                 moCapSettings.MotionCaptureTools.IsCenterOfMassChecked &&
                                                                                 !isWeighingInProgress);

        // True only when a weight is present and no gender is set, so a weight of 70 kg with a
        // null gender gives true.
        var hasWeightButMissingGenderObservable = studentWeightObservable.Select(w => w.HasValue)
            .CombineLatest(
                studentGenderObservable.Select(g => g.HasValue),
                (hasWeight, hasGender) => hasWeight && !hasGender)
            .DistinctUntilChanged();

        // Throttle waits for 100 ms of quiet on the default scheduler, so a burst of changes
        // yields one update with the latest combination. ObserveOn then moves that update to the
        // UI dispatcher because it sets bound properties.
        isCoMEnabledObservable
            .CombineLatest(isGenderRequiredObservable,
                isWeightRequiredObservable,
                hasWeightButMissingGenderObservable,
                (isCoMEnabled, isGenderRequired, isWeightRequired, hasWeightButMissingGender) =>
                    new { IsCoMEnabled = isCoMEnabled, IsGenderRequired = isGenderRequired, IsWeightRequired = isWeightRequired, HasWeightButMissingGender = hasWeightButMissingGender })
            .Throttle(TimeSpan.FromMilliseconds(100), schedulers.Default)
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(x => UpdateVisibilityFlags(x.IsCoMEnabled, x.IsGenderRequired, x.IsWeightRequired, x.HasWeightButMissingGender))
            .AddTo(_cds);

        studentGenderObservable.ObserveOn(schedulers.UiDispatcher)
            .Subscribe(studentGender => StudentGender = studentGender)
            .AddTo(_cds);

        // A null weight stays null, and otherwise the Mass is expressed in _massUnit, so 70 kg
        // becomes about 154.32 when pounds are selected.
        studentWeightObservable.ObserveOn(schedulers.UiDispatcher)
            .Subscribe(studentWeight => StudentWeight = studentWeight == null ? (double?) null : studentWeight.Value.As(_massUnit))
            .AddTo(_cds);

        // This subscription has no ObserveOn, so UpdateMassUnit runs on whichever thread
        // SelectedMassUnit emits on. DistinctUntilChanged prevents a repeated unit from converting
        // the shown weight twice.
        userWeightModel.SelectedMassUnit.DistinctUntilChanged().Subscribe(UpdateMassUnit).AddTo(_cds);
    }

    /// <summary>
    /// Converts the displayed weight on the assumption that it is currently in the other unit. For
    /// example, 70 shown while switching to Pound becomes Mass.FromKilograms(70).Pounds, about
    /// 154.32. Only Kilogram and Pound are handled, and any other unit throws NotSupportedException
    /// after _massUnit and the abbreviation have already changed.
    /// </summary>
    private void UpdateMassUnit(MassUnit massUnit)
    {
        _massUnit = massUnit;

        // Uses the UnitsNet default abbreviation for the unit, such as "kg" or "lb".
        StudentWeightUnit = UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(massUnit, null);

        if (StudentWeight.HasValue)
        {
            StudentWeight = massUnit switch
            {
                MassUnit.Kilogram  => Mass.FromPounds(StudentWeight.Value).Kilograms,
                MassUnit.Pound     => Mass.FromKilograms(StudentWeight.Value).Pounds,
                _ => throw new NotSupportedException()
            };
        }
    }

    [Reactive]
    public partial bool IsSettingsVisible { get; set; }

    [Reactive]
    public partial bool IsStudentGenderVisible { get; set; }

    [Reactive]
    public partial bool IsStudentWeightVisible { get; set; }

    /// <summary>
    /// Computed from the backing fields, so both setters raise its change notification by hand.
    /// </summary>
    public bool IsSaveButtonEnabled => _studentGender != null || _studentWeight != null;

    public GenderEnum? StudentGender
    {
        get => _studentGender;
        set
        {
            this.RaiseAndSetIfChanged(ref _studentGender, value);
            this.RaisePropertyChanged(nameof(IsSaveButtonEnabled));
        }
    }

    public double? StudentWeight
    {
        get => _studentWeight;
        set
        {
            this.RaiseAndSetIfChanged(ref _studentWeight, value);
            this.RaisePropertyChanged(nameof(IsSaveButtonEnabled));
        }
    }

    [Reactive]
    public partial string StudentWeightUnit { get; set; } = string.Empty;

    /// <summary>
    /// Created on first access and then cached in the field.
    /// </summary>
    public ICommand CancelCommand => _cancelCommand ??= ReactiveCommand.Create(Cancel);
    public ICommand SaveCommand => _saveCommand ??= ReactiveCommand.Create(Save);

    private void UpdateVisibilityFlags(
        bool isSettingsEnabled,
        bool isGenderRequired,
        bool isWeightRequired,
        bool hasWeightButMissingGender)
    {
        // Gender visibility ignores whether CoM is enabled, but IsSettingsVisible below does not,
        // so the panel stays hidden when CoM is off. IsSettingsVisible reads the two flags set
        // here, so it must be assigned after them.
        IsStudentGenderVisible = isGenderRequired || hasWeightButMissingGender;
        IsStudentWeightVisible = isSettingsEnabled && isWeightRequired;
        IsSettingsVisible      = isSettingsEnabled && (IsStudentGenderVisible || IsStudentWeightVisible);
    }

    private void Cancel()
    {
        var program = _settingsModel.MotionCaptureSettings;
        // Cancel does not save the entered values. It sets the saved IsCenterOfMassChecked flag to
        // false in the motion capture settings.
        program.UpdateAndSaveIfNeeded(s => s.MotionCaptureTools.IsCenterOfMassChecked, false);
    }

    private void Save()
    {
        // Casts the view-model ViewPort to the model's ViewPort by numeric value, so the two enums
        // must keep matching values.
        _motionCaptureCoMSettingsModel.Save((TelnoRen.Model.Interfaces.ViewPort)_viewPort, StudentGender, StudentWeight);
    }

    public void Dispose()
    {
        // Ends every subscription made in the constructor.
        _cds.Dispose();
    }
}
