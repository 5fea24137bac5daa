using TelnoRen.Installation.Info;

namespace MelraLin.Collect.Video.VideoFileCam;

/// <summary>
/// Loads configuration for VideoSourceFileCam instances from various sources
/// </summary>
public static class VideoFileCamConfigHelper
{
    private const string DefaultConfigFileName = "file_cameras.txt";

    /// <summary>
    /// The default path for the file cameras configuration file
    /// </summary>
    /// <param name="applicationPaths">The application paths</param>
    public static string GetDefaultConfigPath(IApplicationPaths applicationPaths)
    {
        ArgumentNullException.ThrowIfNull(applicationPaths);
        return Path.Combine(applicationPaths.SettingsDir.FullName, DefaultConfigFileName);
    }

    /// <summary>
    /// Loads file paths from the default configuration file only
    /// </summary>
    /// <param name="applicationPaths">The application paths</param>
    /// <returns>Enumerable of file paths from the config file</returns>
    public static IEnumerable<string> LoadNutFilesFromDefaultConfig(IApplicationPaths applicationPaths)
    {
        // A missing settings directory or file yields an empty list, unlike
        // LoadNutFilesFromConfigFile, which throws.
        string configPath = GetDefaultConfigPath(applicationPaths);
        
        // If config file doesn't exist, return empty collection instead of throwing
        if (!File.Exists(configPath))
        {
            return [];
        }
            
        return LoadNutFilesFromConfigFile(configPath);
    }

    /// <summary>
    /// Loads file paths from all .nut files in the specified directory
    /// </summary>
    /// <param name="directoryPath">Directory to search for .nut files</param>
    /// <returns>Enumerable of file paths</returns>
    /// <exception cref="ArgumentException">Thrown when the directory path is null or empty</exception>
    /// <exception cref="DirectoryNotFoundException">Thrown when the directory is not found</exception>
    public static IEnumerable<string> LoadNutFilesFromDirectory(string directoryPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(directoryPath);

        if (!Directory.Exists(directoryPath))
        {
            throw new DirectoryNotFoundException($"Directory not found: {directoryPath}");
        }

        // Subfolders are not searched.
        string[] nutFiles = Directory.GetFiles(directoryPath, "*.nut", SearchOption.TopDirectoryOnly);
        // Ordinal-free default ordering sorts by full path, so camera order follows file names
        // within the folder.
        return nutFiles
            .Where(File.Exists)
            .OrderBy(f => f)
            .ToList();
    }

    /// <summary>
    /// Loads file paths from a configuration file. Each line should contain one file path.
    /// Lines starting with # are treated as comments and ignored.
    /// Empty lines are ignored.
    /// </summary>
    /// <param name="configFilePath">Path to the configuration file</param>
    /// <returns>Enumerable of file paths from the config file</returns>
    /// <exception cref="ArgumentException">Thrown when the config file path is null or empty</exception>
    /// <exception cref="FileNotFoundException">Thrown when the config file is not found</exception>
    public static IEnumerable<string> LoadNutFilesFromConfigFile(string configFilePath)
    {
        // Only null or empty paths are rejected here; a whitespace-only path reaches File.Exists
        // and is reported as not found.
        ArgumentException.ThrowIfNullOrEmpty(configFilePath);

        if (!File.Exists(configFilePath))
        {
            throw new FileNotFoundException($"Config file not found: {configFilePath}", configFilePath);
        }

        // Lines are trimmed before the existence check, so surrounding whitespace is allowed,
        // while "#" comments may be indented; paths to missing files are silently dropped rather
        // than reported.
        return File.ReadAllLines(configFilePath)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Where(line => !line.TrimStart().StartsWith('#'))
            .Select(line => line.Trim())
            .Where(File.Exists)
            .ToList();
    }

    /// <summary>
    /// Loads file paths from specific file paths
    /// </summary>
    /// <param name="filePaths">Specific .nut file paths to include</param>
    /// <returns>Enumerable of valid file paths</returns>
    public static IEnumerable<string> LoadSpecificNutFiles(params string[] filePaths)
    {
        // Null or blank entries and missing files are skipped without error; the result may be
        // empty.
        return filePaths
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Where(File.Exists)
            .ToList();
    }
}
