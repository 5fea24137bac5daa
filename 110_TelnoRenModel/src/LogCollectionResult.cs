/*
 * Holds the outcome of collecting log and settings files: a success flag, file counts, total size
 * in megabytes, the path of the produced file and any exception.
 */
namespace TelnoRen.Model;

public sealed class LogCollectionResult
{
    public readonly Exception? Exception;
    public readonly int LogFileCount;
    public readonly int SettingsFileCount;
    public readonly bool Success;
    public readonly double TotalSizeMb;
    /// <summary>
    /// The only field that stays writable after construction.
    /// </summary>
    public string? LogCollectionFile;

    public LogCollectionResult(bool success, int logFileCount, int settingsFileCount, double totalSizeMb,
        Exception? e, string? logCollectionFile)
    {
        Success = success;
        LogFileCount = logFileCount;
        SettingsFileCount = settingsFileCount;
        TotalSizeMb = totalSizeMb;
        Exception = e;
        LogCollectionFile = logCollectionFile;
    }


    /// <summary>
    /// Failure shortcut: Success is false, the counts and size stay zero, and LogCollectionFile
    /// stays null.
    /// </summary>
    public LogCollectionResult(Exception? exception)
    {
        Success = false;
        Exception = exception;
    }
}
