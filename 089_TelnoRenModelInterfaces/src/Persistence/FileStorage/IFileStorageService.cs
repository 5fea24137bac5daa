using System;
using System.IO;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Persistence.FileStorage
{
	/// <summary>
	/// Maps students and sessions to folders on disk, and supplies temp file paths.
	/// </summary>
	public interface IFileStorageService
	{
		string GetStudentFolder(Student student);

		/// <summary>
		/// Does not create the folder. Use GetAndCreateStudentSessionFolder when the folder must
		/// exist.
		/// </summary>
		DirectoryInfo GetStudentSessionFolder(string studentFullName, string studentBirthYear,
			DateTime sessionDate);

		/// <summary>
		/// Returns the student session directory but also creates it in case it does not exist yet.
		/// </summary>
		DirectoryInfo GetAndCreateStudentSessionFolder(string studentFullName, string studentBirthYear,
			DateTime sessionDate);

		/// <summary>
		/// Returns a path to a temporary file with an extension (if specified)
		/// NOTE: Makes a filename 10 characters long by default
		/// </summary>
		string GetNewTempFilePath(string extension = null, uint tempFilenameLength = 10);
	}
}
