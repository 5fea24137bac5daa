using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MelraLin.Video.Halcon;

/// <summary>
/// Checks a HALCON binaries folder for the libraries the program needs.
/// </summary>
public static class InitializeRequirementsCheck
{
    /// <summary>
    /// The libraries looked for, by name (the file is name + ".dll").
    /// </summary>
    private static readonly string[] RequiredLibraries = ["halcon"];

    /// <summary>
    /// For each required library its file version as "major.minor.build" (e.g. "12.0.3"), an empty
    /// version text when the file carries none, or null when the file is missing.
    /// </summary>
    public static IReadOnlyDictionary<string, string?> CheckLibraries(string directory)
    {
        var found = new Dictionary<string, string?>();
        foreach (var name in RequiredLibraries)
        {
            var file = new FileInfo(Path.Combine(directory, name + ".dll"));
            if (!file.Exists)
            {
                found[name] = null;
                continue;
            }

            var info = FileVersionInfo.GetVersionInfo(file.FullName);
            found[name] = info.FileVersion is null ? string.Empty : $"{info.FileMajorPart}.{info.FileMinorPart}.{info.FileBuildPart}";
        }

        return found;
    }
}
