/*
 * Gathers an application's recent log files, its XML settings files and, optionally, a list of a
 * process's loaded modules into one zip file, then reports what went in. CollectFilesIntoZip
 * drives the run: it removes or sidesteps an existing destination, opens the zip, and passes it to
 * the log, settings and modules helpers in turn. FilterLogFiles first chooses log files by age and
 * count, and they are then added newest first until the saved zip passes the size limit. A static
 * counter shared by all instances keeps temp folder names distinct.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Ionic.Zlib;
using MelraLin.Utils.NetFx.Extensions;
using MelraLin.Utils.IO;
using TelnoRen.Installation.Info;

namespace LogSender
{
    public class LogCollectionService
    {
        private readonly Action<string> _log;
        private readonly IApplicationPaths _appPaths;
        private readonly double _maxZipFileSizeMb;
        /// <summary>
        /// Shared by all instances and incremented atomically, so two temp folders created in the
        /// same second still get different suffixes.
        /// </summary>
        private static int _numLogSenderTempDirsGenerated;

        /// <summary>
        /// maxZipFileSizeMb is a soft cap, because the log file that pushes the zip over it is
        /// still kept. log must not be null, and appPaths is used during collection without a
        /// check.
        /// </summary>
        public LogCollectionService(Action<string> log, IApplicationPaths appPaths, double maxZipFileSizeMb = 1)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _appPaths = appPaths;
            _maxZipFileSizeMb = maxZipFileSizeMb;
        }

        /// <summary>
        /// Only a null destination throws. Every other failure, including a missing logs directory,
        /// is logged and returned as a failed result. The returned path can differ from destZipFile
        /// when the existing file could not be deleted.
        /// </summary>
        public LogCollectionResult CollectFilesIntoZip(FileInfo destZipFile, Process applicationProcess = null)
        {
            if (destZipFile == null)
            {
                throw new ArgumentNullException(nameof(destZipFile));
            }

            var logCollectionZipFilePath = destZipFile.FullName;
            try
            {                
                var appPaths = _appPaths;
                {
                    using (var tempDir = GetLogSenderTempDir())
                    {
                        if (File.Exists(logCollectionZipFilePath))
                        {
                            _log("Destination zip already exists, deleting.");
                            // If deleting the old zip fails with an IOException, new names are
                            // generated until one is unused. Any other exception falls through to
                            // the outer catch.
                            try
                            {
                                File.Delete(logCollectionZipFilePath);
                            }
                            catch (IOException)
                            {
                                var newFilename = GenerateFilename(logCollectionZipFilePath);
                                while (File.Exists(newFilename))
                                {
                                    newFilename = GenerateFilename(logCollectionZipFilePath);
                                }

                                logCollectionZipFilePath = newFilename;
                            }
                        }

                        using (var zip = new ZipFile(logCollectionZipFilePath))
                        {
                            zip.CompressionLevel = CompressionLevel.BestCompression;
                            // Entry names that the default zip encoding cannot represent are
                            // stored in UTF-8.
                            zip.AlternateEncoding = Encoding.GetEncoding("UTF-8");
                            zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                            _log($"Creating temp folder: {tempDir}");
                            var logsDir = appPaths.LogsDir;
                            var settingsDir = appPaths.SettingsDir;

                            if (!Directory.Exists(logsDir.FullName))
                            {
                                throw new DirectoryNotFoundException("log files directory does not exist");
                            }

                            // Only these three name patterns are picked up, and only in the
                            // top-level logs folder. The trailing * also matches rotated copies
                            // such as log.txt.1.
                            var logFilesToAdd = GetLogFiles(logsDir, "log.txt*", "log_error.txt*", "log_nh.txt*").ToList();
                            var settingsFilesToAdd = settingsDir.GetFiles("*.xml");

                            var logFilesAddedToZip = AddLogFilesToZip(zip, logFilesToAdd, _maxZipFileSizeMb);
                            AddSettingFilesToZip(settingsFilesToAdd, zip);
                            TryAddModulesFileToZip(applicationProcess, tempDir.Directory, zip);

                            // This final save writes the modules entry, which
                            // TryAddModulesFileToZip adds without saving.
                            zip.Save();

                            return new LogCollectionResult(
                                success: true,
                                logFileCount: logFilesAddedToZip.Count,
                                settingsFileCount: settingsFilesToAdd.Length,
                                totalSizeMb: GetFileSizeInMegabytes(zip.Name),
                                e: null,
                                logCollectionFile: logCollectionZipFilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log(ex.ToString());
                return new LogCollectionResult(ex);
            }
        }

        private static string GenerateFilename(string zipFilename)
        {
            // Appends the current seven-digit fraction of a second, so out.zip becomes, for
            // example, out.zip.4821937.zip. The caller loops until the name is free.
            return zipFilename + $".{DateTime.Now:fffffff}.zip";
        }

        private static TemporaryDirectory GetLogSenderTempDir()
        {
            var tempIndex = Interlocked.Increment(ref _numLogSenderTempDirsGenerated);
            return TemporaryDirectory.WithName(
                FilePlacementEnum.SystemTempFolder, 
                "TelnoRen",
                "LogSender",
                "LogCollectionService",
                $"{DateTime.Now:yyyy-MM-dd HHmmss}-{tempIndex}");                
        }

        /// <summary>
        /// A null process means no module list is wanted, so it is skipped silently. Any failure
        /// while reading modules or writing the file is only logged, so collection still succeeds.
        /// </summary>
        private void TryAddModulesFileToZip(Process process, DirectoryInfo tempDir, ZipFile zip)
        {
            if (process == null)
            {
                return;
            }
            if (tempDir == null)
            {
                throw new ArgumentNullException(nameof(tempDir));
            }

            if (zip == null)
            {
                throw new ArgumentNullException(nameof(zip));
            }

            try
            {
                var modulesFile = tempDir.GetFileInfo("modules.txt");
                var modulesBuilder = new StringBuilder();
                modulesBuilder.AppendLine("Modules loaded in process:");
                modulesBuilder.AppendLine("---");
                foreach (ProcessModule module in process.Modules)
                {
                    // Each line holds a module's path, its name and its file version. The file
                    // goes into the zip root, and the caller's final save writes it.
                    modulesBuilder.AppendLine(module.FileName + " " + module.ModuleName + " " + module.FileVersionInfo.FileVersion);
                }

                File.WriteAllText(modulesFile.FullName, modulesBuilder.ToString());
                zip.AddFile(modulesFile.FullName, "");
            }
            catch (Exception ex)
            {
                _log("Failed to add modules file: " + ex);
            }
        }

        private IEnumerable<FileInfo> GetLogFiles(DirectoryInfo logsDir, params string[] filePatterns)
        {
            return FilterLogFiles(filePatterns.SelectMany(filePattern => logsDir.GetFiles(filePattern, SearchOption.TopDirectoryOnly)));
        }

        private static double GetFileSizeInMegabytes(string filePath)
        {
            if (filePath == null)
            {
                return 0;
            }
            var file = new FileInfo(filePath);
            if (!file.Exists)
            {
                return 0;
            }
            // Converts bytes to binary megabytes, so 1,572,864 bytes gives 1.5. A null path or a
            // missing file gives 0.
            return file.Length / 1024.0 / 1024.0;
        }

        /// <summary>
        /// Files go in newest first, and the zip is saved after each one so that its size on disk
        /// can be checked. For example, with a 1 MB limit, if the zip is 0.6 MB after the first
        /// file and 1.3 MB after the second, both files are returned and the rest are skipped.
        /// </summary>
        private IList<FileInfo> AddLogFilesToZip(ZipFile zip, ICollection<FileInfo> logFiles, double maxZipSizeMb)
        {
            var result = new List<FileInfo>();

            if (!logFiles.Any())
            {
                _log("No log files to add.");
                return result;
            }

            foreach (var file in logFiles.OrderByDescending(f => f.LastWriteTimeUtc))
            {                
                zip.AddFile(file.FullName, "Logs");
                zip.Save();
                result.Add(file);                
                if (GetFileSizeInMegabytes(zip.Name) > maxZipSizeMb)
                {
                    // don't add any more files if zip exceeds size limit
                    break;
                }
            }
            return result;
        }

        private static void AddSettingFilesToZip(IEnumerable<FileInfo> settingsFiles, ZipFile zip)
        {
            foreach (var file in settingsFiles)
            {                
                // Every settings file is added with no size limit, so the reported settings count
                // is the full input count.
                zip.AddFile(file.FullName, "Settings");
            }
            zip.Save();
        }

        /// <summary>
        /// From a set of log files, sorted by descending last write time, select as many
        /// as fit within the age and count limits.  (Will include at least <paramref name="minLogFiles"/> 
        /// when it can.)
        /// </summary>
        private static IEnumerable<FileInfo> FilterLogFiles(
            IEnumerable<FileInfo> allLogFiles,
            int maxLogFiles = 1000,
            int minLogFiles = 1,
            int maxAgeDays = 14)
        {
            var maxAge = TimeSpan.FromDays(maxAgeDays);
            var now = DateTime.UtcNow;
            // Files are sorted newest first and capped at maxLogFiles before any age check.
            var pickedFiles = new List<FileInfo>(allLogFiles
                .OrderByDescending(fi => fi.LastWriteTimeUtc)
                .Take(maxLogFiles)
                .ToList());

            var filteredByAge = new List<FileInfo>();
            foreach (var file in pickedFiles)
            {
                if (filteredByAge.Count >= maxLogFiles)
                {
                    break;
                }

                if (now - file.LastWriteTimeUtc < maxAge)
                {
                    filteredByAge.Add(file);
                }
            }

            // When too few files are recent enough, the newest minLogFiles are returned whatever
            // their age. For example, if every file is a month old, the single newest one is still
            // sent. An empty input returns an empty list.
            if (filteredByAge.Count < minLogFiles)
            {
                return pickedFiles.Take(minLogFiles).ToList();
            }

            return filteredByAge;
        }
    }
}
