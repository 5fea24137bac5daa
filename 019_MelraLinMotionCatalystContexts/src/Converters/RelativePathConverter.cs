using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace MelraLin.MotionCatalyst.Contexts.Converters;

/// <summary>
/// Converts file paths to be relative when storing in the database.
/// In-memory properties contain absolute paths; database stores paths under the application folder
/// relative to it, and any other path as absolute.
/// </summary>
public sealed class RelativePathConverter : ValueConverter<string, string>
{
    public RelativePathConverter(DirectoryInfo baseDir)
        : base(
            absolutePath => ToRelative(absolutePath, baseDir),
            relativePath => ToAbsolute(relativePath, baseDir))
    { }

    /// <summary>
    /// A path outside baseDir is stored as an absolute path.
    /// </summary>
    private static string? ToRelative(string? absolutePath, DirectoryInfo baseDir)
    {
        if (absolutePath is null)
        {
            return null;
        }

        // Normalize both paths to handle trailing separators and other variations
        var baseDirectoryPath = $"{Path.TrimEndingDirectorySeparator(baseDir.FullName)}{Path.DirectorySeparatorChar}";
        // The match ignores case, so casing in the path does not change the result.
        var normalizedAbsolutePath = Path.GetFullPath(absolutePath);

        if (!normalizedAbsolutePath.StartsWith(baseDirectoryPath, StringComparison.OrdinalIgnoreCase))
        {
            return normalizedAbsolutePath;
        }

        return Path.GetRelativePath(baseDir.FullName, normalizedAbsolutePath);
    }

    /// <summary>
    /// Relative values join onto baseDir: "takes/1.dat" under "C:\App" becomes
    /// "C:\App\takes/1.dat".
    /// </summary>
    private static string? ToAbsolute(string? relativePath, DirectoryInfo baseDir)
    {
        if (relativePath is null)
        {
            return null;
        }

        // If already absolute (legacy data or a path outside baseDir), return as-is
        if (Path.IsPathRooted(relativePath))
        {
            return relativePath;
        }

        return Path.Combine(baseDir.FullName, relativePath);
    }
}
