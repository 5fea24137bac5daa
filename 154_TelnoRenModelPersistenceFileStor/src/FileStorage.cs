using System;
using System.IO;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Model.Persistence.FileStorage
{
    /// <summary>
    /// Responsible for encapsulating all knowledge regarding file names and locations
    /// of application files such as sessions, forceplate datas, etc...
    /// </summary>
    public static class FileStorage
    {
        /// <summary>
        /// Same extension as the pressure and forceplate data file names built below, and the one
        /// PressureDataSerializer reads as protobuf.
        /// </summary>
        public const string DataFileExtension = ".pbuf";

        /// <summary>
        /// Gets the file name for a video clip of a student.
        /// </summary>
        /// <param name="student">The student.</param>
        /// <param name="videoSource">The video source, may be null.</param>
        /// <param name="date">The date of the clip.</param>
        /// <returns>The sanitized file name of the video clip.</returns>
        public static string GetVideoClipFileName(IStudent student, IVideoSource videoSource, DateTime date)
        {
            // The name reads "<full name> - yyyy MMdd HHmmss". It only goes down to seconds, so
            // two clips of the same student and source started in the same second get the same
            // name.
            var fileNameToSanitize = string.Format("{0} - {1:yyyy} {1:MM}{1:dd} {1:HH}{1:mm}{1:ss}", student.FullName, date);

            // With a null source the name ends at the time; otherwise the source name and angle
            // are appended, each after a space.
            if (videoSource != null)
            {
                fileNameToSanitize += " " + videoSource.Name;
                fileNameToSanitize += " " + videoSource.Angle;
            }

            // Sanitizing happens after the source parts are appended, so they are covered too.
            return PathHelper.SanitizeFileName(fileNameToSanitize);
        }

        private static string GetStudentFolderName(IStudent student)
        {
            // The birth year keeps two students with the same full name in separate folders,
            // unless they also share a birth year.
            var directory = string.Format("{0} ({1})", student.FullName, student.BirthYear);
            return PathHelper.SanitizeFileName(directory);
        }

        /// <summary>
        /// Gets the name of the session folder.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The name of the sessions base folder.</returns>
        public static string GetSessionFolderName(ISession session)
        {
            // The folder name only goes down to minutes, so two sessions of one student in the
            // same minute share a folder.
            var directory = string.Format("{0:yyyy} {0:MM} {0:dd} {0:HH}{0:mm}", session.Date);
            return PathHelper.SanitizeFileName(directory);
        }

        /// <summary>
        /// Gets the and create directory for a student.
        /// </summary>
        /// <param name="student">The student.</param>
        /// <returns></returns>
        public static string GetAndCreateStudentFolder(IStudent student)
        {
            string directory = GetStudentFolder(student);
            return PathHelper.EnsureDirectoryExists(directory);
        } 

        /// <summary>
        /// Gets the directory for a student.
        /// </summary>
        /// <param name="student">The student.</param>
        /// <returns></returns>
        public static string GetStudentFolder(IStudent student)
        {
            // GetStudentSessionFolder builds this same student path on its own, so any change to
            // the layout must be made in both places.
            string directory = Path.Combine(TelnoRen.Installation.Info.ApplicationPaths.StudentsPath.FullName, GetStudentFolderName(student));
            return PathHelper.SanitizePath(directory);
        }

        /// <summary>
        /// Gets the student session directory.
        /// </summary>
        /// <param name="student">The student.</param>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public static string GetStudentSessionFolder(IStudent student, ISession session)
        {
            // Same student folder as GetStudentFolder, with the session folder nested inside it.
            string studentDir = Path.Combine(TelnoRen.Installation.Info.ApplicationPaths.StudentsPath.FullName, GetStudentFolderName(student));
            string directory = Path.Combine(studentDir, GetSessionFolderName(session));
            return PathHelper.SanitizePath(directory);
        }

        /// <summary>
        /// Gets the and create student session directory.
        /// </summary>
        /// <param name="student">The student.</param>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public static string GetAndCreateStudentSessionFolder(IStudent student, ISession session)
        {
            string directory = GetStudentSessionFolder(student, session);
            return PathHelper.EnsureDirectoryExists(directory);
        }

        /// <summary>
        /// Gets the and create student report directory.
        /// </summary>
        /// <param name="student">The student.</param>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public static string GetAndCreateStudentReportFolder(IStudent student, ISession session)
        {
            // Reports use the same student/session layout, but under ReportsPath instead of
            // StudentsPath.
            string studentDir = Path.Combine(TelnoRen.Installation.Info.ApplicationPaths.ReportsPath.FullName, GetStudentFolderName(student));
            string directory = Path.Combine(studentDir, GetSessionFolderName(session));
            directory = PathHelper.SanitizePath(directory);
            return PathHelper.EnsureDirectoryExists(directory);
        }

        /// <summary>
        /// Gets the and creates the file for a student's report.
        /// </summary>
        /// <returns></returns>
        public static string GetAndCreateReportFile(ISession session, IStudent student)
        {
            string directory = GetAndCreateStudentReportFolder(student, session);
            PathHelper.EnsureDirectoryExists(directory);

            // Only the path is returned. The tick count keeps successive reports in the same
            // folder from sharing a name.
            var reportName = Path.Combine(directory, "SessionReport" + DateTime.Now.Ticks + ".pdf");
            return reportName;
        }

        /// <summary>
        /// Return a full qualified path for storing pressure data
        /// </summary>
        /// <param name="student">Student, for whom the data are taken</param>
        /// <param name="session">Session object</param>
        /// <returns>Full qualified path for storing pressure data</returns>
        public static string GetAndCreatePressureDataPath(IStudent student, ISession session, DateTime takeDateTime)
        {
            // The session folder is created before this path is returned. The pattern goes down to
            // seconds, so two takes in the same second map to one file.
            string fileName = string.Format("{0} - {1:yyyy} {1:MM} {1:dd} {1:HH}{1:mm}{1:ss}", student.FullName, takeDateTime);
            fileName += " - pressure.pbuf";

            string directory = GetAndCreateStudentSessionFolder(student, session) + "\\" + PathHelper.SanitizeFileName(fileName);

            return directory;
        }

        /// <summary>
        /// Return a full qualified path for storing forceplate data
        /// </summary>
        /// <param name="student">Student, for whom the data are taken</param>
        /// <param name="session">Session object</param>
        /// <returns>Full qualified path for storing forceplate data</returns>
        public static string GetAndCreateForcePlateDataPath(IStudent student, ISession session, DateTime takeDate)
        {
            // Same layout as the pressure path; only the " - forceplate.pbuf" suffix differs.
            string fileName = string.Format("{0} - {1:yyyy} {1:MM} {1:dd} {1:HH}{1:mm}{1:ss}", student.FullName, takeDate);
            fileName += " - forceplate.pbuf";

            string directory = GetAndCreateStudentSessionFolder(student, session) + "\\" + PathHelper.SanitizeFileName(fileName);

            return directory;
        }        
    }
}
