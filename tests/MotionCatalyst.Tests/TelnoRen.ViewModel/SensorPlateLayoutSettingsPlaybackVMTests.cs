/*
 * Checks that SensorPlateLayoutSettingsPlaybackVM shows the custom playback gap in the length unit
 * of the general settings. It also checks that the shown gap follows a switch of the unit system
 * once the settings are saved. The same GeneralSettings instance feeds both the format config
 * factory and the faked settings model.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Settings.Hardware;
using UnitsNet;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>The gap between a played-back take's plates, shown in the length unit of the general settings.</summary>
public sealed class SensorPlateLayoutSettingsPlaybackVMTests
{
    [Fact]
    public void Gap_Is_Shown_In_The_New_Unit_After_The_Unit_System_Is_Changed_And_Saved()
    {
        VmTestEnvironment.Init();
        var general = new GeneralSettings { Units = UnitSystemType.Metric };
        var gap = new ObservableProperty<GapWrapper>(GapWrapper.WithValue(Length.FromCentimeters(10)));
        using var vm = new SensorPlateLayoutSettingsPlaybackVM(new FormatConfigFactory(general),
            Fake.Of<ISettingsModel>(("General", general)),
            Fake.Of<ISensorPlateLayoutSettingsModel>(("GetCustomPlaybackGap", gap)),
            Fake.Of<IAnalysisEntryPressureAndStancePlayback>(("SensorPlateVersion", new SensorPlateVersion33_PressurePlateDual())),
            new ImmediateSchedulers());
        Assert.Equal(10, vm.Gap, 6);

        general.Units = UnitSystemType.Imperial;
        general.Save();

        // 10 cm is 10 / 2.54 ≈ 3.937 inches, compared to six decimal places.
        Assert.Equal(10 / 2.54, vm.Gap, 6);
    }
}
