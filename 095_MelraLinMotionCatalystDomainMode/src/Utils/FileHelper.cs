/*
 * Builds a file path inside a directory from the concatenated name parts, sanitized by PathHelper,
 * and inserts " (n)" before the extension until no file exists there.
 */
using System.IO;
using System.Linq;
using MelraLin.Utils;

namespace MelraLin.MotionCatalyst.DomainModel.Utils;

public static class FileHelper
{
    public static string GetFilePath(FileSystemInfo directory, params string[] nameParts)
    {
        var fullPath = ConcatPath(directory, nameParts);
        var basePartWithoutExtension = Path.GetFileNameWithoutExtension(fullPath);
        var extension = Path.GetExtension(fullPath);
        var n = 1;
        while (File.Exists(fullPath))
        {
            // Example: if "report.txt" exists, tries "report (1).txt", then "report (2).txt", with
            // n counting up from 1.
            fullPath = ConcatPath(directory, basePartWithoutExtension, $" ({n})", extension);
            n++;
        }

        return fullPath;
    }

    private static string ConcatPath(FileSystemInfo directory, params string[] nameParts)
    {
        var fileNameWithoutExt = string.Join(string.Empty, nameParts);
        var filePath = Path.Combine(directory.FullName, fileNameWithoutExt);
        return PathHelper.SanitizePath(filePath, "_");
    }
}
