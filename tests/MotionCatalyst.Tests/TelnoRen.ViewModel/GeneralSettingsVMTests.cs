/*
 * Checks that GeneralSettingsVM keeps a unit-system choice through a SettingsModel built on a
 * settings folder. The page is disposed, and the folder is then read again with a fresh
 * SettingsModel. Every path lies under a temporary directory that Dispose deletes recursively
 * after disposing ApplicationPaths. NewPage fills every other dependency with Fakes, so the
 * reloaded page differs from the first only in the settings it is given.
 */
using System.Reactive.Subjects;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Settings;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// A choice on the general settings page is written to the settings files at once and is there on the next start
/// (GeneralSettingsVM over the real SettingsModel in a folder; licence, sound, dialogs and lesson sharing are doubles).
/// </summary>
public sealed class GeneralSettingsVMTests : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory gives each test instance its own folder with this prefix.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("mc-settings-");
    private readonly ApplicationPaths _paths;

    public GeneralSettingsVMTests()
    {
        VmTestEnvironment.Init();
        // The database, data and install folders all sit under the temporary directory, so the
        // recursive delete removes them.
        _paths = new ApplicationPaths(Path.Combine(_dir.FullName, "db"), Path.Combine(_dir.FullName, "data"), Path.Combine(_dir.FullName, "install"));
    }

    public void Dispose()
    {
        _paths.Dispose();
        _dir.Delete(true);
    }

    /// <summary>
    /// The licence product subject starts at the enum's default and the sport is Golf; the null
    /// argument is passed as it stands.
    /// </summary>
    private GeneralSettingsVM NewPage(ISettingsModel settings) =>
        new(Fake.Of<IDialogsVM>(), settings,
            Fake.Of<ILicensedProductModel>(("Product", new BehaviorSubject<MotionCatalystLicense.LicenseProducts>(default))),
            Fake.Of<ISportActivityModel>(("Sport", new ObservableProperty<SportEnum>(SportEnum.Golf))),
            Fake.Of<ILicenseService>(), _paths, null, Fake.Of<IMessageDialogService>(), Fake.Of<ISoundPlayerService>(),
            Fake.Of<ILessonSharingSettingsVM>());

    [Fact]
    public void ChosenUnitSystem_IsSavedWithMatchingLaunchMonitorUnits_AndShownOnTheNextStart()
    {
        var settingsDir = _dir.CreateSubdirectory("settings");
        // The first page is disposed before the folder is read again.
        using (var page = NewPage(new SettingsModel(settingsDir)))
        {
            // The default is Imperial with yards and mph.
            Assert.Equal(UnitSystemType.Imperial, page.SelectedUnitSystem.Item);
            // Choosing Metric is expected to also switch the launch monitor units to metres and
            // km/h, as checked after reloading.
            page.SelectedUnitSystem = page.UnitSystemsList.Single(u => u.Item == UnitSystemType.Metric);
        }

        // A new SettingsModel over the same folder stands for the next start of the program.
        var reloaded = new SettingsModel(settingsDir);
        Assert.Equal(UnitSystemType.Metric, reloaded.General.Units);
        Assert.Equal(LaunchMonitorDistanceUnit.MeterOrCentimeter, reloaded.General.LaunchMonitorDistanceUnit);
        Assert.Equal(LaunchMonitorSpeedUnit.KilometerPerHour, reloaded.General.LaunchMonitorSpeedUnit);
        // A page built from the reloaded model must show Metric and km/h as its selections.
        using var next = NewPage(reloaded);
        Assert.Equal(UnitSystemType.Metric, next.SelectedUnitSystem.Item);
        Assert.Equal(LaunchMonitorSpeedUnit.KilometerPerHour, next.SelectedLaunchMonitorSpeedUnit.Item);
    }
}
