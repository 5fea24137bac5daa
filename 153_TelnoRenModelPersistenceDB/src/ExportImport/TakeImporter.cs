/*
 * Turns exported takes back into Take objects. ImportTakeV1 unpacks a zip archive into a temporary
 * folder and reads its data.xml. It then passes each XML section to a dedicated importer that
 * fills either the HardwareData instance or the Take itself. Referenced data, video and thumbnail
 * files are moved into the student's session folder, or into the shared import folder when no
 * student is known. ImportVideoClipAsTake instead wraps one existing video file as a new take.
 * Both entry points finish by cancelling pending deletions for the destination folder and for
 * every file the take now references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Installation.Info;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Services.Logging;
using Ionic.Zip;
using TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor;
using TelnoRen.Model.Persistence.DB.Helpers;
using TelnoRen.DALRETIX.Common.Collect;
using TelnoRen.Video.Interfaces;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Model.Persistence.DB.ExportImport
{
    /// <summary>
    /// Static helpers with no instance state; the only shared value is the fixed culture used by
    /// most numeric and date parses below.
    /// </summary>
    public static class TakeImporter
    {
        private static readonly CultureInfo CultureInfo = new CultureInfo("en-US");

        /// <summary>
        /// Builds a take around a single video file. The motion plate version comes from the
        /// current program settings, not from any file. The video is copied into the destination
        /// folder, and a thumbnail is created for it. A null session is replaced by a new one and
        /// the student is always assigned to it, so a null student sends the file to the shared
        /// import folder. Failures in the copy and thumbnail block are logged, and the take is
        /// still returned.
        /// </summary>
        public static ITake ImportVideoClipAsTake(string videoClipFilepath, TakeTypeEnum takeType, IStudent student, ISession session)
        {
            if (session == null)
            {
                session = new Session();
            }
            // Assigned before the destination folder is chosen, because that choice depends on
            // Session.Student.
            session.Student = student;
#pragma warning disable 612
            int mpVersion = SettingsModel.Instance.Hardware.MotionPlateVersion;
#pragma warning restore 612
            // Only the motion plate version is supplied; the three other constructor arguments are
            // null.
            var hardwareData = new HardwareData(mpVersion, null, null, null);
            var videoClip = new VideoClip();
            // The clip is attached first and filled in afterwards; every later step mutates this
            // same instance.
            hardwareData.Video.Add(videoClip);
            var take = new Take(hardwareData) { Session = session};
            // A known student gives the per-student session folder, which
            // GetAndCreateStudentSessionFolder also creates; otherwise the shared import folder is
            // used. Session is never null at this point, so only the student decides.
            string destinationFolder = 
                (take.Session != null && take.Session.Student != null)
                    ? FileStorage.FileStorage.GetAndCreateStudentSessionFolder(take.Session.Student, take.Session)
                    : ApplicationPaths.ImportPath.FullName;
            var srcFileInfo = new FileInfo(videoClipFilepath);
            // The clip's name is the source file name including its extension, e.g. 'swing.avi'.
            videoClip.Name = srcFileInfo.Name;

            try
            {
                // Seeded from the current tick count cast to int; only used to build a suffix when
                // the target name is already taken.
                var rand = new Random((int)DateTime.Now.Ticks);
                string sourcePath = videoClipFilepath;
                if (!File.Exists(sourcePath))
                {
                    throw new Exception("Could not find videoclip video file to move.");
                }
                string destPath = Path.Combine(destinationFolder, srcFileInfo.Name);
                if (File.Exists(destPath))
                {
                    // Example: if 'swing.avi' already exists, the new name becomes
                    // 'swing_4821.avi', using a random suffix from 0 to 9999. The suffixed name is
                    // not checked again.
                    var ex = rand.Next(10000);
                    destPath = Path.Combine(destinationFolder, string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(destPath), ex, Path.GetExtension(destPath)));
                }
                try
                {
                    // Copy without overwrite, so the source file stays in place, and an existing
                    // file at destPath makes this throw.
                    File.Copy(sourcePath, destPath);
                }
                catch (Exception ex)
                {
                    // A failed copy is only logged. Execution continues, so VideoFilePath is still
                    // set to destPath and the thumbnail step still runs.
                    Log.Model.Error(
                        "TakeImporter.ImportVideoClipAsTake: failed to move videoclip video file from temp folder to session folder: " + ex);
                }
                videoClip.VideoFilePath = destPath;
                // Runs after VideoFilePath is assigned, so the clip passed in already carries its
                // new location; the thumbnail name ends in .jpg.
                ThumbnailHelper.UpdateVideoClipThumbnail(videoClip, videoClip.GetDefaultThumbnailFileName(".jpg"));
            }
            catch (Exception ex)
            {
                // Also catches the exception thrown above for a missing source file. A nonexistent
                // input file therefore still yields a take, but one whose clip has no
                // VideoFilePath.
                Log.Model.Error(
                    "TakeImporter.ImportVideoClipAsTake: import of videoclip video file failed: " + ex);
            }
            // Set outside the try, so the requested take type is applied even when the file step
            // failed.
            take.TakeType = takeType;

            // Runs last, so the paths it unmarks are the ones now stored on the clip; null or
            // empty paths are skipped there.
            RemoveConflictingPendingDeletions(new DirectoryInfo(destinationFolder), hardwareData);

            return take;
        }

        /// <summary>
        /// Imports a take exported as a zip archive, in a fixed order. First the archive is fully
        /// extracted. Next data.xml is validated (root Take node, exporter version, Data node)
        /// before anything is built. Then the session and hardware data are created, and take-level
        /// values are read. Last, the file-backed sections move their files out of the temp folder
        /// before it is deleted. A corrupt archive raises TakeImportException to the caller; any
        /// later failure is logged and the method returns null.
        /// </summary>
        public static Take ImportTakeV1(string filePath, TelnoRenRepository repository)
        {
            Log.Model.Info("TakeImporter.ImportTakeV1(): Starting import of " + filePath);
            var rand = new Random((int)DateTime.Now.Ticks);
            // Temp folder under the system temp path, with a random number from 100 to 9999
            // appended directly to the name without a separator.
            string tempFolderName = Path.GetTempPath() + "TelnoRen_temp_import" + rand.Next(100, 10000);

            try
            {
                if (Directory.Exists(tempFolderName))
                {
                    //in case it is leftover from an earlier temporary import folder destinated for deletion, delete it first
                    Directory.Delete(tempFolderName, true);
                }
                // The ZipFile is disposed once extraction is done; from here on only the extracted
                // copy is read.
                using(var takeInZipFile = ZipFile.Read(filePath))
                {
                    takeInZipFile.UseUnicodeAsNecessary = true;
                    // Files already present in the target folder are overwritten without
                    // prompting.
                    takeInZipFile.ExtractAll(tempFolderName, ExtractExistingFileAction.OverwriteSilently);
                } 
            }
            catch (ZipException ex)
            {
                Log.Model.Error("Error importing take (" + Path.GetFileName(filePath) + "): " + ex);
                // Only ZipException is turned into a TakeImportException for the caller; other
                // extraction errors leave this method unchanged.
                throw new TakeImportException(String.Format("The file '{0}' may be corrupt. This take will not be imported.", Path.GetFileName(filePath)), ex);
            }

            try
            {                
                #region load take-data
                var doc = new XmlDocument();
                // With no resolver set, external DTDs and entities referenced by data.xml are not
                // fetched while loading.
                doc.XmlResolver = null;
                // data.xml must sit at the root of the extracted folder; if it is missing, Load
                // throws and the handler at the end returns null.
                doc.Load(tempFolderName + "\\data.xml");

                // Selecting 'Take' from the document matches only the root element, so the file
                // must have Take as its root.
                XmlNode takeNode = doc.SelectSingleNode("Take");
                if (takeNode == null)
                {
                    throw new XmlException("Missing XML node: Take");
                }
                XmlNode exportVersionNode = takeNode.SelectSingleNode("ExporterVersion");
                // A missing or non-numeric ExporterVersion is treated as 7, the highest supported
                // value. For example, '5' gives 5, while 'abc' gives 7.
                int exportVersion = ValueAsIntWithFallback(exportVersionNode, 7);
                const int lastKnownVersion = 7;//update this to highest known version when implementing support for other take data-versions
                // Versions above the supported maximum are refused. The TakeImportException thrown
                // here is caught by this method's own handler at the end, so the caller receives
                // null rather than the exception.
                if (exportVersion > lastKnownVersion)
                {
                    Log.Model.WarnFormat("User tried to open a take of export version {0}, but the current implementation only supports up to version {1}. The take will not be imported.", exportVersion, lastKnownVersion);
                    throw new TakeImportException("A newer version of TelnoRen is required to open this take. Please visit www.telnoren.example to obtain the latest version.");
                }
                XmlNode dataNode = takeNode.SelectSingleNode("Data");
                if (dataNode == null)
                {
                    throw new XmlException("Missing XML node: Take.Data");
                }
                // GetSession does not return null; if the Session or StudentData node is missing,
                // it returns an empty Session with no student.
                Session session = GetSession(takeNode);
                // At this point the hardware data only carries the motion plate version; each
                // importer below fills one more part of it.
                HardwareData hardwareData = CreateImportHardwareData(dataNode);
                var take = new Take(hardwareData) { Session = session };

                // Same folder rule as for single video clips: a known student gives the session
                // folder, otherwise the shared import folder is used.
                string destinationFolder = 
                    (session != null && session.Student != null)
                        ? FileStorage.FileStorage.GetAndCreateStudentSessionFolder(session.Student, session)
                        : ApplicationPaths.ImportPath.FullName;
                var destDirInfo = new DirectoryInfo(destinationFolder);

                // Take-level values (date, rating, comment, club) are read from the Take node, and
                // each importer logs and swallows its own errors.
                ImportDateValue(takeNode, take);

                ImportRatingValue(takeNode, take);

                ImportCommentValue(takeNode, take);

                ImportClubValue(takeNode, take, repository);

                // The force plate, pressure and video importers may move files out of the temp
                // folder into the destination folder, so they must run before the temp folder is
                // deleted below.
                ImportForcePlateData(dataNode, tempFolderName, hardwareData, destDirInfo);

                ImportPressureData(dataNode, tempFolderName, hardwareData, destDirInfo);

                // The exporter version is passed on because one device type's older exports need a
                // landing-time correction during parsing.
                ImportLaunchMonitorData(dataNode, hardwareData, exportVersion);

                ImportPhaseValue(dataNode, take);

                ImportVideoClips(dataNode, hardwareData, tempFolderName, destDirInfo);
                #endregion

                // Reached only when every step above returned normally; any extracted file the
                // importers did not move is discarded together with the folder.
                if (Directory.Exists(tempFolderName))
                {
                    Directory.Delete(tempFolderName, true);
                }

                // Called after all files have been placed, so every path now held by the hardware
                // data is covered.
                RemoveConflictingPendingDeletions(destDirInfo, hardwareData);

                return take;
            }
            catch (Exception ex)
            {
                Log.Model.Error("Error importing take (" + Path.GetFileName(filePath) + "): " + ex);
                return null;
            }
        }

        /// <summary>
        /// Parses the node text as an integer using the shared culture, and returns the fallback
        /// for a null node or unparseable text. For example, ' 6 ' gives 6 because the Integer
        /// style allows surrounding whitespace, while '6.0' gives the fallback.
        /// </summary>
        private static int ValueAsIntWithFallback(XmlNode node, int fallbackValue)
        {
            if (node == null)
            {
                return fallbackValue;
            }
            int intVal;
            if (!int.TryParse(node.InnerText, NumberStyles.Integer, CultureInfo, out intVal))
            {
                return fallbackValue;
            }
            return intVal;
        }

        /// <summary>
        /// Builds the hardware container from the motion plate version alone; GetMotionPlateVersion
        /// catches its own errors, so bad XML here gives the fallback version rather than an
        /// exception.
        /// </summary>
        private static HardwareData CreateImportHardwareData(XmlNode dataNode)
        {
            //load technology-versions used in take
            int mpVersion = GetMotionPlateVersion(dataNode);
            var hardwareData = new HardwareData(mpVersion);
            return hardwareData;
        }

        /// <summary>
        /// Builds the session from the Session and StudentData nodes, which are siblings under the
        /// Take node. Both nodes must be present; otherwise an empty Session is returned with a
        /// warning. DateTicks is optional and holds a DateTime tick count.
        /// </summary>
        private static Session GetSession(XmlNode takeNode)
        {
            XmlNode sessionNode = takeNode.SelectSingleNode("Session");
            XmlNode studentDataNode = takeNode.SelectSingleNode("StudentData");
            var session = new Session();
            if (sessionNode == null)
            {
                Log.Model.Warn("TakeImporter.ImportDateValue: No Session in take node, using empty session");
                return session;
            }
            if (studentDataNode == null)
            {
                Log.Model.Warn("TakeImporter.ImportDateValue: No StudentData in take node, using empty session");
                return session;
            }
            XmlNode nameNode = sessionNode.SelectSingleNode("Name");
            // Once a Session node exists, its Name child is required. Without it, nameNode is null
            // and this line throws up to ImportTakeV1, whose handler then returns null.
            session.Name = nameNode.InnerText;

            XmlNode dateNode = sessionNode.SelectSingleNode("DateTicks");
            if (dateNode != null)
            {
                session.Date = convertDateTimeFromString(dateNode.InnerText);
            }

            // ParseStudentData does not throw; on bad data it returns a placeholder student.
            session.Student = ParseStudentData(studentDataNode);
            return session;
        }

        /// <summary>
        /// Reads Date as a DateTime tick count. A missing node leaves the take's date untouched,
        /// and unparseable text is logged.
        /// </summary>
        private static void ImportDateValue(XmlNode takeNode, Take take)
        {
            try
            {
                XmlNode dateNode = takeNode.SelectSingleNode("Date");
                if (dateNode == null)
                {
                    Log.Model.Warn("TakeImporter.ImportDateValue: No Date in take node");
                    return;
                }
                take.Date = convertDateTimeFromString(dateNode.InnerText);
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportDataValue: Failed to get take data value: " + ex);
            }
        }

        /// <summary>
        /// A missing LaunchMonitordata node is treated as normal and logged at info level. The node
        /// name has a lower-case 'd', and XPath matching is case-sensitive, so the export must
        /// match it exactly.
        /// </summary>
        private static void ImportLaunchMonitorData(XmlNode dataNode, HardwareData hwData, int takeExportVersion)
        {
            try
            {
                XmlNode launchNode = dataNode.SelectSingleNode("LaunchMonitordata");
                if (launchNode == null)
                {
                    Log.Model.Info("TakeImporter.ImportLaunchMonitorData: No LaunchMonitordata in data node");
                    return;
                }
                // ParseLaunchMonitorData catches its own section errors, so a partly broken
                // section still produces an object here.
                hwData.LaunchMonitor = ParseLaunchMonitorData(launchNode, takeExportVersion);
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportLaunchMonitorData: Failed to get launch monitor data: " + ex);
            }
        }

        /// <summary>
        /// Imports stance (pressure) data in one of two forms. The first is a StanceDataFilePath
        /// child naming a file inside the extracted archive, which is moved to the destination
        /// folder. The second is inline StanceSample nodes, which are parsed into memory. In either
        /// case, a default filter is applied when none is set, the data is saved, and file data is
        /// then released from memory.
        /// </summary>
        private static void ImportPressureData(XmlNode dataNode, string tempFolderPath, HardwareData hwData, DirectoryInfo destinationFolder)
        {
            try
            {
                XmlNode sampleNode = dataNode.SelectSingleNode("StanceData");
                if (sampleNode == null)
                {
                    Log.Model.Warn("TakeImporter.ImportPressureData: No StanceData(pressure data) in data node");
                    return;
                }
                XmlNode filePathNode = sampleNode.SelectSingleNode("StanceDataFilePath");
                bool saveMode = false;
                if (filePathNode != null)
                {
                    //we have xml-data moved to file
                    string sourceFileName = filePathNode.InnerText;
                    // A name that resolves outside the temp folder gives null, which leaves
                    // PressureDataFilePath null.
                    string sourceFile = GetPathInsideFolder(tempFolderPath, sourceFileName);
                    // The moved file keeps its name unless that name clashes in the destination; a
                    // failed move also yields null.
                    hwData.PressureDataFilePath = sourceFile != null
                        ? MoveImportFileFromTempToSessionFolder(sourceFile, destinationFolder.FullName)
                        : null;
                }
                else
                {
                    // Inline samples are parsed against the take's motion plate version, which
                    // supplies the default cell spacing.
                    hwData.PressurePad = ParsePressurePadData(sampleNode, hwData.MotionPlateVersion);
                    saveMode = true;//we need to save the data here, 'cause we loaded from xml-file
                }
                //Make sure the Default PressurePad filter matches take's MP-version
                if (hwData.PressurePad != null || hwData.PressureDataFilePath != null)
                {
                    if (!HasPPFilterSettings(hwData))
                    {
                        SetDefaultPPFilterSettings(hwData);
                        saveMode = true;
                    }

                    // saveSettingsOnly is true when the data was parsed from XML or defaults were
                    // just applied, and false when an existing file was moved in unchanged with
                    // its filter already set.
                    hwData.SavePressureDataToFile(saveSettingsOnly: saveMode);
                    // Called after saving, so the imported samples do not stay in memory.
                    hwData.UnloadFileDataFromMemory();
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportPressureData: Failed to import StanceData(pressure data): " + ex);
            }
        }

        /// <summary>
        /// Any filter type other than None counts as a complete setting; the filter parameters are
        /// not inspected.
        /// </summary>
        private static bool HasPPFilterSettings(HardwareData hwData)
        {
            //just check if we are specifying a filter, we will asume that when there is -> we have all that is necessary..
            return hwData.PressurePad.FilterType != PressureDataFilterType.None;
        }

        /// <summary>
        /// Applies the default pressure pad filter of the take's own motion plate version, not of
        /// the currently configured hardware. The default filter type comes back as an int and is
        /// cast to PressureDataFilterType.
        /// </summary>
        private static void SetDefaultPPFilterSettings(HardwareData hwData)
        {
            Log.Model.Info("TakeImporter.SetDefaultPPFilterSettings(): Pressure pad filter settings missing, setting default.");
            MotionPlateVersion mpVersion = MotionPlateSpecifications.GetFromVersionNumber(hwData.MotionPlateVersion);
            int filterTypeInt;
            double[] filterParams;
            mpVersion.PressurePad.GetDefaultFilterSettings(out filterTypeInt, out filterParams);
            hwData.PressurePad.FilterType = (PressureDataFilterType)filterTypeInt;
            hwData.PressurePad.FilterParameters = filterParams;
            LogDefaultPressurePadFilterInfo(filterTypeInt, filterParams, hwData.MotionPlateVersion);
        }

        /// <summary>
        /// Writes the applied filter to the log. For example, params {0.5, 2} first build '0.5,2,'
        /// and become '0.5,2' once the trailing comma is removed. Null params log 'none', and an
        /// empty array logs an empty list. The values are formatted with the current thread
        /// culture, not the shared one.
        /// </summary>
        private static void LogDefaultPressurePadFilterInfo(int filterType, double[] filterParams, int mpVersion)
        {
            //Log setting of default filter
            var sb = new StringBuilder();
            if (filterParams == null)
            {
                sb.Append("none");
            }
            else
            {
                foreach (double p in filterParams)
                {
                    double val = p;
                    sb.Append(val + ",");
                }
            }
            if (sb.Length > 0)
            {
                // The replace is limited to the final character, so it only strips a trailing
                // comma; for 'none' that character is 'e' and nothing changes.
                sb.Replace(",", "", sb.Length - 1, 1);//remove last comma
            }
            Log.Model.InfoFormat("TakeImporter.LogNewPressurePadFilterInfo(): Setting filter settings: Take MP={2} filter={0} with params ({1}).", filterType, sb, mpVersion);
        }

        /// <summary>
        /// Clears pending-deletion marks that would otherwise remove freshly imported files, for
        /// example when a take whose files were queued for deletion is imported again under the
        /// same names. The folder is unmarked first. Then each non-empty path on the hardware data
        /// is unmarked: the force plate file, the pressure file, and each clip's video and
        /// thumbnail. The unmark calls are started here and not awaited.
        /// </summary>
        private static void RemoveConflictingPendingDeletions(DirectoryInfo sessionFolder, HardwareData hwData)
        {
            //unmark folder for deletion, since we expect to have file(s) there now
            FileDeleteHelper.UnmarkDirectoryForDeletionAsync(sessionFolder);

            //...and the filenames of take we are re-importing, may still be pending delete, we do not want that
            if (!string.IsNullOrEmpty(hwData.ForcePlateDataFilePath))
            {
                FileDeleteHelper.UnmarkFileForDeletionAsync(new FileInfo(hwData.ForcePlateDataFilePath));
            }
            if (!string.IsNullOrEmpty(hwData.PressureDataFilePath))
            {
                FileDeleteHelper.UnmarkFileForDeletionAsync(new FileInfo(hwData.PressureDataFilePath));
            }
            foreach (IVideoClip videoClip in hwData.Video)
            {
                if (!string.IsNullOrEmpty(videoClip.VideoFilePath))
                {
                    FileDeleteHelper.UnmarkFileForDeletionAsync(new FileInfo(videoClip.VideoFilePath));
                }
                if (!string.IsNullOrEmpty(videoClip.ThumbnailFilePath))
                {
                    FileDeleteHelper.UnmarkFileForDeletionAsync(new FileInfo(videoClip.ThumbnailFilePath));
                }
            }
        }

        /// <summary>
        /// Imports force plate data, either as a ForcePlateDataPath file moved out of the temp
        /// folder or as inline channel data parsed from XML. If ForcePlate is set afterwards, it is
        /// saved and then unloaded from memory. Errors are logged and leave the rest of the take
        /// untouched.
        /// </summary>
        private static void ImportForcePlateData(XmlNode dataNode, string tempFolderPath, HardwareData hwData, DirectoryInfo destinationFolder)
        {
            try
            {
                XmlNode forcePlateNode = dataNode.SelectSingleNode("ForcePlateData");
                if (forcePlateNode == null)
                {
                    Log.Model.Warn("TakeImporter.ImportForcePlateData: No ForcePlateData in data node");
                    return;
                }
                bool saveMode = false;
                // The presence of ForcePlateDataPath selects the file form; its absence means the
                // channel data is inline.
                if (forcePlateNode.SelectSingleNode("ForcePlateDataPath") != null)
                {
                    string sourceFileName = forcePlateNode.SelectSingleNode("ForcePlateDataPath").InnerText;
                    string sourceFile = GetPathInsideFolder(tempFolderPath, sourceFileName);
                    hwData.ForcePlateDataFilePath = sourceFile != null
                        ? MoveImportFileFromTempToSessionFolder(sourceFile, destinationFolder.FullName)
                        : null;
                }
                else
                {
                    hwData.ForcePlate = ParseForcePlateData(forcePlateNode);
                    saveMode = true;//we need to save the data here, 'cause we loaded from xml-file
                }
                // Saving and unloading only happen when ForcePlate is non-null after either
                // branch.
                if (hwData.ForcePlate != null)
                {
                    // saveSettingsOnly is true for inline data and false when the file was moved
                    // in as is.
                    hwData.SaveForcePlateDataToFile(saveSettingsOnly: saveMode);
                    hwData.UnloadFileDataFromMemory();
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportForcePlateData: Failed to get forceplate data: " + ex);
            }
        }

        /// <summary>
        /// Resolves a path from the archive against the extraction folder and returns the absolute
        /// path only if it lies inside that folder; otherwise it logs and returns null. Example:
        /// folder 'C:\t\imp' with 'v\a.avi' gives 'C:\t\imp\v\a.avi', while '..\a.avi' resolves to
        /// 'C:\t\a.avi' and returns null. The trailing separator stops the sibling folder
        /// 'C:\t\imp2' from passing the check. Case is ignored, and a null relative path throws.
        /// </summary>
        private static string GetPathInsideFolder(string folderPath, string relativeFilePath)
        {
            string fullPath = Path.GetFullPath(Path.Combine(folderPath, relativeFilePath));
            string fullFolderPath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(fullFolderPath, StringComparison.OrdinalIgnoreCase))
            {
                Log.Model.Warn("TakeImporter.GetPathInsideFolder(): Ignoring file outside the import folder: " + relativeFilePath);
                return null;
            }
            return fullPath;
        }

        /// <summary>
        /// Moves one extracted file into the session folder and returns its new full path, or null
        /// when the source is missing or the move fails. overrideNewFileName replaces the target
        /// name; thumbnails use it. On a name clash, a random number from 0 to 9999 is appended
        /// before the extension without a separator, so 'fp.bin' becomes e.g. 'fp4821.bin'.
        /// </summary>
        private static string MoveImportFileFromTempToSessionFolder(string sourceDataFullFilePath, string sessionFolderPath, string overrideNewFileName = null)
        {
            string sourceDataFileName = new FileInfo(sourceDataFullFilePath).Name;
            var rand = new Random((int) DateTime.Now.Ticks);
            try
            {
                if (!File.Exists(sourceDataFullFilePath))
                {
                    Log.Model.Warn("Could not find file to move: " + sourceDataFullFilePath);
                    return null;
                }
                string destinationDataFileName = overrideNewFileName ?? sourceDataFileName;
                //path should point to static folder and a unique filename:
                string destinationDataFullPath = Path.Combine(sessionFolderPath, destinationDataFileName);
                if (File.Exists(destinationDataFullPath))
                {
                    //..make it unique before moving:
                    destinationDataFileName = Path.GetFileNameWithoutExtension(destinationDataFileName) + rand.Next(10000) + Path.GetExtension(destinationDataFileName);
                }
                // Rebuilds the possibly renamed path; the suffixed name is not checked for a clash
                // before this point.
                destinationDataFullPath = Path.Combine(sessionFolderPath, destinationDataFileName);
                try
                {
                    // If a file still exists at the final path it is deleted, because File.Move
                    // does not overwrite.
                    try
                    {
                        //attempt to delete in case it (still) exists:
                        if (File.Exists(destinationDataFullPath))
                        {
                            File.Delete(destinationDataFullPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        //could not delete, ignore:
                        Log.Model.Error("TakeImporter.MoveImportFileFromTempToSessionFolder(): File existed, but could not delete it. Ignoring it.\n" + ex);
                        // If that existing file cannot be deleted, its path is returned and the
                        // source stays in the temp folder, so the take refers to the file that was
                        // already there.
                        return destinationDataFullPath;
                    }
                    // Move rather than copy, because the temp folder is deleted after a successful
                    // import.
                    File.Move(sourceDataFullFilePath, destinationDataFullPath);
                    return destinationDataFullPath;
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TakeImporter.ImportForcePlateData: failed to move data file from temp folder to session folder: " + ex);
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportForcePlateData: import of data file failed: " + ex);
            }
            return null;
        }

        /// <summary>
        /// Reads MotionPlateVersion from the Data node. A missing, non-numeric or out-of-range
        /// value gives MotionPlateSpecifications.FallbackVersionNumber. For example, a version
        /// above NewestVersionNumber is logged as an error and replaced. The method does not throw.
        /// </summary>
        private static int GetMotionPlateVersion(XmlNode dataNode)
        {
            try
            {
                XmlNode versionNode = dataNode.SelectSingleNode("MotionPlateVersion");
                if (versionNode == null)
                {
                    Log.Model.Warn("TakeImporter.GetMotionPlateVersion: No MotionPlateVersion in data node, using fallback version");
                    return MotionPlateSpecifications.FallbackVersionNumber;
                }
                // Convert.ToInt32 uses the current culture here; non-numeric text throws and ends
                // up in the fallback handler below.
                int version = Convert.ToInt32(versionNode.InnerText);
                if (version < MotionPlateSpecifications.OldestVersionNumber || version > MotionPlateSpecifications.NewestVersionNumber)
                {
                    Log.Model.ErrorFormat("TakeImporter.GetMotionPlateVersion: Take had motion plate version {0}, but this is not supported in this TelnoRen version. Using fall back version.", version);
                    version = MotionPlateSpecifications.FallbackVersionNumber;
                }
                return version;
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.GetMotionPlateVersion: Failed to import motion plate version. Using fall back version.\n" + ex);
                return MotionPlateSpecifications.FallbackVersionNumber;
            }
        }

        /// <summary>
        /// Looks up an existing club by type and name through the repository rather than creating a
        /// new one. Type is parsed ignoring case. A missing Type or Name child, or an unknown type,
        /// throws and is logged. Without a repository the club is skipped.
        /// </summary>
        private static void ImportClubValue(XmlNode takeNode, Take take, TelnoRenRepository repository)
        {
            try
            {
                if (repository == null || take == null)
                {
                    return;
                }

                XmlNode clubNode = takeNode.SelectSingleNode("Club");
                if (clubNode == null)
                {
                    return;
                }
                ClubType type = (ClubType)Enum.Parse(typeof(ClubType), clubNode.SelectSingleNode("Type").InnerText, true);
                string name = clubNode.SelectSingleNode("Name").InnerText;
                take.Club = repository.GetClub(type, name);
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportClubValue: Failed to import Club value :" + ex);
            }
        }

        /// <summary>
        /// A missing Comment node leaves the take's comment unchanged; an empty node sets it to an
        /// empty string.
        /// </summary>
        private static void ImportCommentValue(XmlNode takeNode, Take take)
        {
            try
            {
                XmlNode commentNode = takeNode.SelectSingleNode("Comment");
                if (commentNode == null)
                {
                    return;
                }
                if (commentNode != null)
                {
                    take.Comment = commentNode.InnerText;
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportCommentValue failed: " + ex);
            }
        }

        /// <summary>
        /// Adds each parsed phase to the take's analysis. Phase names must match SwingPhases member
        /// names exactly, because Enum.Parse is case-sensitive here. Any failure clears the whole
        /// analysis, including phases added earlier in the loop. A null result from ParsePhaseInfo
        /// also counts as a failure, since iterating it throws.
        /// </summary>
        private static void ImportPhaseValue(XmlNode dataNode, Take take)
        {
            try
            {
                XmlNode phaseInfoNode = dataNode.SelectSingleNode("PhaseInfo");
                if (phaseInfoNode == null)
                {
                    Log.Model.Info("TakeImporter.ImportPhaseValue: No PhaseInfo in take(in xml file)");
                    return;
                }
                Dictionary<string, TimeInterval> dict = ParsePhaseInfo(phaseInfoNode);
                foreach (KeyValuePair<string, TimeInterval> kvp in dict)
                {
                    SwingPhases key = (SwingPhases)Enum.Parse(typeof(SwingPhases), kvp.Key);
                    take.Analysis.PhaseInfo.Add(key, kvp.Value);
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportPhaseValue failed: " + ex);
                take.Analysis.Clear();
            }
        }

        /// <summary>
        /// Only the exact strings 'OneStar', 'TwoStar' and 'ThreeStar' set a rating; any other
        /// text, including other casing, leaves the take's rating as it was.
        /// </summary>
        private static void ImportRatingValue(XmlNode takeNode, Take take)
        {
            try
            {
                XmlNode ratingNode = takeNode.SelectSingleNode("Rating");
                if (ratingNode == null)
                {
                    Log.Model.Info("TakeImporter.ImportRatingValue: No Rating in take(in xml file)");
                    return;
                }
                switch (ratingNode.InnerText)
                {
                    case "OneStar":
                        take.Rating = RatingEnum.OneStar;
                        break;
                    case "TwoStar":
                        take.Rating = RatingEnum.TwoStar;
                        break;
                    case "ThreeStar":
                        take.Rating = RatingEnum.ThreeStar;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportRatingValue failed :" + ex);
            }
        }

        /// <summary>
        /// Maps each Phase child's Name to an interval whose Start and End are decimal millisecond
        /// values. For example, Start '120.5' and End '480' give 0.1205 s to 0.48 s. A parse
        /// failure, a missing child or a repeated name (Dictionary.Add throws) makes the method
        /// return null. With no Phase children it returns an empty dictionary.
        /// </summary>
        private static Dictionary<string, TimeInterval> ParsePhaseInfo(XmlNode phaseInfoNode)
        {
            var returnDict = new Dictionary<string, TimeInterval>();
            try
            {
                XmlNodeList phases = phaseInfoNode.SelectNodes("Phase");
                if (phases != null)
                {
                    foreach (XmlNode node in phases)
                    {
                        var start = TimeSpan.FromMilliseconds(Double.Parse(selectData(node, "Start"), CultureInfo));
                        var end = TimeSpan.FromMilliseconds(Double.Parse(selectData(node, "End"), CultureInfo));
                        var timeInterval = new TimeInterval(start, end);
                        returnDict.Add(selectData(node, "Name"), timeInterval);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Model.Debug("TakeImporter.ParsePhaseInfo failed: " + ex);
                return null;
            }
            return returnDict;
        }

        /// <summary>
        /// Builds a student from the StudentData children. Names are trimmed, while birth year and
        /// handicap stay strings. A missing Firstname, Lastname or Links child throws on the null
        /// text, and the method then returns a placeholder student named 'Default'. Links becomes
        /// true only for the exact text 'True'.
        /// </summary>
        private static Student ParseStudentData(XmlNode node)
        {
            try
            {
                string firstname = selectData(node, "Firstname").Trim();
                string lastname = selectData(node, "Lastname").Trim();
                string birthyear = selectData(node, "BirthYear");
                string address = selectData(node, "Address");
                string email = selectData(node, "Email");
                string phone = selectData(node, "Phone");
                string handicap = selectData(node, "Handicap");
                string info = selectData(node, "Info");
                string links = selectData(node, "Links");
                bool linksBool = links.Equals("True");
                var student = new Student(firstname, lastname, birthyear, handicap, phone, email, linksBool);
                return student;
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ParseStudentData failed (using Default student): " + ex);
                //do not throw, just create a default student:
                var student = new Student { FirstName = "Default", LastName = "Default" };
                return student;
            }
        }

        /// <summary>
        /// Reads the string as a DateTime tick count in 100 ns units, so '0' gives
        /// DateTime.MinValue; non-numeric text throws a FormatException to the caller.
        /// </summary>
        private static DateTime convertDateTimeFromString(string date)
        {
            var dateTime = new DateTime(Convert.ToInt64(date, CultureInfo));
            return dateTime;
        }

        /// <summary>
        /// Returns the inner text of the first node matching the XPath, or null when nothing
        /// matches; a null parent throws.
        /// </summary>
        private static string selectData(XmlNode parent, string path)
        {
            XmlNode node = parent.SelectSingleNode(path);
            if (node != null)
            {
                return node.InnerText;
            }
            return null;
        }

        /// <summary>
        /// Parses one launch monitor section into LaunchMonitorData. The device type is read first
        /// because it drives a legacy time correction. Ball and club trajectories each have their
        /// own try block. The landing and launch values share one block, so a failure there skips
        /// the Import call. The trajectories parsed above are then lost, and only the device type
        /// remains.
        /// </summary>
        private static LaunchMonitorData ParseLaunchMonitorData(XmlNode launchNode, int takeExportVersion)
        {
            //Start with loading LM-type
            var launchData = new LaunchMonitorData();
            XmlNode lmTypeNode = launchNode.SelectSingleNode("LaunchMonitorType");
            if (lmTypeNode != null)
            {
                //we have LaunchMonitorType in the take
                try
                {
                    // The text must match an enum member name exactly; unknown text falls back to
                    // Unknown instead of failing the section.
                    launchData.DeviceType = (LaunchMonitorType)Enum.Parse(typeof(LaunchMonitorType), lmTypeNode.InnerText);
                }
                catch (Exception)
                {
                    Log.Model.Error("TakeImporter.ParseLaunchMonitorData: Failed to parse parse launch monitor device type: " + lmTypeNode.InnerText);
                    launchData.DeviceType = LaunchMonitorType.Unknown;
                }
            }
            else
            {
                //we do NOT have LaunchMonitorType in the take (legacy take - we default to Trackman):
                Log.Model.Info("TakeImporter.ParseLaunchMonitorData: No LaunchMonitorType in take, have to default to Trackman to support old takes");
                // Older exports have no device type node, so a fixed legacy default is assigned.
                launchData.DeviceType = LaunchMonitorType.Trackman;
            }
            var strokeData = new DBStrokeData();

            #region Trajectory

            // Each Point carries X, Y, Z and Time attributes parsed with the shared culture. A
            // missing attribute throws and discards the whole ball trajectory, leaving
            // BallTrajectoryPoints unset.
            XmlNode rootTrajectoryNode = launchNode.SelectSingleNode("TrajectoryData");
            if (rootTrajectoryNode != null)
            {
                try
                {
                    XmlNodeList list = rootTrajectoryNode.SelectNodes("Point");
                    var ballTrajectoryPoints = new List<IBallTrajectoryPoint>();
                    if (list != null)
                        foreach (XmlNode node in list)
                        {
                            var x = ReadAttributeDouble(node, "X");
                            var y = ReadAttributeDouble(node, "Y");
                            var z = ReadAttributeDouble(node, "Z");
                            var timeSeconds = ReadAttributeDouble(node, "Time");
                            var dbBllP = new DBBallTrajectoryPoint
                                                  {
                                                      X = x,
                                                      Y = y,
                                                      Z = z,
                                                      Time = timeSeconds,
                                                  };
                            ballTrajectoryPoints.Add(dbBllP);
                        }
                    strokeData.BallTrajectoryPoints = ballTrajectoryPoints;
                }
                catch (Exception e)
                {
                    Log.Model.Error("Unable to parse trajectory data" + e);
                }
            }

            #endregion

            #region ClubTrajectory

            // Club points also carry Speed and Offset; as with ball points, one bad attribute
            // discards the whole club trajectory.
            XmlNode rootClubTrajNode = launchNode.SelectSingleNode("ClubTrajectoryData");
            if (rootClubTrajNode != null)
            {
                try
                {
                    XmlNodeList list = rootClubTrajNode.SelectNodes("Point");
                    var clubTrajectoryPoints = new List<IClubTrajectoryPoint>();
                    if (list != null)
                        foreach (XmlNode node in list)
                        {
                            var x = ReadAttributeDouble(node, "X");
                            var y = ReadAttributeDouble(node, "Y");
                            var z = ReadAttributeDouble(node, "Z");
                            var speed = ReadAttributeDouble(node, "Speed");
                            var offset = ReadAttributeDouble(node, "Offset");
                            var timeSeconds = ReadAttributeDouble(node, "Time");
                            var dbCTP = new DBClubTrajectoryPoint
                            {
                                X = x,
                                Y = y,
                                Z = z,
                                Time = timeSeconds,
                                Offset = offset,
                                Speed = speed,
                            };
                            clubTrajectoryPoints.Add(dbCTP);
                        }
                    strokeData.ClubTrajectoryPoints = clubTrajectoryPoints;
                }
                catch (Exception e)
                {
                    Log.Model.Error("Unable to parse trajectory data" + e);
                }
            }

            #endregion

            try
            {
                #region Landings

                XmlNode node = launchNode.SelectSingleNode("LandingFlatImpact");

                strokeData.LandingFlatImpact.Carry = Convert.ToDouble(selectData(node, "Carry"), CultureInfo);
                strokeData.LandingFlatImpact.HorizontalAngle = Convert.ToDouble(selectData(node, "HorizontalAngle"), CultureInfo);
                strokeData.LandingFlatImpact.Side = Convert.ToDouble(selectData(node, "Side"), CultureInfo);
                strokeData.LandingFlatImpact.Speed = Convert.ToDouble(selectData(node, "Speed"), CultureInfo);
                strokeData.LandingFlatImpact.Time = Convert.ToDouble(selectData(node, "Time"), CultureInfo);
                strokeData.LandingFlatImpact.Valid = Convert.ToBoolean(selectData(node, "Valid"), CultureInfo);
                strokeData.LandingFlatImpact.VerticalAngle = Convert.ToDouble(selectData(node, "VerticalAngle"), CultureInfo);

                node = launchNode.SelectSingleNode("LandingLastMeasured");

                strokeData.LandingLastMeasured.Carry = Convert.ToDouble(selectData(node, "Carry"), CultureInfo);
                strokeData.LandingLastMeasured.HorizontalAngle = Convert.ToDouble(selectData(node, "HorizontalAngle"), CultureInfo);
                strokeData.LandingLastMeasured.Side = Convert.ToDouble(selectData(node, "Side"), CultureInfo);
                strokeData.LandingLastMeasured.Speed = Convert.ToDouble(selectData(node, "Speed"), CultureInfo);
                strokeData.LandingLastMeasured.Time = Convert.ToDouble(selectData(node, "Time"), CultureInfo);
                strokeData.LandingLastMeasured.Valid = Convert.ToBoolean(selectData(node, "Valid"), CultureInfo);
                strokeData.LandingLastMeasured.VerticalAngle = Convert.ToDouble(selectData(node, "VerticalAngle"), CultureInfo);

                node = launchNode.SelectSingleNode("LandingTotal");

                strokeData.LandingTotal.Carry = Convert.ToDouble(selectData(node, "Carry"), CultureInfo);
                strokeData.LandingTotal.HorizontalAngle = Convert.ToDouble(selectData(node, "HorizontalAngle"), CultureInfo);
                strokeData.LandingTotal.Side = Convert.ToDouble(selectData(node, "Side"), CultureInfo);
                strokeData.LandingTotal.Speed = Convert.ToDouble(selectData(node, "Speed"), CultureInfo);
                strokeData.LandingTotal.Time = Convert.ToDouble(selectData(node, "Time"), CultureInfo);
                strokeData.LandingTotal.Valid = Convert.ToBoolean(selectData(node, "Valid"), CultureInfo);
                strokeData.LandingTotal.VerticalAngle = Convert.ToDouble(selectData(node, "VerticalAngle"), CultureInfo);

                // Needs the ball trajectory parsed above, which is why trajectories come first.
                // For exports of version 5 or lower from this device type, LandingTotal.Time is
                // taken from the last trajectory point; points ending at Time 6.2 give 6.2.
                // Without points, the parsed value stays.
                if (launchData.DeviceType == LaunchMonitorType.BirdieC && takeExportVersion <= 5)
                {
                    //LmdReader have updated their reader to no longer include Time for the LandingFlatImpact and LandingTotal nodes and for earlier versions we must take Time from last ball trajectory point
                    if (strokeData.BallTrajectoryPoints != null && strokeData.BallTrajectoryPoints.Count > 0)
                    {
                        strokeData.LandingTotal.Time = strokeData.BallTrajectoryPoints[strokeData.BallTrajectoryPoints.Count - 1].Time;
                    }
                }

                #endregion

                #region LaunchData
                // The launch values follow the same rule as the landings: a missing child becomes
                // 0, but a missing LaunchData node throws.
                node = launchNode.SelectSingleNode("LaunchData");
                strokeData.LaunchData.AttackAngle = Convert.ToDouble(selectData(node, "AttackAngle"), CultureInfo);
                strokeData.LaunchData.BallHorizontalAngle = Convert.ToDouble(selectData(node, "BallHorizontalAngle"), CultureInfo);
                strokeData.LaunchData.BallSpeed = Convert.ToDouble(selectData(node, "BallSpeed"), CultureInfo);
                strokeData.LaunchData.BallVerticalAngle = Convert.ToDouble(selectData(node, "BallVerticalAngle"), CultureInfo);
                strokeData.LaunchData.ClubPath = Convert.ToDouble(selectData(node, "ClubPath"), CultureInfo);
                strokeData.LaunchData.ClubSpeed = Convert.ToDouble(selectData(node, "ClubSpeed"), CultureInfo);
                strokeData.LaunchData.DynamicLoft = Convert.ToDouble(selectData(node, "DynamicLoft"), CultureInfo);
                strokeData.LaunchData.FaceAngle = Convert.ToDouble(selectData(node, "FaceAngle"), CultureInfo);
                strokeData.LaunchData.SmashFactor = Convert.ToDouble(selectData(node, "SmashFactor"), CultureInfo);
                strokeData.LaunchData.SpinAxisHorizontal = Convert.ToDouble(selectData(node, "SpinAxisHorizontal"), CultureInfo);
                strokeData.LaunchData.SpinAxisVertical = Convert.ToDouble(selectData(node, "SpinAxisVertical"), CultureInfo);
                strokeData.LaunchData.SpinRate = Convert.ToDouble(selectData(node, "SpinRate"), CultureInfo);
                strokeData.LaunchData.SwingPlaneHorizontal = Convert.ToDouble(selectData(node, "SwingPlaneHorizontal"), CultureInfo);
                strokeData.LaunchData.SwingPlaneVertical = Convert.ToDouble(selectData(node, "SwingPlaneVertical"), CultureInfo);
                strokeData.LaunchData.SwingPlaneHorizontal = Convert.ToDouble(selectData(node, "SwingPlaneHorizontal"), CultureInfo);
                strokeData.LaunchData.SidespinMod = Convert.ToDouble(selectData(node, "SidespinMod"), CultureInfo);
                strokeData.LaunchData.SidespinMagnitude = Convert.ToDouble(selectData(node, "SidespinMagnitude"), CultureInfo);
                strokeData.LaunchData.BackspinMagnitude = Convert.ToDouble(selectData(node, "BackspinMagnitude"), CultureInfo);
                strokeData.LaunchData.DCOR = Convert.ToDouble(selectData(node, "DCOR"), CultureInfo);
                strokeData.LaunchData.ClubStrikeDirection = Convert.ToDouble(selectData(node, "ClubStrikeDirection"), CultureInfo);
                strokeData.LaunchData.ClubStrikeDirectionVertical = Convert.ToDouble(selectData(node, "ClubStrikeDirectionVertical"), CultureInfo);
                strokeData.LaunchData.ImpactElevation = Convert.ToDouble(selectData(node, "ImpactElevation"), CultureInfo);
                // Copies the assembled stroke data into launchData; this is only reached when
                // every line above succeeded.
                launchData.Import(strokeData);
                #endregion
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ParseLaunchMonitorData: Failed to load launch monitor data from XML file. " + ex);
            }
            return launchData;
        }

        /// <summary>
        /// Reads an attribute as a double using the shared culture; a missing attribute throws, and
        /// the enclosing trajectory block catches it.
        /// </summary>
        private static double ReadAttributeDouble(XmlNode node, string att)
        {
            return double.Parse(node.Attributes[att].Value, CultureInfo);
        }

        /// <summary>
        /// Takes the grid size from the first sample only: rows are its Row children, and columns
        /// are the first Row's Data children. -1 marks a size that was not found. A first sample
        /// with no Row children makes dataRows[0] null, and the next call then throws.
        /// </summary>
        private static void GetRowAndColumnCount(XmlNodeList stanceSamples, out int rows, out int cols)
        {
            rows = -1;
            cols = -1;
            XmlNode singleStanceSample = stanceSamples[0];
            XmlNodeList dataRows = singleStanceSample.SelectNodes("Row");
            if (dataRows != null)
            {
                rows = dataRows.Count;
                XmlNodeList dataColumns = dataRows[0].SelectNodes("Data");
                if (dataColumns != null)
                {
                    cols = dataColumns.Count;
                }
            }
        }

        /// <summary>
        /// Parses inline StanceSample nodes into PressureData, one int grid per sample, with the
        /// grid sized from the first sample. Returns null when there are no samples or the size is
        /// unknown. A later sample with more rows or columns throws inside the try; this is logged,
        /// and the samples added so far are returned. Each sample may override the motion plate's
        /// default cell spacing.
        /// </summary>
        private static IPressureData ParsePressurePadData(XmlNode pressurePadDataNode, int motionPlateVersion)
        {
            XmlNodeList stanceSamples = pressurePadDataNode.SelectNodes("StanceSample");
            if (stanceSamples == null || stanceSamples.Count <= 0)
            {
                return null;
            }

            int rows, cols;
            GetRowAndColumnCount(stanceSamples, out rows, out cols);
            if (rows == -1 || cols == -1)
            {
                return null;
            }

            var data = new PressureData();
            try
            {
                foreach (XmlNode sample in stanceSamples)
                {

                    XmlNodeList rowSelection = sample.SelectNodes("Row");
                    if (rowSelection == null)
                    {
                        return null;
                    }

                    // A fresh grid for each sample; cells that a shorter row leaves unset stay 0.
                    var sampleData = new int[rows, cols];
                    int rowCounter = 0;

                    foreach (XmlNode row in rowSelection)
                    {
                        XmlNodeList cellSelection = row.SelectNodes("Data");
                        int colCounter = 0;
                        if (cellSelection != null)
                            foreach (XmlNode cell in cellSelection)
                            {
                                // Cell values are integers parsed with the current culture.
                                sampleData[rowCounter, colCounter] = Convert.ToInt32(cell.InnerText);
                                colCounter++;
                            }
                        rowCounter++;
                    }

                    //default to the cell spacing of the take's MP-version, unless the sample has its own:
                    SIDistance2D cellSpacing = MotionPlateSpecifications.GetFromVersionNumber(motionPlateVersion).PressurePad.CellSpacing;
                    // Any problem reading CellSpacing is swallowed, and the default spacing from
                    // the motion plate version is kept.
                    try
                    {
                        XmlNode cellSpacingNode = sample.SelectSingleNode("CellSpacing");
                        if (cellSpacingNode != null)
                        {
                            string cellSpacingXStr = cellSpacingNode.SelectSingleNode("X").InnerText;
                            string cellSpacingYStr = cellSpacingNode.SelectSingleNode("Y").InnerText;
                            // Commas become dots before parsing, so '0,01' and '0.01' both read as
                            // 0.01 metres.
                            cellSpacingXStr = cellSpacingXStr.Replace(',', '.');
                            cellSpacingYStr = cellSpacingYStr.Replace(',', '.');
                            double cellSpacingX = Double.Parse(cellSpacingXStr, CultureInfo);
                            double cellSpacingY = Double.Parse(cellSpacingYStr, CultureInfo);
                            cellSpacing = TelnoRen.Common.Units.SIDistance2D.FromMeters(cellSpacingX, cellSpacingY);
                        }
                    }
                    catch
                    {
                    }

                    // TimeStamp is required; a sample without it throws, which stops parsing of
                    // that sample and all later ones.
                    string timeStamp = sample.SelectSingleNode("TimeStamp").InnerText;

                    //Old XML files may have the timestamps written with a comma, remove it before parsing
                    if (timeStamp.Contains(","))
                    {
                        // Only the first comma is removed, so '1,234' becomes '1234' milliseconds.
                        int index = timeStamp.IndexOf(',');

                        timeStamp = timeStamp.Remove(index, 1);
                    }

                    // Whole milliseconds only; text with a decimal point makes Convert.ToInt32
                    // throw.
                    TimeSpan span = TimeSpan.FromMilliseconds(Convert.ToInt32(timeStamp));
                    var pressureSample = new PressureSample(sampleData, cellSpacing, span);
                    pressureSample.Data = sampleData;

                    data.AddData(pressureSample);

                }
            }
            catch (Exception e)
            {
                Log.Model.Error("TakeImporter.ParsePressureData() failed :" + e);
            }
            return data;
        }

        /// <summary>
        /// Parses inline force plate channels, with PersonWeight defaulting to 0 when absent. Each
        /// Channel needs an Id, and each of its DataInfo children gives a unit, a value and a time
        /// in milliseconds. A missing Channels node or a bad value throws, which is logged, and the
        /// object is returned holding the channels added before the failure.
        /// </summary>
        private static ForcePlateData ParseForcePlateData(XmlNode forcePlateNode)
        {
            var frcData = new ForcePlateData();

            try
            {
                XmlNode personWeightNode = forcePlateNode.SelectSingleNode("PersonWeight");
                frcData.PersonWeight = personWeightNode != null ? Double.Parse(personWeightNode.InnerText, CultureInfo) : 0;
                XmlNode channelsNode = forcePlateNode.SelectSingleNode("Channels");
                XmlNodeList channels = channelsNode.SelectNodes("Channel");
                if (channels != null)
                    foreach (XmlNode channelNode in channels)
                    {
                        XmlNode channelIdNode = channelNode.SelectSingleNode("Id");
                        int id = Int32.Parse(channelIdNode.InnerText, CultureInfo);
                        var list = new List<DataInfo>();
                        XmlNodeList dataInfos = channelNode.SelectNodes("DataInfo");
                        if (dataInfos != null)
                            foreach (XmlNode dataInfo in dataInfos)
                            {
                                XmlNode timeNode = dataInfo.SelectSingleNode("Time");
                                XmlNode unitNode = dataInfo.SelectSingleNode("Unit");
                                XmlNode valueNode = dataInfo.SelectSingleNode("Value");
                                // The time is whole milliseconds as a long, so '1500' becomes a
                                // TimeSpan of 1.5 s; the value is parsed with the shared culture.
                                var data = new DataInfo(SIUnits.Parse(unitNode.InnerText),
                                                         Double.Parse(valueNode.InnerText, CultureInfo),
                                                         TimeSpan.FromMilliseconds(Convert.ToInt64(timeNode.InnerText, CultureInfo)));
                                list.Add(data);
                            }
                        frcData.AddData(id, new DataVector(list));
                    }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ParseForcePlateData failed :" + ex);
            }
            return frcData;
        }

        /// <summary>
        /// Imports each Clip under VideoClips: it resolves the source type, builds a VideoClip, and
        /// moves the video and thumbnail from the temp folder into the destination. Any exception
        /// ends the loop. Clips after a broken one are not imported, while the earlier ones stay
        /// attached.
        /// </summary>
        private static void ImportVideoClips(XmlNode dataNode, HardwareData hwData, string tempFolder, DirectoryInfo destinationFolder)
        {
            XmlNode videoNode = dataNode.SelectSingleNode("VideoClips");
            if (videoNode == null)
            {
                Log.Model.Warn("TakeImporter.ImportVideoClips: No launch VideoClips (video data) in take (in xml file)");
                return;
            }
            try
            {
                XmlNodeList list = videoNode.SelectNodes("Clip");
                if (list == null)
                {
                    return;
                }
                foreach (XmlNode videoClipNode in list)
                {
                    string videoSourceType = selectData(videoClipNode, "OriginalSourceType");
                    VideoSourceType videoSourceTypeEnum;
                    // Enum.TryParse ignores case and also accepts numeric strings; only text it
                    // rejects reaches the legacy name table below.
                    if (!Enum.TryParse(videoSourceType, true, out videoSourceTypeEnum))
                    {
                        //analog handling for legacy values:
                        switch (videoSourceType)
                        {
                            case "GigE":
                            case "ProsilicaGigE":
                                videoSourceTypeEnum = VideoSourceType.ProsilicaGigE;
                                break;
                            case "DirectShow":
                                videoSourceTypeEnum = VideoSourceType.DirectShow;
                                break;
                            case "File":
                                videoSourceTypeEnum = VideoSourceType.File;
                                break;
                            case "DV":
                                videoSourceTypeEnum = VideoSourceType.Dv;
                                break;
                            case "PointGrey":
                                videoSourceTypeEnum = VideoSourceType.PointGrey;
                                break;
                            case "IDSUEye":
                                videoSourceTypeEnum = VideoSourceType.IDSuEye;
                                break;
                            // Any other text, including a missing source type (null), maps to
                            // AForgeDirectShow.
                            default:
                                videoSourceTypeEnum = VideoSourceType.AForgeDirectShow;
                                break;
                        }
                    }

                    //Hardware version:
                    var videoClip = new VideoClip
                    {
                        Name = selectData(videoClipNode, "Name"), 
                        Angle = selectData(videoClipNode, "Angle"),
                        SourceType = videoSourceTypeEnum
                    };
                    // IsPrimaryClip is optional. When present it must read 'True' or 'False' in
                    // any casing; otherwise bool.Parse throws and ends the loop.
                    string isPrimaryClip = selectData(videoClipNode, "IsPrimaryClip");
                    if (isPrimaryClip != null)
                    {
                        videoClip.IsPrimaryClip = bool.Parse(isPrimaryClip);
                    }


                    new Random((int)DateTime.Now.Ticks);

                    //video data:
                    string clipFileName = selectData(videoClipNode, "VideoFilename");
                    // A missing VideoFilename makes Path.Combine throw inside GetPathInsideFolder,
                    // which ends the loop. A name resolving outside the folder leaves
                    // VideoFilePath unset.
                    string sourceVideoPath = GetPathInsideFolder(tempFolder, clipFileName);
                    if (sourceVideoPath != null)
                    {
                        videoClip.VideoFilePath = MoveImportFileFromTempToSessionFolder(sourceVideoPath, destinationFolder.FullName);
                    }
                    //thumbnail data:
                    string clipThumbFileName = selectData(videoClipNode, "ThumbnailFilename");
                    string sourceThumbPath = GetPathInsideFolder(tempFolder, clipThumbFileName);
                    if (sourceThumbPath != null)
                    {
                        var sourceThumbPathInfo = new FileInfo(sourceThumbPath);
                        // The thumbnail is renamed to the clip's default thumbnail name, keeping
                        // the extension of the source file.
                        videoClip.ThumbnailFilePath = MoveImportFileFromTempToSessionFolder(sourceThumbPath,
                                                                                            destinationFolder.FullName,
                                                                                            videoClip.GetDefaultThumbnailFileName(sourceThumbPathInfo.Extension));
                    }

                    // The clip is added even when its files could not be moved;
                    // RemoveConflictingPendingDeletions later skips its empty paths.
                    hwData.Video.Add(videoClip);
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("TakeImporter.ImportVideoClips failed :" + ex);
            }
        }
    }
}
