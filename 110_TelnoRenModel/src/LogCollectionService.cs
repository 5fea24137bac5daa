/*
 * Builds a diagnostics zip from the log directory, an allow-listed set of settings files, the
 * hardware report file and, when a process is given, a list of that process's loaded modules.
 * CollectFilesIntoZip drives the flow: it picks a usable destination name, opens the zip over a
 * file stream, then calls AddFilesToZip once for logs and once for settings. Both scans skip the
 * hardware report, which is added once on its own. Settings files listed with element names are
 * rewritten into the per-call temp directory with those values blanked before being zipped. Errors
 * after the argument check end the run with a failed LogCollectionResult instead of propagating.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Humanizer;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using TelnoRen.Installation.Info;

namespace TelnoRen.Model;

/// <summary>
/// Collects application log and settings files into a zip archive for diagnostics
/// or remote support. Instantiable and testable: callers supply a logger, the
/// application paths, and the process to snapshot module information from.
/// </summary>
public sealed class LogCollectionService
{
    private readonly Action<string> _log;
    private readonly IApplicationPaths _appPaths;

    /// <summary>
    /// Keys are the only settings file names taken from the settings directory, matched
    /// case-insensitively. Each value lists element or attribute names whose values are blanked in
    /// a redacted copy. An empty list means the file is zipped unchanged, so only
    /// GeneralSettings.xml and HardwareSettings.xml go through redaction.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyCollection<string>> AllowedSettingsFiles =
        new Dictionary<string, IReadOnlyCollection<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["BookmarkDetectionSettings.xml"] = [],
            ["CaptureSettings.xml"] = [],
            ["DebugSettings.xml"] = [],
            ["DeviceLayoutSettings.xml"] = [],
            ["GeneralSettings.xml"] = ["ObvaNexPassword", "ObvaNexUsername", "YouTubeAccessToken", "YouTubeRefreshToken", "YouTubeEmail", "YouTubePersonName"],
            ["GuiSettings.xml"] = [],
            ["HardwareSettings.xml"] = ["Password"],
            ["LessonSettings.xml"] = [],
            ["MotionCaptureSettings.xml"] = [],
            ["NotificationSettings.xml"] = [],
            ["PrivacySettings.xml"] = [],
            ["StationCalibrationSettings.xml"] = [],
            ["StationSettings.xml"] = [],
            ["VideoCaptureSettings.xml"] = [],
            ["WindowSettings.xml"] = [],
        };

    /// <summary>
    /// Shared by all instances and changed only through Interlocked.Increment, so each temp
    /// directory name gets a distinct suffix even when two collections start in the same second.
    /// </summary>
    private static int _numLogSenderTempDirsGenerated;

    public LogCollectionService(Action<string> log, IApplicationPaths appPaths)
    {
        _log = log ?? throw new ArgumentNullException(nameof(log));
        _appPaths = appPaths ?? throw new ArgumentNullException(nameof(appPaths));
    }

    /// <summary>
    /// On success returns the two file counts, the zip size and the path actually written, which
    /// differs from destZipFile when the old file could not be deleted. On any failure inside the
    /// try it logs the exception and returns a result built from it.
    /// </summary>
    public LogCollectionResult CollectFilesIntoZip(FileInfo destZipFile, Process? applicationProcess)
    {
        ArgumentNullException.ThrowIfNull(destZipFile);

        var zipFilename = destZipFile.FullName;

        try
        {
            using var tempDir = GetLogSenderTempDir();
            // An existing zip is replaced. If deleting it throws IOException, the archive is
            // written beside it under a suffixed name instead, and a new name is generated until
            // one is unused.
            if (File.Exists(zipFilename))
            {
                _log("Destination zip already exists, deleting.");
                try
                {
                    File.Delete(zipFilename);
                }
                catch (IOException)
                {
                    // file is in use
                    var newZipFilename = GenerateFilename(zipFilename);
                    while (File.Exists(newZipFilename))
                    {
                        newZipFilename = GenerateFilename(zipFilename);
                    }
                    zipFilename = newZipFilename;
                }
            }

            ArgumentException.ThrowIfNullOrEmpty(zipFilename);
            // FileMode.Create truncates any file at this path. The zip leaves the stream open and
            // is declared after it, so on exit the archive is disposed, which writes its closing
            // records, before the stream itself is closed.
            using var fileStream = new FileStream(zipFilename, FileMode.Create);
            using var zip = new ZipArchive(fileStream, ZipArchiveMode.Create, true, Encoding.UTF8);

            _log($"Creating temp folder: {tempDir}");

            // A missing log directory aborts the whole collection through the catch below, while
            // an empty one only logs a message and adds nothing.
            if (!Directory.Exists(_appPaths.LogsDir.FullName))
            {
                throw new DirectoryNotFoundException("log files directory does not exist");
            }

            // Logs stop once the zip is over 5 MB and at least 3 files are in; see AddFilesToZip
            // for how the two limits combine.
            var numLogFilesAddedToZip =
                AddFilesToZip(zip, _appPaths, _appPaths.LogsDir, (5.Megabytes().Megabytes, 3), fileStream);

            // default leaves both limits null, so every allowed settings file is added. The temp
            // directory receives the redacted copies.
            var numSettingsFilesAddedToZip =
                AddFilesToZip(zip, _appPaths, _appPaths.SettingsDir, default, fileStream, AllowedSettingsFiles, tempDir.Directory);

            // Added here because both directory scans filter this file out, which keeps it from
            // being zipped twice when it sits in one of those directories.
            AddFileToZip(zip, _appPaths.HwReportFile.FullName, _appPaths.HwReportFile.Name);

            TryAddModulesFileToZip(applicationProcess, tempDir.Directory, zip);

            return new LogCollectionResult(true, numLogFilesAddedToZip, numSettingsFilesAddedToZip,
                GetFileSizeInMegabytes(zipFilename), null, zipFilename);
        }
        catch (Exception e)
        {
            _log(e.ToString());
            return new LogCollectionResult(e);
        }
    }

    /// <summary>
    /// Appends the seven fractional-second digits of the current time and keeps the original
    /// directory, e.g. C:\Out\logs.zip becomes C:\Out\logs.1234567.zip.
    /// </summary>
    private static string GenerateFilename(string zipFilename)
    {
        var dir = Path.GetDirectoryName(zipFilename) ?? string.Empty;
        var name = Path.GetFileNameWithoutExtension(zipFilename);
        var newName = $"{name}.{DateTime.Now:fffffff}.zip";
        return Path.Combine(dir, newName);
    }

    /// <summary>
    /// Names the directory with a timestamp to the second plus the shared counter, so the third
    /// call in a process ends in -3.
    /// </summary>
    private static TemporaryDirectory GetLogSenderTempDir()
    {
        var numTempDir = Interlocked.Increment(ref _numLogSenderTempDirsGenerated);

        return TemporaryDirectory.WithName(FilePlacementEnum.Temp, "TelnoRen", "LogSender", nameof(LogCollectionService),
            $"{DateTime.Now:yyyy-MM-dd HHmmss}-{numTempDir}");
    }

    /// <summary>
    /// Writes one line per module (path, name, file version) to modules.txt in the temp directory
    /// and zips it. A null process skips this step, and any failure is only logged so the rest of
    /// the bundle still succeeds.
    /// </summary>
    private void TryAddModulesFileToZip(Process? process, DirectoryInfo tempDir, ZipArchive zip)
    {
        if (process == null)
        {
            return;
        }

        ArgumentNullException.ThrowIfNull(tempDir);
        ArgumentNullException.ThrowIfNull(zip);

        try
        {
            var info = tempDir.GetFileInfo("modules.txt");
            var sb = new StringBuilder();
            sb.AppendLine("Modules loaded in process:");
            sb.AppendLine("---");

            foreach (ProcessModule module in process.Modules)
            {
                sb.AppendLine($"{module.FileName} {module.ModuleName} {module.FileVersionInfo.FileVersion}");
            }

            File.WriteAllText(info.FullName, sb.ToString());
            AddFileToZip(zip, info.FullName, "modules.txt");
        }
        catch (Exception e)
        {
            _log("Failed to add modules file: " + e);
        }
    }

    /// <summary>
    /// Returns 0 for a null path or a file that does not exist. Otherwise it converts the on-disk
    /// length with Humanizer, e.g. 5,242,880 bytes gives 5.0.
    /// </summary>
    private static double GetFileSizeInMegabytes(string? filePath)
    {
        if (filePath == null)
        {
            return 0;
        }

        var fi = new FileInfo(filePath);
        if (!fi.Exists)
        {
            return 0;
        }

        return fi.Length.Bytes().Megabytes;
    }

    /// <summary>
    /// Scans only the top level of directory and returns how many files were added. With
    /// allowedFiles null, every file except the hardware report is taken; otherwise only names
    /// present as keys are taken. Files that need redaction but cannot get a redacted copy are
    /// skipped and not counted.
    /// </summary>
    private int AddFilesToZip(
        ZipArchive zip,
        IApplicationPaths appPaths,
        DirectoryInfo directory,
        (double? MaxZipSizeInMegabytes, int? MaxNumFilesToProcess) threshold,
        FileStream fileStream,
        IReadOnlyDictionary<string, IReadOnlyCollection<string>>? allowedFiles = null,
        DirectoryInfo? redactionDir = null)
    {
        var files = directory
            .GetFiles("*.*", SearchOption.TopDirectoryOnly)
            .Where(f => !string.Equals(f.FullName, appPaths.HwReportFile.FullName, StringComparison.OrdinalIgnoreCase))
            .Where(f => allowedFiles is null || allowedFiles.ContainsKey(f.Name))
            .ToArray();

        var filesAddedToZip = 0;
        if (files.Length == 0)
        {
            _log("No files on " + directory.FullName + " to include on zip files.");
            return filesAddedToZip;
        }

        // Newest first, so that when the limits stop the loop, the most recent files are the ones
        // kept.
        foreach (var file in files.OrderByDescending(f => f.LastWriteTimeUtc))
        {
            if (file.Directory is null)
            {
                continue;
            }

            var sourcePath = file.FullName;
            if (allowedFiles != null
                && allowedFiles.TryGetValue(file.Name, out var redactedElements)
                && redactedElements.Count > 0)
            {
                if (redactionDir == null)
                {
                    _log("Excluded " + file.Name + " from support bundle: no directory available for a redacted copy.");
                    continue;
                }

                var redactedPath = TryWriteRedactedCopy(file, redactedElements, redactionDir);
                if (redactedPath == null)
                {
                    continue;
                }

                sourcePath = redactedPath;
            }

            filesAddedToZip++;

            // The entry path is the file's directory with the DataDir path text removed, plus the
            // file name. For example, DataDir C:\Data and file C:\Data\Logs\a.log give the entry
            // \Logs\a.log, which keeps the folder layout inside the zip.
            var relativePath = file.Directory.FullName.Replace(appPaths.DataDir.FullName, string.Empty);
            relativePath = Path.Combine(relativePath, file.Name);
            AddFileToZip(zip, sourcePath, relativePath);

            // Checked after each add, so the file that crosses a limit is still included. Stopping
            // needs both the size exceeded and the count reached. With (5, 3), a 6 MB zip after 2
            // files continues, and so does a 4 MB zip after 10 files. With both limits null, the
            // first test is always false and the loop never breaks.
            if (!ValidateMaximumZipSizeFileNotReached(fileStream, threshold)
                && ValidateLogThresholdRulesReached(threshold, filesAddedToZip))
            {
                break;
            }
        }

        return filesAddedToZip;
    }

    /// <returns>
    /// True when there is no size limit (nothing to validate) or the current zip file is not larger than the limit.
    /// False only when a limit is set and the zip file has exceeded it.
    /// </returns>
    private static bool ValidateMaximumZipSizeFileNotReached(FileStream fileStream,
        (double? MaxZipSizeInMegabytes, int? MaxNumFilesToProcess) threshold)
    {
        if (threshold.MaxZipSizeInMegabytes is null)
        {
            return true;
        }

        // Measures the zip by its path on disk rather than through the stream.
        var fileSize = GetFileSizeInMegabytes(fileStream.Name);
        return fileSize <= threshold.MaxZipSizeInMegabytes.Value;
    }

    /// <returns>
    /// True when there is no file-count limit (nothing to validate) or the number of files processed has reached it.
    /// False only when a limit is set and it has not been reached yet.
    /// </returns>
    private static bool ValidateLogThresholdRulesReached((double? MaxZipSizeInMegabytes, int? MaxNumFilesToProcess) threshold,
        int filesProcessed)
    {
        if (threshold.MaxNumFilesToProcess is null)
        {
            return true;
        }

        // MaxNumFilesToProcess is non-null here, so a limit of 3 counts as reached once
        // filesProcessed is 3 or more.
        return threshold.MaxNumFilesToProcess <= filesProcessed;
    }

    private static void AddFileToZip(ZipArchive zip, string sourceFilePath, string entryName)
    {
        // The entry name is the in-zip path. The source may be a redacted copy rather than the
        // original file.
        zip.CreateEntryFromFile(sourceFilePath, entryName, CompressionLevel.Optimal);
    }

    /// <summary>
    /// Copies an XML settings file to the redaction directory with the credential-bearing
    /// elements' attributes and text nulled out, so diagnostic bundles never carry secrets.
    /// Returns null when the file could not be read or written as redacted XML; the caller
    /// excludes the file from the bundle rather than falling back to the real copy.
    /// </summary>
    private string? TryWriteRedactedCopy(FileInfo file, IReadOnlyCollection<string> elementNames, DirectoryInfo redactionDir)
    {
        try
        {
            var document = XDocument.Load(file.FullName);
            // Element names match case-insensitively, and ToList snapshots the matches before
            // their contents change. Setting Value to empty replaces all child content, so any
            // nested elements under a matched one are removed too.
            foreach (var element in document.Descendants().Where(e => elementNames.Contains(e.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList())
            {
                foreach (var attribute in element.Attributes().ToList())
                {
                    attribute.Value = string.Empty;
                }

                element.Value = string.Empty;
            }

            // Any remaining attribute whose name matches a secret (e.g. a custom serializer
            // writing passwords as attributes rather than element text) is nulled out too.
            foreach (var attribute in document.Descendants().Attributes().Where(a => elementNames.Contains(a.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList())
            {
                attribute.Value = string.Empty;
            }

            // The copy keeps the original file name. The caller builds the zip entry name from the
            // original file, so redaction does not change the entry path.
            var redactedFile = redactionDir.GetFileInfo(file.Name);
            document.Save(redactedFile.FullName);
            return redactedFile.FullName;
        }
        catch (Exception e)
        {
            _log($"Excluded {file.Name} from support bundle: could not be redacted ({e.GetType().Name}).");
            return null;
        }
    }
}
