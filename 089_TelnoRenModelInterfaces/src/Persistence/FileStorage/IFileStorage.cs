using System;
using System.IO;
using TelnoRen.Model.Interfaces.Entities;

namespace TelnoRen.Model.Interfaces.Persistence.FileStorage
{
    public interface IFileStorage
    {
        string GetStudentFolder(Student student);

        /// <summary>
        /// Unlike GetAndCreateStudentSessionFolder, this only builds the path and creates nothing.
        /// </summary>
        DirectoryInfo GetStudentSessionFolder(string studentFullName, string studentBirthYear, DateTime sessionDate);

        /// <summary>
        /// Returns directory for the {studentFullName} ({studentBirthYear}) under root,
        /// creates the directory if it does not exist and creates a directory
        /// for the {clipDate:yyy.MM.dd} under student folder if it does not exist.
        /// </summary>
        /// <param name="sessionDate"></param>
        /// <returns></returns>
        DirectoryInfo GetAndCreateStudentSessionFolder(string studentFullName, string studentBirthYear, DateTime sessionDate);

        /// <summary>
        /// The extension defaults to null, and the random file name defaults to ten characters.
        /// </summary>
        string GetNewTempFilePath(string extension = null, uint tempFilenameLength = 10);
    }
}
