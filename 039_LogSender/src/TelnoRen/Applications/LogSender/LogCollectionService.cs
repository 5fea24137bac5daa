/*
 * Collects recent log files and any settings XML files, then packs them into one zip inside a new
 * random folder under the temp path, all during construction. The constructor runs the loader,
 * which filters the logs by age, count and size, zips logs and then settings, and records the
 * zip's size. Callers then read LogFiles, SettingsFiles, ZipFile and TotalSizeMB. A missing logs
 * folder or no matching log file is shown in a message box and rethrown, so no instance is
 * created. Dispose removes the zip and its folder.
 */
namespace TelnoRen.Applications.LogSender
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Ionic.Zip;
    using TelnoRen.Installation;

    /// <summary>
    /// Gathers the newest log files and the settings XML files into one zip in a fresh temp folder,
    /// all during construction; errors are shown in a message box, and loading errors are also
    /// rethrown.
    /// </summary>
    public class LogCollectionService : IDisposable
    {
        private readonly int _maxTotalSizeMB;
        /// <summary>
        /// Static, so it holds the folder made by the most recent zip across all instances, and
        /// Dispose deletes whatever it points to at that moment.
        /// </summary>
        private static DirectoryInfo _tempFolder;

        public IList<FileInfo> LogFiles { get; private set; }
        public IList<FileInfo> SettingsFiles { get; private set; }

        public double TotalSizeMB { get; private set; }

        public FileInfo ZipFile { get; private set; }

        public LogCollectionService(int maxTotalSizeMB = 20)
        {
            _maxTotalSizeMB = maxTotalSizeMB;
            LogFiles = new List<FileInfo>();

            LoadLogAndSettingsFiles();
        }

        private void LoadLogAndSettingsFiles()
        {
            try
            {
                var logsfolder = Info.ApplicationPaths.LogsPath;
                var settingsFolder = Info.ApplicationPaths.SettingsPath;

                if (!logsfolder.Exists)
                {
                    throw new DirectoryNotFoundException("log files directory does not exist");
                }

                // The wildcard matches "log.txt" itself and any name beginning with it, such as
                // "log.txt.1".
                var files = logsfolder.GetFiles("log.txt*", SearchOption.TopDirectoryOnly);
                FileInfo[] settingsFiles = null;

                // try to get settingsfiles
                try
                {
                    // A missing or unreadable settings folder only leaves settingsFiles null, and
                    // the zip is then built from logs alone.
                    settingsFiles = settingsFolder.GetFiles("*.xml");
                }
                catch (Exception) { }


                if (files == null || files.Length == 0)
                {
                    throw new FileNotFoundException("log files do not exist");
                }

                LogFiles = FilterLogFiles(files, _maxTotalSizeMB);
                SettingsFiles = settingsFiles;

                // If zipping fails, this returns null after its own message box, and TotalSizeMB
                // becomes 0 because the size helper treats null as an empty file.
                ZipFile = ZipLogAndSetttingsFiles(SettingsFiles, LogFiles, _maxTotalSizeMB);

                TotalSizeMB = GetFileSizeInMegabytes(ZipFile);

            }
            catch (Exception ex)
            {
                // Both exceptions thrown above also end here, so they are shown and then passed to
                // the caller.
                MessageBox.Show(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Converts bytes to megabytes in two steps, so 3,145,728 bytes gives 3.0. A null or
        /// non-existent file counts as 0.
        /// </summary>
        private static double GetFileSizeInMegabytes(FileInfo fi)
        {
            if (fi == null || !fi.Exists)
            {
                return 0.0;
            }

            return (fi.Length / 1024.0) / 1024.0;
        }

        private FileInfo ZipLogAndSetttingsFiles(IEnumerable<FileInfo> settingsFiles, IEnumerable<FileInfo> logFiles, int maxTotalSizeMB)
        {
            FileInfo zipFile;

            try
            {
                _tempFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

                if (!_tempFolder.Exists)
                {
                    _tempFolder.Create();
                }


                zipFile = new FileInfo(Path.Combine(_tempFolder.FullName, "sc_files.zip"));

                using (var z = new ZipFile(zipFile.FullName))
                {
                    z.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                    z.UseUnicodeAsNecessary = true;

                    // The zip is saved after each log so its real compressed size on disk can be
                    // checked. Once it passes the limit, no more logs are added, so the limit is
                    // exceeded by at most the last file. For example, with a 20 MB limit, sizes of
                    // 9, 18 and then 21 stop the loop after the third log.
                    foreach (var fi in logFiles)
                    {
                        z.AddFile(fi.FullName, "Logs");
                        z.Save();

                        double size = GetFileSizeInMegabytes(zipFile);
                        if (size > maxTotalSizeMB)
                           break;
                    }

                    // Settings files go in after the logs whatever size the zip has reached.
                    if (settingsFiles != null)
                    {
                        foreach (var fi in settingsFiles)
                        {
                            z.AddFile(fi.FullName, "Settings");
                        z.Save();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }

            return zipFile;
        }

        /// <summary>
        /// Sorts newest first and looks at only the first 10 files. It keeps those modified within
        /// 14 days, skipping older ones, and stops at the first recent file that would bring the
        /// total to the limit. For example, with a 20 MB limit and recent files of 8, 9 and 5 MB,
        /// it keeps 8 and 9 (17 MB) and stops at 5, because 22 is at least 20.
        /// </summary>
        private static List<FileInfo> FilterLogFiles(IEnumerable<FileInfo> allLogFiles, int maxTotalSizeMB)
        {
            const double maxAgeDays = 14;

            var maxAge = TimeSpan.FromDays(maxAgeDays);
            var utcNow = DateTime.UtcNow;

            var filesOrderedByWriteTime = allLogFiles.OrderByDescending(fi => fi.LastWriteTimeUtc);

            var top10Files = filesOrderedByWriteTime.Take(10);
            double totalSizeMB = 0;

            var finalList = new List<FileInfo>();

            foreach (var fi in top10Files)
            {
                if (finalList.Count >= 10)
                    break;

                var timeSinceModified = utcNow - fi.LastWriteTimeUtc;
                if (timeSinceModified < maxAge)
                {
                    double currentFileSize = GetFileSizeInMegabytes(fi);
                    if (totalSizeMB + currentFileSize >= maxTotalSizeMB)
                        break;

                    finalList.Add(fi);
                    totalSizeMB += currentFileSize;
                }
            }

            // When nothing qualified, the result falls back to the single newest file. This
            // happens, for example, when every file is older than 14 days or the newest recent
            // file alone reaches the limit.
            if (finalList.Count < 1)
            {
                return top10Files.Take(1).ToList();
            }

            return finalList;
        }

        public void Dispose()
        {
            // The zip is deleted first because DirectoryInfo.Delete() without the recursive flag
            // fails on a folder that still has content.
            ZipFile.Delete();
            _tempFolder.Delete();
        }

    }
}
