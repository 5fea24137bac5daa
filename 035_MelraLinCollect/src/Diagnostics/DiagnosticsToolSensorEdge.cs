using System.Diagnostics;
using System.IO;
using System.Reflection;
using MelraLin.Collect.Core.Diagnostics;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using TelnoRen.Collect.HardwareVersions;
using InstalledState = MelraLin.Collect.Core.InstalledState;

namespace MelraLin.Collect.Diagnostics;

/// <summary>
/// This class represents the diagnostics tool for SensorEdge (i.e. Pressure Pad)
/// </summary>
public sealed class DiagnosticsToolSensorEdge : IDiagnosticsToolSensorEdge
{
    const string SensorEdgeDiagnosticsRequiredVersion = "3.8.186.6";

    public readonly string DownloadUrl = "https://downloads.example/drivers/SensorEdgeUtilitySetup-3.8.186.6.exe";

    public InstalledState IsSensorEdgeDiagnosticsInstalled()
    {
        // An empty path from the lookup also fails this check and reads as not installed.
        if (!File.Exists(SensorEdgeDiagnosticsAppFilePath)) return InstalledState.NotInstalled;

        var fileInfo = new FileInfo(SensorEdgeDiagnosticsAppFilePath);

        if (!fileInfo.Exists) return InstalledState.NotInstalled;

        var

            // There are scenarios where there is a  file which exists, but
            // there is not file  version associated with it. This indicates an
            // unknown installation state, which in practice means that the
            // installation existwas not completed correclty.
            fileVersionInfo = fileInfo.GetVersionInfo();

        // A file with no version resource is reported as Unknown rather than installed.
        if (fileVersionInfo.FileVersion == null) return InstalledState.Unknown;

        // Commas are turned into dots so a version such as "3,8,186,6" parses; a text that still
        // is not a version throws here.
        var deviceVersion = new Version(fileVersionInfo.FileVersion.Replace(",", "."));
        var requiredVersion = new Version(SensorEdgeDiagnosticsRequiredVersion);

        // The installed version must match exactly; older maps to OldVersion and newer to NewerversionThanRequired.
        return (requiredVersion.CompareTo(deviceVersion)) switch
               {
                   > 0 => InstalledState.OldVersion,
                   0   => InstalledState.Installed,
                   < 0 => InstalledState.NewerversionThanRequired
               };
    }

    /// <summary>
    /// Recomputed on every read; checks the known file names in order and returns empty when none
    /// exists.
    /// </summary>
    static string SensorEdgeDiagnosticsAppFilePath
    {
        get
        {
            var seuCaps = "SEU";

            var seUtilityFilename = "SeUtility";

            var diagnosticsAppPossibleFilePaths = new[]
                                                  {
                                                      Path.Combine(
                                                          Environment.GetFolderPath(
                                                              Environment.SpecialFolder.ProgramFilesX86),
                                                          $@"SensorEdge\SensorEdge Utility\{seuCaps}.exe"),
                                                      Path.Combine(
                                                          Environment.GetFolderPath(
                                                              Environment.SpecialFolder.ProgramFilesX86),
                                                          $@"SensorEdge\SensorEdge Utility\{seUtilityFilename}.exe"),
                                                  };

            foreach (var path in diagnosticsAppPossibleFilePaths) // Take the first one which exists
            {
                if (File.Exists(path)) return path;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Builds the process start info that runs the SensorEdge diagnostics utility
    /// </summary>
    /// <returns>The start info for launching the utility</returns>
    public ProcessStartInfo RunSensorEdgeDiagnostics()
    {
        // cmd.exe /C with the path quoted so spaces in the install folder survive.
        string arguments = $"/C \"\"{SensorEdgeDiagnosticsAppFilePath}\"";
        // When the utility path is empty, GetDirectoryName returns null and the entry assembly's
        // folder is used instead.
        string workingDir = Path.GetDirectoryName(SensorEdgeDiagnosticsAppFilePath)
                            ?? Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!;

        // Only builds the start info; the caller starts the process.
        var startInfo =
            new ProcessStartInfo("cmd.exe")
            {
                Arguments        = arguments,
                WorkingDirectory = workingDir,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

        return startInfo;
    }

    /// <summary>
    /// Determines whether the given SensorEdge pressure pad is a Sensor Plate.
    /// </summary>
    /// <param name="ppId">The Pressure Pad variant</param>
    public bool IsSensorPlateSupported(PressurePadIdentifier ppId)
        => ppId.Type == PressurePadDeviceType.BrisaVo;
}
