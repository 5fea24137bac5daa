using System;
using System.IO;

namespace MelraLin.Video.MobileCamera.Services;

/// <summary>
/// Provides consistent storage roots for MobileCamera artifacts.
/// </summary>
public static class MobileCameraStorage
{
    /// <summary>
    /// The default root directory for recorded and downloaded mobile camera videos.
    /// </summary>
    /// <returns>The default MobileCamera output directory.</returns>
    public static string GetDefaultOutputDirectory()
    {
        // Under the machine-wide application data folder, so every Windows user on the machine
        // shares the same clips.
        string workspaceRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "TelnoRen",
            "temp");

        return Path.Combine(workspaceRoot, "MobileCamera");
    }

    /// <summary>
    /// Resolves an optional output directory override to the MobileCamera default when needed.
    /// </summary>
    /// <param name="outputDirectory">An optional caller-provided output directory.</param>
    /// <returns>A non-empty output directory path.</returns>
    public static string ResolveOutputDirectory(string? outputDirectory)
    {
        // Whitespace-only paths count as unset. A non-empty path is returned as given, without
        // being normalised or created.
        return string.IsNullOrWhiteSpace(outputDirectory)
            ? GetDefaultOutputDirectory()
            : outputDirectory;
    }
}
