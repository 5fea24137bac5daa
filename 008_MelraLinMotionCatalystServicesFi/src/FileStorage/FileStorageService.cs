/*
 * Builds the on-disk names and locations the application stores data under. Relative paths resolve
 * against the database directory and temporary files go under the temp directory. Student and
 * session folders nest under the students directory as '<name> (<birth year>)' and then a
 * timestamp folder. Every folder path passes through GetCheckedStudentFolderPath, which sanitizes
 * the path and rejects any path longer than MaxAllowedDirectoryPath. Static helpers build the file
 * names for takes, video clips and recorded data, using the same timestamp format and name
 * truncation. Only GetAndCreateStudentSessionFolder creates anything on disk.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Utils.Extensions;
using System.Security.Cryptography;
using System.Text;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils;
using TelnoRen.Installation.Info;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage;

public sealed class FileStorageService : IFileStorageService
{
    private readonly IApplicationPaths _applicationPaths;
    /// <summary>
    /// Read once in the constructor, so student folder paths use this cached value, while the other
    /// paths read _applicationPaths on each call.
    /// </summary>
    private readonly DirectoryInfo _studentsDir;

    /// <summary>
    /// One timestamp layout shared by session folder names and every file name built below; it
    /// contains no colon characters.
    /// </summary>
    private const string DateTimeFormat = "yyyy-MM-dd HHmmss";
    private const string DataFileExtension = ".pbuf";
    
    /// <summary>
    /// Maximum allowed path length used when validating generated directory paths.
    /// </summary>
    private const int MaxAllowedDirectoryPath = 248;

    public FileStorageService(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _studentsDir = _applicationPaths.StudentsDir;
    }

    public string GetFilePath(string relativePath)
    {
        // Throws on null, unlike GetPath. An empty string is not rooted, so it combines to the
        // database directory itself.
        ArgumentNullException.ThrowIfNull(relativePath, nameof(relativePath));
        if (Path.IsPathRooted(relativePath)) return relativePath;
        return Path.Combine(_applicationPaths.DatabaseDir.FullName, relativePath);
    }

    /// <summary>
    /// Resolves a root-relative path to a full path.
    /// Returns empty string if relativePath is null or empty.
    /// If already absolute, returns as-is.
    /// Otherwise combines with DatabaseDir.
    /// </summary>
    public string GetPath(string relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
            return string.Empty;
        if (Path.IsPathRooted(relativePath))
            return relativePath;
        return Path.Combine(_applicationPaths.DatabaseDir.FullName, relativePath);
    }

    /// <summary>
    /// The extension is appended as given, so callers include the leading dot. With the defaults
    /// the name is ten random alphanumeric characters with no extension.
    /// </summary>
    public string GetNewTempFilePath(string? extension = null, uint tempFilenameLength = 10)
    {
        var tempFilename = extension is not null
            ? Random.Shared.GetRandomAlphaNumChars(tempFilenameLength) + extension
            : Random.Shared.GetRandomAlphaNumChars(tempFilenameLength);
        return Path.Combine(_applicationPaths.TempDir.FullName, tempFilename);
    }

    public static string TruncateFullStudentName(string name)
    {
        // Null or empty names come back unchanged. Other names go through Truncate with a limit of
        // 35 and an ellipsis, which keeps folder and file names short.
        if (string.IsNullOrEmpty(name)) return name;
        return name.Truncate(35, "…");
    }

    /// <summary>
    /// Builds the full student folder path from the Students directory.
    /// Single source of truth for student folder path checks.
    /// </summary>
    /// <param name="studentFullName">Student's full name.</param>
    /// <param name="studentBirthYear">Student's birth year.</param>
    /// <returns>
    /// The full student folder path.
    /// </returns>
    /// <exception cref="PathTooLongException">
    /// Thrown when the generated directory path exceeds <see cref="MaxAllowedDirectoryPath"/> characters.
    /// </exception>
    private string GetCheckedStudentFolderPath(string studentFullName, string studentBirthYear)
    {
        // The whole path is sanitized before the length check, so the limit applies to the final
        // string.
        var studentFolderName = GetStudentFolderName(studentFullName, studentBirthYear);
        var studentFolder = PathHelper.SanitizePath(
            Path.Combine(_studentsDir.FullName, studentFolderName));

        // Example: if sanitizing leaves it unchanged, a 200-character students directory leaves
        // room for 47 characters of folder name after the separator before this throws.
        if (studentFolder.Length > MaxAllowedDirectoryPath)
        {
            throw new PathTooLongException(
                $"The generated student folder path exceeds the maximum allowed length of {MaxAllowedDirectoryPath} characters. " +
                $"Path: '{studentFolder}'. Base directory: '{_studentsDir.FullName}', Student folder component: '{studentFolderName}'.");
        }

        return studentFolder;
    }

    public string GetStudentFolder(Student student)
    {
        // Checked here so the exception names FullName, before GetStudentFolderName would reject
        // the null.
        if (student.FullName is null)
        {
            throw new ArgumentNullException(nameof(student.FullName), "Student.FullName cannot be null.");
        }

        return GetCheckedStudentFolderPath(student.FullName, student.BirthYear);
    }

    public DirectoryInfo GetStudentSessionFolder(string? studentFullName, string studentBirthYear, DateTime sessionDate)
    {
        // A missing name falls back to a fixed placeholder instead of throwing, unlike
        // GetStudentFolder.
        studentFullName ??= "Default Golfer";
        
        var studentFolder = GetCheckedStudentFolderPath(studentFullName, studentBirthYear);

        var sessionFolderName = GetSessionFolderName(sessionDate);
        var sessionFolder = PathHelper.SanitizePath(
            Path.Combine(studentFolder, sessionFolderName));

        // Checked again because appending the session timestamp can push a valid student folder
        // over the limit.
        if (sessionFolder.Length > MaxAllowedDirectoryPath)
        {
            throw new PathTooLongException(
                $"The generated student session folder path exceeds the maximum allowed length of {MaxAllowedDirectoryPath} characters. " +
                $"Path: '{sessionFolder}'.");
        }

        // Only describes the folder; nothing is created here.
        return new DirectoryInfo(sessionFolder);
    }

    public DirectoryInfo GetAndCreateStudentSessionFolder(string studentFullName, string studentBirthYear, DateTime sessionDate)
    {
        var folder = GetStudentSessionFolder(studentFullName, studentBirthYear, sessionDate);
        // Create does nothing when the folder already exists, so repeated calls for the same
        // session reuse it.
        folder.Create();
        return folder;
    }

    public static string GetTakeFileName(Take take)
    {
        // A take without a session or without a student gets a placeholder name. The take Id keeps
        // names distinct when the same student has several takes within the same second.
        var studentName =
            (take.Session?.Student == null)
                ? "Default Student"
                : TruncateFullStudentName(take.Session?.Student.FullName!);

        return PathHelper.SanitizeFileName($"{studentName} - {take.Date.ToString(DateTimeFormat)} - {take.Id}");
    }
    
    public static string GetVideoClipFileName(string studentFullName, IVideoSource? videoSource, DateTime date)
    {
        ArgumentNullException.ThrowIfNull(studentFullName, nameof(studentFullName));
        
        var studentName = $"{TruncateFullStudentName(studentFullName)} - {date.ToString(DateTimeFormat)}";

        if (videoSource is null)
            return PathHelper.SanitizeFileName(studentName);

        // Source name and angle separate clips from different sources that were recorded at the
        // same moment.
        studentName = studentName + $" {videoSource.Name} {videoSource.Angle}";

        var id = videoSource.Identifier;

        if (string.IsNullOrEmpty(id))
            return PathHelper.SanitizeFileName(studentName);

        // Keeps the first two bytes of the MD5 digest of the identifier as lowercase hex, which
        // gives four characters. These separate sources that share a name and angle without
        // putting the raw identifier in the file name.
        var hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(id)), 0, 2);

        studentName = studentName + $" {hash}";

        return PathHelper.SanitizeFileName(studentName);
    }

    private static string GetStudentFolderName(string studentFullName, string studentBirthYear)
    {
        ArgumentNullException.ThrowIfNull(studentFullName, nameof(studentFullName));
        return PathHelper.SanitizeFileName(
            TruncateFullStudentName(studentFullName) + " (" + studentBirthYear + ")");
    }

    private static string GetSessionFolderName(DateTime sessionDate)
    {
        return PathHelper.SanitizeFileName(sessionDate.ToString(DateTimeFormat));
    }

    public static string GetPressureDataFileName(PressurePadIdentifier id, string studentFullName, DateTime takeDateTime)
        => GetDataFileName(id.Identifier, "pressure", studentFullName, takeDateTime);
    
    public static string GetForceDataFileName(ForcePlateIdentifier id, string studentFullName, DateTime takeDateTime)
        => GetDataFileName(id.Identifier, "forceplate", studentFullName, takeDateTime);

    /// <summary>
    /// Passes an empty id, so the name carries no id suffix.
    /// </summary>
    public static string GetClubTrajectoryFileName(string studentFullName, DateTime takeDate)
        =>  GetDataFileName(
            "", 
            "clubtrajectory",
            studentFullName,
            takeDate);

    public static string GetBallTrajectoryFileName(string studentFullName, DateTime takeDate)
        =>  GetDataFileName(
            "", 
            "balltrajectory",
            studentFullName,
            takeDate);

    private static string GetDataFileName(string id, string dataType, string studentFullName, DateTime takeDateTime)
    {
        ArgumentNullException.ThrowIfNull(studentFullName, nameof(studentFullName));
        // Example: id 'A1' with type 'pressure' gives '<name> - <timestamp>-pressure-A1.pbuf'. A
        // blank id drops both the dash and the id. The suffix, including its dash, goes through
        // Truncate with a limit of 18.
        var idPart = string.IsNullOrWhiteSpace(id) ? "" : $"-{id}";
        return PathHelper.SanitizeFileName(
            $"{TruncateFullStudentName(studentFullName)} - {takeDateTime.ToString(DateTimeFormat)}-{dataType}{idPart.Truncate(18, "…")}{DataFileExtension}");
    }
}
