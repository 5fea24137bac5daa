/*
 * Builds the folder and file paths for student sessions, videos and device data files, plus random
 * temp file paths. Student folders sit under the students directory as "Name (BirthYear)", and
 * session folders inside them are named by date and time. File names start with the truncated
 * student name and the take time, then add a data type and id, a video source, or a trajectory
 * suffix. Each name is sanitized with "_" as the replacement, and only
 * GetAndCreateStudentSessionFolder calls Create on what it builds.
 */
namespace TelnoRen.Model.Persistence.FileStorage
{
    using System;
    using System.IO;
    using MelraLin.Collect.Core;
    using MelraLin.Collect.Core.ForcePlate;
    using MelraLin.Collect.Core.PressurePad;
    using MelraLin.Collect.Core.Video;
    using MelraLin.Utils;
    using MelraLin.Utils.Extensions;
    using MelraLin.Utils.NetFx;
    using TelnoRen.Installation.Info;
    using TelnoRen.Model.Interfaces.Entities;
    using TelnoRen.Model.Interfaces.Persistence.FileStorage;
    

    public class FileStorage : IFileStorage
    {
        private readonly IApplicationPaths _applicationPaths;
        /// <summary>
        /// Read once from the application paths in the constructor and used as the base of every
        /// student and session folder.
        /// </summary>
        private readonly DirectoryInfo _studentsDir;

        /// <summary>
        /// Appended to every device data and trajectory file name; video clip names get no
        /// extension here.
        /// </summary>
        private const string DataFileExtension = ".pbuf";
        public FileStorage(IApplicationPaths applicationPaths)
        {
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            _studentsDir = _applicationPaths.StudentsDir;
        }
        /// <summary>
        /// The extension is appended as given, so it must carry its own dot: ".tmp" with the
        /// default length gives ten random letters or digits plus ".tmp" inside TempDir. Nothing
        /// checks that the name is unused, and the file is not created.
        /// </summary>
        public string GetNewTempFilePath(string extension = null, uint tempFilenameLength = 10)
        {
            string tempFileName;

            if (extension != null)
            {
                tempFileName = ThreadSafeRandom.Random.GetRandomAlphaNumChars(tempFilenameLength) + extension;
            }
            else
            {
                tempFileName = ThreadSafeRandom.Random.GetRandomAlphaNumChars(tempFilenameLength);
            }

            return Path.Combine(_applicationPaths.TempDir.FullName, tempFileName);
        }

        /// <summary>
        /// Null or empty names come back unchanged; others go through Truncate with a limit of 40
        /// and an ellipsis, which keeps the name part of every folder and file name bounded.
        /// </summary>
        public static string TruncateFullStudentName(string name)
        {
            if(String.IsNullOrEmpty(name))
            {
                return name;
            }
            return name.Truncate(40, "…");
        }

        public string GetStudentFolder(Student student)
        {


            // A missing name is an error here, while GetStudentSessionFolder substitutes "Default
            // Golfer" instead; a null student fails earlier, on the property access.
            if (student.FullName == null)
            {
                throw new ArgumentNullException("FullName");
            }

            // The folder name is first sanitized as a file name, then the whole combined path is
            // sanitized again.
            return PathHelper.SanitizePath(Path.Combine(_studentsDir.FullName, GetStudentFolderName(student.FullName,
                                                        student.BirthYear)), "_");
        }

        public DirectoryInfo GetStudentSessionFolder(string studentFullName, string studentBirthYear, DateTime sessionDate)
        {
            // A null name falls back to a fixed default so that a session folder can still be
            // built for an unnamed student.
            studentFullName = studentFullName ?? "Default Golfer";

            return new DirectoryInfo(PathHelper.SanitizePath(Path.Combine(Path.Combine(_studentsDir.FullName,
                                                             GetStudentFolderName(studentFullName, studentBirthYear)),
                                                             GetSessionFolderName(sessionDate)),"_"));
        }

        public DirectoryInfo GetAndCreateStudentSessionFolder(string studentFullName, string studentBirthYear, DateTime sessionDate)
        {
            //Used for all saved video files
            var sessionFolder = GetStudentSessionFolder(studentFullName, studentBirthYear,sessionDate);
            // Create leaves an existing directory in place, so calling this again for the same
            // session returns the same folder.
            sessionFolder.Create();
            return sessionFolder;
        }

        public static string GetVideoClipFileName(string studentFullName, IVideoSource videoSource, DateTime date)
        {
            if (studentFullName == null)
            {
                throw new ArgumentNullException("studentFullName");
            }

            // Month and day are joined without a space, unlike the data file names: "Ann" at
            // 13:42:12 on 1 April 2018 gives "Ann - 2018 0401 134212".
            var result = string.Format("{0} - {1:yyyy} {1:MM}{1:dd} {1:HH}{1:mm}{1:ss}", TruncateFullStudentName(studentFullName), date);
            // With a source, its Name and then its Angle are appended, each after a space.
            if (videoSource != null)
            {
                result = $"{result} {videoSource.Name}";
                result = $"{result} {videoSource.Angle}";
            }

            return PathHelper.SanitizeFileName(result, "_");
        }

