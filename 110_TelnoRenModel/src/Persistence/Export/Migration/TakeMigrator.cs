using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Persistence.Export.Migration;

namespace TelnoRen.Model.Persistence.Export.Migration;

/// <summary>
/// Unpacks a .take file into a work folder and runs the migration steps over it in the given order
/// (oldest first), each step that accepts the version data.xml has at that point, so the folder
/// ends at the version of the last step.
/// </summary>
public sealed class TakeMigrator : ITakeMigrator
{
    private readonly IMigrateTakeToVersion[] _steps;

    public TakeMigrator(IEnumerable<IMigrateTakeToVersion> steps)
    {
        ArgumentNullException.ThrowIfNull(steps);
        _steps = steps.ToArray();
    }

    /// <summary>
    /// With an output folder the files are unpacked there and the folder stays the caller's (the
    /// result does not delete it); without one a temporary folder is made and deleted on dispose.
    /// </summary>
    public TemporaryDirectory Migrate(FileInfo takeFile, DirectoryInfo? outputDir = null)
    {
        ArgumentNullException.ThrowIfNull(takeFile);

        var workDir = outputDir != null
            ? new TemporaryDirectory(outputDir, delete: false)
            : TemporaryDirectory.WithName(FilePlacementEnum.LocalAppData, ProductInformation.ProductName, "TakeMigrator", Path.GetRandomFileName());
        try
        {
            TakeFileExtractor.ExtractAllFiles(takeFile, workDir.Directory);

            var version = ReadTakeVersion(workDir.Directory);
            foreach (var step in _steps)
            {
                if (!step.CanMigrate(version))
                {
                    continue;
                }

                Log.Model.Info($"Migrating take {takeFile.Name} from version {version} to {step.VersionAfterMigration}");
                step.Migrate(workDir.Directory);
                version = step.VersionAfterMigration;
            }

            return workDir;
        }
        catch
        {
            workDir.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The ExporterVersion element under the Take root of data.xml; a take without one counts as
    /// version 0 (the oldest step then takes it).
    /// </summary>
    private static int ReadTakeVersion(DirectoryInfo dirWithTakeFiles)
    {
        var xmlDoc = new XmlDocument { XmlResolver = null };
        xmlDoc.Load(dirWithTakeFiles.GetFilePath("data.xml"));
        var versionNode = xmlDoc.SelectSingleNode("Take/ExporterVersion");
        return versionNode != null && int.TryParse(versionNode.InnerText, out var version) ? version : 0;
    }
}
