/*
 * Builds the names and paths for student folders, session folders, temp files and data files.
 * Folder paths sit under the application's student directory and temp files under its temp
 * directory. Each name joins a shortened student name, a timestamp in a fixed format and optional
 * type or id suffixes, and is then sanitized. Folder paths are checked against a length limit and
 * throw PathTooLongException when it is exceeded. Only GetAndCreateStudentSessionFolder touches
 * the disk. The naming helpers are static, so they can be used without an instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Persistence.FileStorage;

namespace TelnoRen.Model.Persistence.FileStorage;

public sealed class FileStorageService : IFileStorageService
{
    /// <summary>
    /// Four-digit year, month and day, then hours, minutes and seconds with no separators, so names
    /// sort by time and contain no colons.
    /// </summary>
    private const string DateTimeFormat = "yyyy-MM-dd HHmmss";
    private const string DataFileExtension = ".pbuf";
    
    /// <summary>
    /// Maximum allowed directory path length, kept below the Windows MAX_PATH limit of 260 characters
    /// so that file names can still be appended to the directory path.
    /// </summary>
    private const int MaxAllowedDirectoryPath = 248;

    private readonly IApplicationPaths _applicationPaths;
    private readonly DirectoryInfo _studentsDir;

    public FileStorageService(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        // Read once here, so every student path uses the directory known at construction. TempDir,
        // by contrast, is read on each GetNewTempFilePath call.
        _studentsDir = _applicationPaths.StudentsDir;
    }

    public string GetNewTempFilePath(string? extension = null, uint tempFilenameLength = 10)
    {
        // The extension is appended verbatim, so callers must include the leading dot. With the
        // defaults the name is 10 random alphanumeric characters and has no extension.
        var filename = extension != null ? Random.Shared.GetRandomAlphaNumChars(tempFilenameLength) + extension : Random.Shared.GetRandomAlphaNumChars(tempFilenameLength);

        return Path.Combine(_applicationPaths.TempDir.FullName, filename);
    }

    /// <summary>
    /// Null or empty input is returned unchanged; other names go through Truncate with a limit of
    /// 35, which keeps folder and file names short.
    /// </summary>
    public static string TruncateFullStudentName(string? name) => string.IsNullOrEmpty(name) ? name : name.Truncate(35);

    private string GetCheckedStudentFolderPath(string studentFullName, string studentBirthYear)
    {
        var studentFolderName = GetStudentFolderName(studentFullName, studentBirthYear);
        // The sanitizing is done before the length check, so the limit applies to the exact string
        // that will be used on disk.
        var fullPath = Path.Combine(_studentsDir.FullName, studentFolderName).SanitizePath();

        if (fullPath.Length > MaxAllowedDirectoryPath)
        {
            throw new PathTooLongException(
                $"The generated student folder path exceeds the maximum allowed length of {MaxAllowedDirectoryPath} characters. " +
                $"Path: '{fullPath}'. Base directory: '{_studentsDir.FullName}', Student folder component: '{studentFolderName}'.");
        }

        return fullPath;
    }

    public string GetStudentFolder(Student student)
    {
        // A null name would otherwise reach GetStudentFolderName and fail there with a less
        // specific message.
        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName), "Student.FullName cannot be null.");
        }

        return GetCheckedStudentFolderPath(student.FullName, student.BirthYear);
    }

    public DirectoryInfo GetStudentSessionFolder(string? studentFullName, string studentBirthYear, DateTime sessionDate)
    {
        // A missing name maps every such session to one shared default student folder instead of
        // failing.
        studentFullName ??= "Default Golfer";

        var studentFolderPath = GetCheckedStudentFolderPath(studentFullName, studentBirthYear);
        var sessionFolderName = GetSessionFolderName(sessionDate);
        // The student folder was already checked, but appending the timestamp folder can push a
        // path that just fit over the 248 limit, so the check is repeated.
        var fullPath = Path.Combine(studentFolderPath, sessionFolderName).SanitizePath();

        if (fullPath.Length > MaxAllowedDirectoryPath)
        {
            throw new PathTooLongException(
                $"The generated student session folder path exceeds the maximum allowed length of {MaxAllowedDirectoryPath} characters. " +
                $"Path: '{fullPath}'.");
        }

        return new DirectoryInfo(fullPath);
    }

    public DirectoryInfo GetAndCreateStudentSessionFolder(string studentFullName, string studentBirthYear, DateTime sessionDate)
    {
        var dirInfo = GetStudentSessionFolder(studentFullName, studentBirthYear, sessionDate);
        // DirectoryInfo.Create does nothing if the folder exists, so calling this again for the
        // same session is harmless.
        dirInfo.Create();
        return dirInfo;
    }

    public static string GetTakeFileName(Take take)
    {
        // A take without a session or student still gets a name, under a fixed placeholder
        // student.
        var studentName = take.Session?.Student == null
            ? "Default Student"
            : TruncateFullStudentName(take.Session?.Student!.FullName);

        // Appending the take id keeps the names of two takes recorded in the same second apart.
        return $"{studentName} - {take.Date.ToString(DateTimeFormat)} - {take.id}".SanitizeFileName();
    }

    public static string GetVideoClipFileName(string studentFullName, IVideoSource? videoSource, DateTime date)
    {
        ArgumentNullException.ThrowIfNull(studentFullName, nameof(studentFullName));

        var filename = TruncateFullStudentName(studentFullName) + " - " + date.ToString(DateTimeFormat);

        if (videoSource == null)
        {
            return filename.SanitizeFileName();
        }

        // Source name and angle are added so that clips from several cameras in one take get
        // different names.
        filename = filename + " " + videoSource.Name + " " + videoSource.Angle;

        //make it a bit more identifiable for the user
        var id = videoSource.Identifier;

        //backup if identifier is empty
        if (string.IsNullOrEmpty(id))
        {
            return filename.SanitizeFileName();
        }

        // Only the first 2 bytes of the MD5 hash are used, giving 4 lowercase hex characters. This
        // is a short tag that separates sources sharing a name and angle, not a unique key.
        var hex = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(id)), 0, 2);
        filename = filename + " " + hex;
        return filename.SanitizeFileName();
    }

    private static string GetStudentFolderName(string studentFullName, string studentBirthYear)
    {
        ArgumentNullException.ThrowIfNull(studentFullName, nameof(studentFullName));
        // The result has the form name, space, then the birth year in parentheses. The same
        // student with a different birth year therefore gets a separate folder.
        return (TruncateFullStudentName(studentFullName) + " (" + studentBirthYear + ")").SanitizeFileName();
    }

    private static string GetSessionFolderName(DateTime sessionDate)
    {
        return sessionDate.ToString(DateTimeFormat).SanitizeFileName();
    }

    public static string GetPressureDataFileName(PressurePadIdentifier id, string studentFullName, DateTime takeDateTime)
    {
        return GetDataFileName(id.Identifier, "pressure", studentFullName, takeDateTime);
    }

    public static string GetForceDataFileName(ForcePlateIdentifier id, string studentFullName, DateTime takeDateTime)
    {
        return GetDataFileName(id.Identifier, "forceplate", studentFullName, takeDateTime);
    }

    public static string GetClubTrajectoryFileName(string studentFullName, DateTime takeDate)
    {
        // An empty id makes GetDataFileName leave out the "-id" part, so trajectory files end in
        // just the type and extension.
        return GetDataFileName("", "clubtrajectory", studentFullName, takeDate);
    }

    public static string GetBallTrajectoryFileName(string studentFullName, DateTime takeDate)
    {
        return GetDataFileName("", "balltrajectory", studentFullName, takeDate);
    }

    private static string GetDataFileName(string id, string dataType, string studentFullName, DateTime takeDateTime)
    {
        ArgumentNullException.ThrowIfNull(studentFullName, nameof(studentFullName));

        // A blank or whitespace id gives no suffix. Otherwise the dash is counted inside the
        // 18-character Truncate limit applied below, so at most 17 characters of the id itself
        // remain.
        var idPart = string.IsNullOrWhiteSpace(id) ? "" : "-" + id;

        // The result is cleaned with SanitizeFileName, like the other names.
        return ($"{TruncateFullStudentName(studentFullName)} - {takeDateTime.ToString(DateTimeFormat)}-{dataType}{idPart.Truncate(18)}{DataFileExtension}").SanitizeFileName();
    }
}
