using MelraLin.MotionCatalyst.DomainModel.Entities.Students;

namespace MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;

/// <summary>
/// Maps students and sessions to folders on disk, resolves stored relative paths and supplies
/// temp file paths.
/// </summary>
public interface IFileStorageService
{
    /// <summary>
    /// Resolves a path stored relative to the data root; a rooted path is returned as it is.
    /// </summary>
    string GetFilePath(string relativePath);

    /// <summary>
    /// Returns a path to a temporary file with an extension (if specified).
    /// NOTE: Makes a filename 10 characters long by default.
    /// </summary>
    string GetNewTempFilePath(string? extension = null, uint tempFilenameLength = 10);

    string GetStudentFolder(Student student);

    /// <summary>
    /// Does not create the folder. Use GetAndCreateStudentSessionFolder when the folder must exist.
    /// </summary>
    DirectoryInfo GetStudentSessionFolder(string? studentFullName, string studentBirthYear, DateTime sessionDate);

    /// <summary>
    /// Returns the student session directory but also creates it in case it does not exist yet.
    /// </summary>
    DirectoryInfo GetAndCreateStudentSessionFolder(string studentFullName, string studentBirthYear, DateTime sessionDate);
}
