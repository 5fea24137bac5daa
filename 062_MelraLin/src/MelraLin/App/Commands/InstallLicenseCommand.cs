/*
 * Writes a trimmed license key into the license directory, which is resolved from either the
 * default registry or a given hive directory. The directory is created if it is missing, and the
 * install location is printed afterward.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.App.Hive;
using MotionCatalyst.Installation.Windows;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;

namespace MelraLin.App.Commands;

/// <summary>
/// Command to install a license key into a hive directory without launching the UI.
/// </summary>
[Command("install-license", Description = "Install a license key into a hive directory (no UI required)")]
public partial class InstallLicenseCommand : ICommand
{
    [CommandOption("key", 'k', Description = "License key to install")]
    public required string LicenseKey { get; set; }

    [CommandOption("hiveDir", 'd', Description = "Hive directory (isolated data directory)")]
    public string? HiveDir { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        IAppRegistryService registryService = HiveDir is null
            ? new AppRegistryService()
            : new AppRegistryServiceForHive(new DirectoryInfo(HiveDir));
        using var paths = ApplicationPaths.FromRegistry(registryService);

        // The directory is created before the license package is opened so that its location
        // exists.
        if (!paths.LicenseDir.Exists)
            paths.LicenseDir.Create();

        using (var licenseAccess = new LicenseDiskPackage(paths))
        {
            // Surrounding whitespace is trimmed, and the package is disposed right after the
            // assignment, before the confirmation is printed.
            licenseAccess.LicenseKey = LicenseKey.Trim();
        }

        await console.Output.WriteLineAsync($"License installed to {paths.LicenseDir.FullName}");
    }
}
