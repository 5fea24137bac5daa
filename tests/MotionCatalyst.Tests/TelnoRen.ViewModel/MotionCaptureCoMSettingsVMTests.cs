/*
 * Feeds a 70 kg weight into MotionCaptureCoMSettingsVM while the weight model's selected mass unit
 * is pounds, then saves. A Subject lets the test push the weight after the view model is built,
 * and ImmediateSchedulers is passed as its schedulers. The displayed weight is read from
 * StudentWeight, and the saved number comes from the third argument of the Save call recorded on
 * the centre-of-mass model Fake.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using UnitsNet;
using UnitsNet.Units;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// The centre-of-mass settings show the student's weight in the selected mass unit and save that number, which the
/// model reads in the same unit (MotionCaptureCoMSettingsVM over the real SettingsModel; the models are doubles).
/// </summary>
public sealed class MotionCaptureCoMSettingsVMTests : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("mc-com-");

    public MotionCaptureCoMSettingsVMTests() => VmTestEnvironment.Init();

    public void Dispose() => _dir.Delete(true);

    [Fact]
    public void WeightArrivingWhilePoundsAreSelected_IsShownAndSavedInPounds()
    {
        // A Subject emits nothing until OnNext, so the weight arrives only after the view model
        // has subscribed.
        var weight = new Subject<Mass?>();
        var coMModel = Fake.Of<IMotionCaptureCoMSettingsModel>(
            ("StudentGenderViewPortA", new ObservableProperty<GenderEnum?>(null)),
            ("IsGenderRequiredViewPortA", new ObservableProperty<bool>(false)),
            ("IsWeightRequiredViewPortA", Observable.Return(true)));
        using var vm = new MotionCaptureCoMSettingsVM(
            Fake.Of<IMotionCaptureSettingsModel>(("IsMocapAvailableAndChecked", new ObservableProperty<bool>(false))),
            coMModel, new SettingsModel(_dir),
            Fake.Of<IUserWeightModel>(("SelectedMassUnit", new BehaviorSubject<MassUnit>(MassUnit.Pound)), ("UserWeightA", weight),
                                      ("WeighingStage", Observable.Never<WeighingStageEnum>())),
            new ImmediateSchedulers(), ViewPort.A);

        // 70 kg is 70 / 0.45359237 ≈ 154.3236 lb.
        weight.OnNext(Mass.FromKilograms(70));
        vm.SaveCommand.Execute(null);

        // Compared to two decimal places, so 154.3236 matches 154.32.
        Assert.Equal(154.32, vm.StudentWeight!.Value, 2);
        var save = Assert.Single(Fake.Of(coMModel).Calls, c => c.Name == "Save");
        // The same pound figure in Save's third argument shows the number is saved in the selected
        // unit and not in kilograms.
        Assert.Equal(154.32, (double)save.Args[2]!, 2);
    }
}
