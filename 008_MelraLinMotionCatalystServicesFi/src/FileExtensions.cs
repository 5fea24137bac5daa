using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using Microsoft.Extensions.DependencyInjection;

namespace MelraLin.MotionCatalyst.Services.Files;

public static class FileExtensions
{
    /// <summary>
    /// Converts a storage-relative path to an absolute path using the configured file root.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <param name="relativePath">The relative or absolute path.</param>
    /// <returns>The absolute file path.</returns>
    public static string GetAbsolutePath(this IServiceProvider serviceProvider, string? relativePath)
    {
        // Null or empty input yields an empty string instead of an exception.
        if (string.IsNullOrEmpty(relativePath))
        {
            return string.Empty;
        }

        // If already absolute, return as-is
        if (Path.IsPathRooted(relativePath))
        {
            return relativePath;
        }

        // Resolved on each call. GetRequiredService throws if the service is not registered.
        IFileStorageService fileStorageService = serviceProvider.GetRequiredService<IFileStorageService>();
        return fileStorageService.GetFilePath(relativePath);
    }

    /// <summary>
    /// Safely marks a file for deletion if it exists.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="serviceProvider">The service provider.</param>
    public static void SafeMarkForDeletion(this string? path, IServiceProvider serviceProvider)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        string absolutePath = serviceProvider.GetAbsolutePath(path);
        // The existence check uses the resolved absolute path, so a missing file is silently
        // ignored.
        if (!File.Exists(absolutePath))
        {
            return;
        }

        IFileDeleteHelper fileDeleteHelper = serviceProvider.GetRequiredService<IFileDeleteHelper>();

        fileDeleteHelper.MarkFileForDeletion(new FileInfo(absolutePath));
    }
}