        private static string GetStudentFolderName(string studentFullName, string studentBirthYear)
        {
            if (studentFullName == null)
            {
                throw new ArgumentNullException("studentFullName");
            }
            // A birth year of "1990" yields "Ann (1990)"; a null year formats as empty, giving
            // "Ann ()".
            return PathHelper.SanitizeFileName(string.Format("{0} ({1})", TruncateFullStudentName(studentFullName), studentBirthYear), "_");
        }

        private static string GetSessionFolderName(DateTime sessionDate)
        {
            // Uses a 24-hour clock, so 1:42:12 PM on 1 April 2018 becomes "2018-04-01 134212".
            return PathHelper.SanitizeFileName(sessionDate.ToString("yyyy-MM-dd HHmmss"), "_");
        }

        /// <summary>
        /// Returns the full file name for the pressure data file.
        /// </summary>
        public static string GetPressureDataFileName(PressurePadIdentifier id, string studentFullName, DateTime takeDateTime)
        {
            return GetDataFileName(id.Identifier, "pressure", studentFullName, takeDateTime);
        }

        /// <summary>
        /// Returns the full file name for the force plate data file.
        /// </summary>
        public static string GetForceDataFileName(ForcePlateIdentifier id, string studentFullName, DateTime takeDateTime)
        {
            return GetDataFileName(id.Identifier, "forceplate", studentFullName, takeDateTime);
        }

        /// <summary>
        /// Gets a file name using the following pattern
        /// [student full name] - [Y] [M] [D] [H][m][s]-[data type][id because a student could have multiple pads and launch monitors].
        /// 
        /// Example: Student Name - 2018 04 01 134212-forceplate-0x823BhS.pbuf
        /// 
        /// Each piece of the path is sanitized of invalid path characters.
        /// </summary>
        private static string GetDataFileName(string id, string dataType, string studentFullName, DateTime takeDateTime)
        {
            if (studentFullName == null)
            {
                throw new ArgumentNullException("studentFullName");
            }

            // A blank id drops both the suffix and its dash, so the name ends at the data type.
            var finalId = string.IsNullOrWhiteSpace(id) ? "" : "-" + id;

            // Each date part has its own argument, but all of them are the same takeDateTime; the
            // id, counted with its leading dash, is truncated to 18 before the extension is added.
            return PathHelper.SanitizeFileName(string.Format("{0} - {1:yyyy} {2:MM} {3:dd} {4:HH}{5:mm}{6:ss}-{7}{8}{9}",
                TruncateFullStudentName(studentFullName), takeDateTime, takeDateTime, takeDateTime, takeDateTime, takeDateTime, takeDateTime, dataType, finalId.Truncate(18, "…"), DataFileExtension),
                "_");
        }

        /// <summary>
        /// Gets a file name using the following pattern
        /// [student full name] - [Y] [M] [D] [H][m][s]-clubtrajectory.
        /// 
        /// Example: Student Name - 2018 04 01 134212-clubtrajectory.pbuf
        /// 
        /// Each piece of the path is sanitized of invalid path characters.
        /// </summary>
        public static string GetClubTrajectoryFileName(string studentFullName, DateTime takeDate)
        {
            if (studentFullName == null)
            {
                throw new ArgumentNullException("studentFullName");
            }

            // Uses the same date layout as GetDataFileName, with a fixed clubtrajectory suffix and
            // no id part.
            return PathHelper.SanitizeFileName(
                string.Format("{0} - {1:yyyy} {1:MM} {1:dd} {1:HH}{1:mm}{1:ss}-clubtrajectory{2}",
                TruncateFullStudentName(studentFullName), takeDate, DataFileExtension), "_");
        }

        /// <summary>
        /// Gets a file name using the following pattern
        /// [student full name] - [Y] [M] [D] [H][m][s]-balltrajectory.
        /// 
        /// Example: Student Name - 2018 04 01 134212-balltrajectory.pbuf
        /// 
        /// Each piece of the path is sanitized of invalid path characters.
        /// </summary>
        public static string GetBallTrajectoryFileName(string studentFullName, DateTime takeDate)
        {
            if (studentFullName == null)
            {
                throw new ArgumentNullException("studentFullName");
            }

            // Mirrors GetClubTrajectoryFileName with a balltrajectory suffix, so both trajectory
            // files of one take share the name and time prefix.
            return PathHelper.SanitizeFileName(
                string.Format("{0} - {1:yyyy} {1:MM} {1:dd} {1:HH}{1:mm}{1:ss}-balltrajectory{2}",
                TruncateFullStudentName(studentFullName), takeDate, DataFileExtension), "_");
        }
    }
}
