using MelraLin.Utils.IO;

namespace TelnoRen.Model.Interfaces.Persistence.Export.Migration;

/// <summary>
/// Responsible for backporting a .iT_Take file to a previous version
/// </summary>
public interface ITakeMigrator
{
    /// <summary>
    /// Migrate a specified take file to a given version
    /// </summary>
    /// <param name="takeFile">The current file</param>
    /// <param name="outputDir">The directory to output in</param>
    /// <returns>The resulting file</returns>
    TemporaryDirectory Migrate(FileInfo takeFile, DirectoryInfo? outputDir = null);
}
