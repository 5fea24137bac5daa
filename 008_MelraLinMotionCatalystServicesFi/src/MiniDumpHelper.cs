/*
 * Runs an external dump tool against the current process to write .dmp files into a given folder,
 * either at once or as a registration the tool keeps watching. Each public method builds a
 * UTC-timestamped path in the folder, logs it and passes its own argument string to RunProcDump.
 * RunProcDump creates the folder if needed, prunes old dumps through a file-cleaning helper, then
 * starts the tool with the current process id. Only the immediate dump waits for the tool, for at
 * most 30 seconds; the registrations return as soon as the tool is started.
 */
using System.Diagnostics;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Processes;

namespace MelraLin.MotionCatalyst.Services.Files;

public sealed class MiniDumpHelper
{
    /// <summary>
    /// Age limit that CleanupOldMiniDumps passes on for *.dmp files in the dump folder.
    /// </summary>
    private static readonly TimeSpan MiniDumpRetentionTime = TimeSpan.FromDays(30);

    private readonly FileInfo _procdumpFilePath;

    public MiniDumpHelper(FileInfo procdumpFilePath)
    {
        _procdumpFilePath = procdumpFilePath ?? throw new ArgumentNullException(nameof(procdumpFilePath));
    }

    public void DumpUnhandledException(DirectoryInfo dumpFolder)
    {
        FileInfo dumpFileInfo = GetDumpFileInfo(dumpFolder, "unhandled");
        Log.General.Info($"Creating dump with file name [{dumpFileInfo.Name}].");
        // The caller is blocked until the tool exits or 30 seconds pass, whichever comes first.
        RunProcDump(_procdumpFilePath, dumpFileInfo, waitForCompletion: true);
    }

    public void RegisterDumpOnHangingMainWindow(DirectoryInfo dumpFolder, int maxDumpsInProcessLifeTime = 3)
    {
        FileInfo dumpFileInfo = GetDumpFileInfo(dumpFolder, "hang");
        Log.General.Info($". Max dumps [{maxDumpsInProcessLifeTime}]. Dump file name [{dumpFileInfo.Name}].");
        // The count goes in unchanged, so the default gives the argument string "-h -n 3".
        string procDumpArgs = $"-h -n {maxDumpsInProcessLifeTime}";
        RunProcDump(_procdumpFilePath, dumpFileInfo, procDumpArgs);
    }

    public void RegisterDumpOnMemoryCommitThreshold(DirectoryInfo dumpFolder, int maxThresholdMB)
    {
        FileInfo dumpFileInfo = GetDumpFileInfo(dumpFolder, "memory");
        Log.General.Info($"Max threshold [{maxThresholdMB}] MB. Dump file name [{dumpFileInfo.Name}].");
        string procDumpArgs = $"-ma -m {maxThresholdMB}";
        RunProcDump(_procdumpFilePath, dumpFileInfo, procDumpArgs);
    }

    public void RegisterDumpOnUnhandledException(DirectoryInfo dumpFolder)
    {
        FileInfo dumpFileInfo = GetDumpFileInfo(dumpFolder, "crash");
        Log.General.Info($"Dump file name [{dumpFileInfo.Name}].");
        RunProcDump(_procdumpFilePath, dumpFileInfo, "-e");
    }

    private FileInfo GetDumpFileInfo(DirectoryInfo dumpFolder, string dumpName)
    {
        string dumpFileName = GetDumpFileName(dumpName);
        return new(Path.Combine(dumpFolder.FullName, dumpFileName));
    }

    /// <summary>
    /// The name is the UTC time as year-month-day, a space, six digits of hours, minutes and
    /// seconds, a literal Z, then the bracketed kind, such as "...Z [hang].dmp". Names change once
    /// per second, so two dumps of one kind in the same second get the same path.
    /// </summary>
    private static string GetDumpFileName(string dumpName) => $"{DateTime.UtcNow:yyyy-MM-dd HHmmss}Z [{dumpName}].dmp";

    private static void RunProcDump
    (
        FileInfo    procDumpExeFile, FileInfo dumpFileInfo,
        string      extraProcDumpArgs = "", bool waitForCompletion = false
    )
    {
        // The path always comes from GetDumpFileInfo under a folder, so Directory is not null
        // here.
        DirectoryInfo crashDumpsFolder = dumpFileInfo.Directory!;
        if (!Directory.Exists(crashDumpsFolder.FullName))
        {
            Log.App.Debug($"Creating crash dump folder [{crashDumpsFolder.FullName}].");
            crashDumpsFolder.Create();
        }

        // Cleanup runs before each launch, so old dumps are pruned even if the new dump later
        // fails.
        CleanupOldMiniDumps(crashDumpsFolder);

        using Process currentProcess = Process.GetCurrentProcess();
        int processId = currentProcess.Id;

        // Order is /accepteula, process id, method-specific flags, then the quoted output path;
        // quoting keeps the spaces in the timestamped name from splitting the path into several
        // arguments.
        string arguments = $"/accepteula {processId.ToString()} {extraProcDumpArgs} \"{dumpFileInfo.FullName}\"";
        ProcessStartInfo startInfo = new(procDumpExeFile.FullName, arguments)
        {
            WindowStyle = ProcessWindowStyle.Hidden,
            UseShellExecute = false,
        };
        Log.App.Debug($"Running procdump with args [{startInfo.Arguments}].");
        var procDump = startInfo.StartSafe();
        procDump.Exited += ProcDumpOnExited;

        // The boolean result of WaitForExit is ignored, so after 30000 ms the method returns even
        // if the tool is still running.
        if (waitForCompletion) { procDump.WaitForExit((int)TimeSpan.FromSeconds(30).TotalMilliseconds); }
    }

    private static void CleanupOldMiniDumps(DirectoryInfo dumpDir)
    {
        TimeSpan maxAge = MiniDumpRetentionTime;

        // This 0.1 fraction and the 1 GB free-space target below are handed unchanged to
        // CleanDirectoryByConstraints.
        const double thresholdPercentOfSpaceUsed = 0.1;

        ulong deleteUntilFreeBytesOnDriveReaches = FileSystemCleaningUtils.GigabytesToBytes(1);

        FileSystemCleaningUtils fileSystemCleaningUtils = new(
            new FileDeleteHelper(PendingDirectoriesListFilePath, PendingFilesListFilePath));

        fileSystemCleaningUtils.CleanDirectoryByConstraints(dumpDir, "*.dmp", maxAge, thresholdPercentOfSpaceUsed,
                                                            deleteUntilFreeBytesOnDriveReaches);
    }

    private static FileInfo PendingFilesListFilePath =>
        new(Path.Combine(FileDeleteHelperBaseFolderPath, "pending_files.txt"));

    private static FileInfo PendingDirectoriesListFilePath =>
        new(Path.Combine(FileDeleteHelperBaseFolderPath, "pending_directories.txt"));

    /// <summary>
    /// The delete helper keeps its pending-file and pending-directory lists in one fixed subfolder
    /// of the temp directory, shared by every call.
    /// </summary>
    private static string FileDeleteHelperBaseFolderPath =>
        Path.Combine(Path.GetTempPath(), "TelnoRen.Utils", "minidumps");

    private static void ProcDumpOnExited(object? sender, EventArgs? eventArgs)
    {
        Log.General.Debug("Dump file was written.");
    }
}
