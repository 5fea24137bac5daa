using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Humanizer;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Utils.Extensions;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.Persistence.DB;

namespace TelnoRen.Model.Entities.Sessions;

/// <summary>
///     Extensions related to the <see cref="SessionStudent" /> and <see cref="SessionGroup" /> classes
/// </summary>
public static partial class SessionExtensions
{
    private static readonly Lock Lock = new();

    /// <summary>
    ///     Adds and saves the specified session to the specified student
    /// </summary>
    /// <param name="context"></param>
    /// <param name="studentId"></param>
    /// <param name="studentSession"></param>
    public static void AddSessionToStudent(this IScDbContext context, int studentId, SessionStudent studentSession)
    {
        ArgumentNullException.ThrowIfNull(studentSession);

        var student = context.Students.Find(studentId);
        // An unknown student is ignored silently, so CreateSessionForStudent then returns a
        // session that was never saved.
        if (student == null)
        {
            return;
        }

        // A session whose Id is already among the student's sessions is ignored. A new session has
        // Id 0 and only matches another unsaved one.
        var existing = student.Sessions.FirstOrDefault(x => x.Id == studentSession.Id);
        if (existing != null)
        {
            return;
        }

        studentSession.Student = student;
        student.Sessions.Add(studentSession);
        context.SessionStudents.UpdateAndSaveChanges(studentSession);
    }

    public static void UpdateStudentForTake(this IScDbContext context, Take take, int studentId)
    {
        ArgumentNullException.ThrowIfNull(take.Session);

        // Takes are regrouped by the exact session date and time. A destination session at another
        // time of day does not match, so a new one is created with the source date.
        var sessionForStudent = context.GetStudentSessionForStudentByDate(studentId, take.Session.Date) 
                                ?? context.CreateSessionForStudent(studentId, date: take.Session.Date);

        // the hardware data point to the original student, so we must update it to the new student
        take.Data = UpdateHardwareDataPathsForStudent(take.Data, take.Session, sessionForStudent.Student!);
       
        take.Session = sessionForStudent;
        // Reuse the tracked Club when one is already loaded, so EF does not start tracking a
        // second instance with the same key.
        take.Club = GetTrackedClub(context, take.Club);
        
        // The session is marked for update before the take is saved, so both changes go out in one
        // SaveChanges.
        context.SessionStudents.Update(take.Session);
        context.Takes.UpdateAndSaveChanges(take);
    }

    private static Club? GetTrackedClub(IScDbContext context, Club? club)
    {
        // Null and unsaved clubs (Id 0 or below) are returned as they are, because Find would not
        // locate them.
        if (club is not { Id: > 0 })
        {
            return club;
        }

        var entry = context.Entry(club);
        if (entry.State != EntityState.Detached)
        {
            return club;
        } 
        
        // Find returns the tracked instance or loads it. When the row is missing, the detached
        // club is returned unchanged.
        var trackedClub = context.Clubs.Find(club.Id);

        return trackedClub ?? club;
    }

    private static LaunchMonitorData UpdateLaunchMonitorDataPathForStudent(LaunchMonitorData data, SessionStudent srcSession, Student dstStudent)
    {
        ArgumentNullException.ThrowIfNull(srcSession);
        ArgumentNullException.ThrowIfNull(dstStudent);

        if (data == null)
        {
            // A null launch monitor becomes an empty object rather than staying null.
            return new LaunchMonitorData();
        }

        if (data.BallTrajectoryFilePathAbsolute != null)
        {
            data.BallTrajectoryFilePathAbsolute = GenerateNewFilePath(data.BallTrajectoryFilePathAbsolute, srcSession, dstStudent);
        }

        if (data.BallTrajectoryFilePath != null)
        {
            data.BallTrajectoryFilePath = GenerateNewFilePath(data.BallTrajectoryFilePath, srcSession, dstStudent);
        }

        if (data.ClubTrajectoryFilePathAbsolute != null)
        {
            data.ClubTrajectoryFilePathAbsolute = GenerateNewFilePath(data.ClubTrajectoryFilePathAbsolute, srcSession, dstStudent);
        }

        if (data.ClubTrajectoryFilePath != null)
        {
            data.ClubTrajectoryFilePath = GenerateNewFilePath(data.ClubTrajectoryFilePath, srcSession, dstStudent);
        }

        return data;
    }

    private static ICollection<VideoClip> UpdateVideoClipPathForStudent(ICollection<VideoClip> videos, SessionStudent srcSession, Student dstStudent)
    {
        ArgumentNullException.ThrowIfNull(srcSession);
        ArgumentNullException.ThrowIfNull(dstStudent);

        // An empty or null list is replaced by a new empty list, so the caller always gets a
        // non-null collection.
        if (videos == null || videos.Count == 0)
        {
            return [];
        }

        foreach (var video in videos)
        {
            if (video.VideoFilePathAbsolute != null)
            {
                video.VideoFilePathAbsolute = GenerateNewFilePath(video.VideoFilePathAbsolute, srcSession, dstStudent);
            }

            if (video.VideoFilePath != null)
            {
                video.VideoFilePath = GenerateNewFilePath(video.VideoFilePath, srcSession, dstStudent);
            }

            if (video.ThumbnailFilePathAbsolute != null)
            {
                video.ThumbnailFilePathAbsolute = GenerateNewFilePath(video.ThumbnailFilePathAbsolute, srcSession, dstStudent);
            }

            if (video.ThumbnailFilePath != null)
            {
                video.ThumbnailFilePath = GenerateNewFilePath(video.ThumbnailFilePath, srcSession, dstStudent);
            }
        }

        return videos;
    }

    private static ICollection<PressureData> UpdatePressurePadDataPathForStudent(ICollection<PressureData> data, SessionStudent srcSession, Student dstStudent)
    {
        ArgumentNullException.ThrowIfNull(srcSession);
        ArgumentNullException.ThrowIfNull(dstStudent);

        if (data == null)
        {
            return [];
        }

        foreach (var d in data)
        {
            if (d.FilePathAbsolute != null)
            {
                d.FilePathAbsolute = GenerateNewFilePath(d.FilePathAbsolute, srcSession, dstStudent);
            }

            if (d.FilePath != null)
            {
                d.FilePath = GenerateNewFilePath(d.FilePath, srcSession, dstStudent);
            }
        }

        return data;
    }

    private static ICollection<ForceData> UpdateForceDataPathForStudent(ICollection<ForceData> data, SessionStudent srcSession, Student dstStudent)
    {
        ArgumentNullException.ThrowIfNull(srcSession);
        ArgumentNullException.ThrowIfNull(dstStudent);

        if (data == null)
        {
            return [];
        }

        foreach (var d in data)
        {
            if (d.FilePathAbsolute != null)
            {
                d.FilePathAbsolute = GenerateNewFilePath(d.FilePathAbsolute, srcSession, dstStudent);
            }

            if (d.FilePath != null)
            {
                d.FilePath = GenerateNewFilePath(d.FilePath, srcSession, dstStudent);
            }
        }

        return data;
    }

    private static ICollection<MotionCapture> UpdateMotionCapturesForStudent(ICollection<MotionCapture> data, SessionStudent srcSession, Student dstStudent)
    {
        ArgumentNullException.ThrowIfNull(srcSession);
        ArgumentNullException.ThrowIfNull(dstStudent);

        if (data == null || data.Count == 0)
        {
            return [];
        }

        foreach (var d in data)
        {
            if (d.DataFilePathAbsolute != null)
            {
                d.DataFilePathAbsolute = GenerateNewFilePath(d.DataFilePathAbsolute, srcSession, dstStudent);
            }

            if (d.DataFilePath != null)
            {
                d.DataFilePath = GenerateNewFilePath(d.DataFilePath, srcSession, dstStudent);
            }
        }

        return data;
    }

    private static HardwareData UpdateHardwareDataPathsForStudent(HardwareData data, SessionStudent srcSession, Student dstStudent)
    {
        return new HardwareData
        {
            PressurePads = UpdatePressurePadDataPathForStudent(data.PressurePads, srcSession, dstStudent),
            ForcePlates = UpdateForceDataPathForStudent(data.ForcePlates, srcSession, dstStudent),
            LaunchMonitor = UpdateLaunchMonitorDataPathForStudent(data.LaunchMonitor, srcSession, dstStudent),
            Videos = UpdateVideoClipPathForStudent(data.Videos, srcSession, dstStudent),
            MotionCaptures = UpdateMotionCapturesForStudent(data.MotionCaptures, srcSession, dstStudent),
            Id = data.Id,
            Take = data.Take,
            SensorPlate = data.SensorPlate,
            IsLeftHanded = data.IsLeftHanded
        };
    }

    /// <summary>
    ///     Copy files from a given student session from a specified student.
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="fileStorageService">The service being used to obtain the actual folder path.</param>
    /// <param name="fileDeleteHelper"></param>
    /// <param name="srcTake"></param>
    /// <param name="dstStudentId">The id of the student to copy to.</param>
    /// <exception cref="OperationCanceledException"></exception>
    public static void CopyStudentFilesForTake(this IScDbContext context, IFileStorageService fileStorageService, IFileDeleteHelper fileDeleteHelper, Take srcTake, int dstStudentId)
    {
        ArgumentNullException.ThrowIfNull(srcTake.Session);

        if (dstStudentId == 0)
        {
            return; // no student? no copying!
        }

        var srcStudent = srcTake.Session.Student;
        var dstStudent = context.GetStudent(dstStudentId);

        var srcStudentFolder = new DirectoryInfo(fileStorageService.GetStudentFolder(srcStudent));
        var dstStudentFolder = new DirectoryInfo(fileStorageService.GetStudentFolder(dstStudent));

        var dstSessionFolder = fileStorageService.GetStudentSessionFolder(dstStudent.FullName, dstStudent.BirthYear, srcTake.Session.Date);
        var srcSessionFolder = fileStorageService.GetStudentSessionFolder(srcStudent.FullName, srcStudent.BirthYear, srcTake.Session.Date);

        // The destination folders are created before the same-path check, so even a cancelled copy
        // leaves them in place.
        dstStudentFolder.CreateIfNotExists();
        dstSessionFolder.CreateIfNotExists();

        // Both the session and the student folder must match before the copy is refused. Copying a
        // file onto itself would mark the only copy for deletion.
        if (DirectoryInfoExtensions.IsSameDirectoryPath(dstSessionFolder, srcSessionFolder) && DirectoryInfoExtensions.IsSameDirectoryPath(srcStudentFolder, dstStudentFolder))
        {
            throw new OperationCanceledException($"Source and destination are the same: {srcStudentFolder}");
        }

        // we dont care where the file source comes from, if the source folder doesnt exist, create it
        if (!srcSessionFolder.Exists)
        {
            Log.Model.Warn($"Failed to find source session folder {srcSessionFolder.Name} for {srcStudent.FullName}, attempting to create it");
            srcSessionFolder.CreateIfNotExists();
        }

        // we dont care where the file source comes from, if the source folder doesnt exist, create it
        if (!srcStudentFolder.Exists)
        {
            Log.Model.Warn($"Failed to find the source student folder for {srcStudent.FullName}, attempting to create it");
            srcStudentFolder.CreateIfNotExists();
        }

        CopyStudentFiles(fileDeleteHelper, srcTake, dstStudent, dstSessionFolder);
        // Pending deletions run here, after CopyStudentFiles has either finished or rethrown. On a
        // rollback this line is not reached, so marked files stay pending until the helper flushes
        // them elsewhere.
        fileDeleteHelper.DeletePendingFilesAndDirectories();
    }

    private static List<string> GetHardwareDataFilePathsForTake(Take take)
    {
        // The whole chain yields an empty list when Videos is null, even if other hardware lists
        // hold paths, because the leading ?. skips the Concat calls. Null and whitespace entries
        // are dropped, so for 2 videos with thumbnails and one ball trajectory the result holds 5
        // paths.
        return take.Data.Videos?
            .SelectMany(videoClip => new[] { videoClip.VideoFilePathAbsolute, videoClip.ThumbnailFilePathAbsolute })
            .Concat(take.Data.ForcePlates.Select(forceData => forceData.FilePathAbsolute))
            .Concat(take.Data.PressurePads.Select(pressureData => pressureData.FilePathAbsolute))
            .Concat(take.Data.MotionCaptures.Select(motionCapture => motionCapture.DataFilePathAbsolute))
            .ToList()
            ?.Concat(new List<string?> { take.Data.LaunchMonitor?.BallTrajectoryFilePathAbsolute, take.Data.LaunchMonitor?.ClubTrajectoryFilePathAbsolute })?
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s!)
            .ToList() ?? [];
    }

    private static void CopyStudentFiles(IFileDeleteHelper fileDeleteHelper, Take srcTake, Student dstStudent, DirectoryInfo dstSessionFolder)
    {
        var allFilePaths = GetHardwareDataFilePathsForTake(srcTake);
        var copiedFiles = new List<string>();
        var skippedFiles = new List<string>();

        // A take with no file paths at all is treated as an error rather than as nothing to copy.
        if (allFilePaths.Count == 0)
        {
            throw new ArgumentException("Data files tied to " + srcTake.Session?.Student?.FullName + " were not found");
        }

        // Only source files that still exist count toward the space check; missing ones add
        // nothing here but will make File.Copy throw later, which starts the rollback. The sum is
        // in bytes, so 3 files of 10, 20 and 30 MB need 60 MB free on the destination drive.
        var totalSize = allFilePaths.Where(File.Exists).Sum(f => new FileInfo(f).Length);

        // DriveInfo is built from the session folder path, so the free space checked is that of
        // the drive holding the destination, not the source.
        var drive = new DriveInfo(dstSessionFolder.FullName);
        if (drive.AvailableFreeSpace < totalSize)
        {
            throw new IOException("There is not enough disk space to copy student files").AddData(
                "Available space",
                drive.AvailableFreeSpace.Bytes().Humanize());
        }

        try
        {
            foreach (var fp in allFilePaths)
            {
                // The destination path is the source path with the student name and birth year
                // swapped, then combined under the session folder. Path.Combine returns the second
                // argument alone when it is rooted, so an absolute source path yields a rooted
                // destination and the session folder is ignored.
                var newFilePath = GenerateNewFilePath(fp, srcTake.Session!, dstStudent);
                var destPath = Path.Combine(dstSessionFolder.FullName, newFilePath);

                // An existing destination file is skipped and not added to copiedFiles, so a
                // rollback never deletes a file that was there before this copy.
                if (File.Exists(destPath))
                {
                    Log.Model.Info($"{destPath} already exists at destination. Skipping...");
                    skippedFiles.Add(fp);
                    continue;
                }

                // double check that the directory for the file also exists, we only created the sessionNN dir
                // the file can be /sessionNN/cams/cam1/tracking/file.mp4 (even multiple levels deeper)
                Directory.CreateDirectory(Path.GetDirectoryName(destPath)!);

                // ReSharper disable once UnusedVariable
                // we dont need the scope directly
                using var scope = Lock.EnterScope();

                // The copy runs under the static lock, so copies from concurrent calls never run
                // at the same time. Overwrite is true, but the existence check above already
                // skipped existing targets.
                File.Copy(fp, destPath, true);
                // Only files copied by this call are recorded, so the rollback below removes just
                // these.
                copiedFiles.Add(destPath);
            }
        }
        catch (Exception exc)
        {
            // Any failure, including a missing source file, rolls back: files copied so far are
            // marked for deletion and the exception is rethrown. The source files are not marked
            // in this case, so they stay.
            Log.Model.Warn(exc, "File copy failed, initiating rollback");

            foreach (var path in copiedFiles.Where(File.Exists))
            {
                fileDeleteHelper.MarkFileForDeletion(new FileInfo(path));
            }

            throw; // rethrow to notify the caller
        }

        // Source files are marked for deletion only after every copy succeeded, and skipped files
        // keep their source. Together with the caller's DeletePendingFilesAndDirectories this
        // turns the copy into a move.
        foreach (var file in allFilePaths.Except(skippedFiles))
        {
            fileDeleteHelper.MarkFileForDeletion(new FileInfo(file));
        }
    }

    /// <summary>
    /// Matches a whitespace character followed by a parenthesised run of digits, for example "
    /// (1990)" or " ()". It does not require four digits.
    /// </summary>
    [GeneratedRegex(@"(\s[(]\d*[)])")]
    private static partial Regex BirthYearRegex();

    private static string GenerateNewFilePath(string filePath, SessionStudent? srcStudentSession, Student dstStudent)
    {
        var srcStudent = srcStudentSession?.Student;
        // This throws for a missing source student, a missing session, an empty path or either
        // name being empty, so every Update...ForStudent helper can throw while it rewrites paths.
        CheckParamsAndThrowIfNull(filePath, srcStudentSession, dstStudent, srcStudent);

        // The name is replaced before the birth year, because the year-insertion fallback looks
        // for the destination name and would miss it otherwise.
        var updatedName = ReplaceStudentName(filePath, srcStudent!, dstStudent);
        var withNewBirthYear = ReplaceStudentBirthYear(updatedName, dstStudent);

        return withNewBirthYear;
    }

    private static string ReplaceStudentName(string filePath, Student srcStudent, Student dstStudent)
    {
        if (!string.IsNullOrEmpty(srcStudent.FullName)
            && filePath.Contains(srcStudent.FullName)
            && !string.IsNullOrEmpty(dstStudent.FullName))
        {
            // String.Replace is ordinal and replaces every occurrence, including a name embedded
            // in a longer word or folder name.
            return filePath.Replace(srcStudent.FullName, dstStudent.FullName);
        }

        return filePath;
    }

    private static string ReplaceStudentBirthYear(string filePath, Student dstStudent)
    {
        // A null birth year gives " ()", so a path may end up with empty brackets.
        var birthYearSubstitute = " (" + (dstStudent.BirthYear ?? string.Empty) + ")";
        var match = BirthYearRegex().Match(filePath);

        if (match.Success)
        {
            // Replace swaps every occurrence of the matched text, not only the first. With "Ann
            // Lee (1990)/Ann Lee (1990)_1.mp4" and birth year 1985, both become " (1985)".
            return filePath.Replace(match.Value, birthYearSubstitute);
        }

        // the above did not match on file-paths that did not already have the birth year,
        // let us insert the birth year following first instance of the full name

        if (string.IsNullOrEmpty(dstStudent.FullName)
            || !filePath.Contains(dstStudent.FullName))
        {
            return filePath; // fallback
        }

        // replace ending of first occurrence
        var insertionPoint = filePath.LastIndexOf(dstStudent.FullName, StringComparison.InvariantCulture) + dstStudent.FullName.Length;
        var withBirthYear = filePath.Insert(insertionPoint, birthYearSubstitute);
        return withBirthYear;
    }

    private static void CheckParamsAndThrowIfNull(string filePath, ISession? srcSession, Student dstStudent, Student? srcStudent)
    {
        if(srcStudent == null)
        {
            throw new ArgumentException("Source student is null", nameof(srcStudent));
        }

        if(srcSession == null)
        {
            throw new ArgumentException("Source session is null", nameof(srcSession));
        }

        if (dstStudent == null)
        {
            throw new ArgumentException("Destination student is null", nameof(dstStudent));
        }

        if (string.IsNullOrEmpty(filePath))
        {
            throw new ArgumentException("Filename is empty", nameof(filePath));
        }

        if (string.IsNullOrEmpty(dstStudent.FullName))
        {
            throw new ArgumentException("Destination student is missing a name", nameof(dstStudent));
        }

        if (string.IsNullOrEmpty(srcStudent.FullName))
        {
            throw new ArgumentException("Source student is missing a name", nameof(srcStudent));
        }
    }

    /// <summary>
    ///     Creates a session for the given group and saves the session to the database
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="studentGroupId"></param>
    /// <param name="sessionType"></param>
    /// <param name="testSetName"></param>
    /// <returns></returns>
    public static SessionGroup CreateSessionForGroup(
        this IScDbContext context,
        int studentGroupId,
        SessionTypeEnum sessionType = SessionTypeEnum.Model,
        string? testSetName = null)
    {
        // Group sessions store the older type names, which are the reverse of the mapping in
        // ToStudentSessionType.
        sessionType = sessionType switch
        {
            SessionTypeEnum.Swing => SessionTypeEnum.Model,
            SessionTypeEnum.Put => SessionTypeEnum.Validation,
            _ => sessionType
        };

        var session = new SessionGroup
        {
            Type = sessionType,
            TestSetName = testSetName
        };

        return context.AddSessionToGroup(studentGroupId, session);
    }

    public static SessionTypeEnum ToStudentSessionType(this SessionTypeEnum sessionType)
    {
        return sessionType switch
        {
            SessionTypeEnum.Model => SessionTypeEnum.Swing,
            SessionTypeEnum.Validation => SessionTypeEnum.Put,
            _ => sessionType
        };
    }

    /// <summary>
    ///     Creates a session for the given student and saves the session to the database
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="studentId"></param>
    /// <param name="sessionType"></param>
    /// <param name="testSetName"></param>
    /// <param name="date"></param>
    /// <returns></returns>
    public static SessionStudent CreateSessionForStudent(
        this IScDbContext context,
        int studentId,
        SessionTypeEnum sessionType = SessionTypeEnum.Swing,
        string? testSetName = null,
        DateTime? date = null)
    {
        // if we get as Model, replace by Swing (old to new)
        sessionType = sessionType.ToStudentSessionType();

        var session = new SessionStudent
        {
            Type = sessionType,
            TestSetName = testSetName,
            Date = date ?? DateTime.Now
        };

        context.AddSessionToStudent(studentId, session);
        return session;
    }

    /// <summary>
    ///     Deletes all empty sessionss in the database
    /// </summary>
    /// <param name="context">The operating database context</param>
    public static void DeleteEmptySessions(this IScDbContext context)
    {
        // Passing an empty collection hands off to an overload that takes a collection.
        context.DeleteEmptySessions([]);
    }

    /// <summary>
    ///     Deletes every student and group session that has no takes, except the sessions in
    ///     <paramref name="sessionsInUse"/> (an open session may be empty until its first take).
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="sessionsInUse">Sessions to keep even when empty</param>
    public static void DeleteEmptySessions(this IScDbContext context, IReadOnlyList<ISession> sessionsInUse)
    {
        ArgumentNullException.ThrowIfNull(sessionsInUse);

        var emptyStudentSessions = context.SessionStudents
            .Where(s => !context.Takes.Any(t => t.Session != null && t.Session.Id == s.Id))
            .ToList();
        var emptyGroupSessions = context.SessionGroups
            .Where(s => !context.Takes.Any(t => t.GroupSession != null && t.GroupSession.Id == s.Id))
            .ToList();

        foreach (var session in emptyStudentSessions.Where(s => !sessionsInUse.Any(s.IsSameSessionAs)))
        {
            context.DeleteStudentSession(session.Id);
        }

        foreach (var session in emptyGroupSessions.Where(s => !sessionsInUse.Any(s.IsSameSessionAs)))
        {
            context.DeleteGroupSession(session.Id);
        }

        // DeleteStudentSession leaves the save to its caller.
        context.SaveChanges();
    }

    /// <summary>
    ///     Checks if two sessions are the same
    /// </summary>
    /// <param name="session"></param>
    /// <param name="other"></param>
    /// <returns></returns>
    public static bool IsSameSessionAs(this ISession session, ISession? other)
    {
        if (session == null || other == null)
        {
            return false;
        }

        // Ids are compared only within the same session type, because student and group sessions
        // may share Id values.
        var typesAreTheSame = session is SessionStudent && other is SessionStudent ||
                              session is SessionGroup && other is SessionGroup;

        return typesAreTheSame && session.Id == other.Id;
    }

    /// <summary>
    ///     Deletes the given group session from the database
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="id"></param>
    public static void DeleteGroupSession(this IScDbContext context, int id)
    {
        Log.Model.Debug("Delete group session #" + id);
        var session = context.SessionGroups.Find(id);
        if (session == null)
        {
            return;
        }

        // remove relationship to each take
        var groupSessionTakes = context.Takes.Where(t => t.GroupSession != null && t.GroupSession.Id == id).ToList();
        foreach (var t in groupSessionTakes)
        {
            t.GroupSession = null;
            context.Takes.Update(t);
        }

        // This assumes StudentGroup is loaded; a null StudentGroup throws here.
        session.StudentGroup.Sessions.Remove(session);
        context.SessionGroups.RemoveAndSaveChanges(session);
    }

    /// <summary>
    ///     Deletes the given session from the database
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="session"></param>
    /// <exception cref="NotImplementedException"></exception>
    public static void DeleteSession(this IScDbContext context, ISession session)
    {
        ArgumentNullException.ThrowIfNull(session);

        if (session is SessionStudent)
        {
            context.DeleteStudentSession(session.Id);
        }
        else if (session is SessionGroup)
        {
            context.DeleteGroupSession(session.Id);
        }
        else
        {
            throw new NotImplementedException("IStudentOrGroupSession type: " + session.GetType());
        }
    }

    /// <summary>
    ///     Deletes the given student session from the database
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="id"></param>
    public static void DeleteStudentSession(this IScDbContext context, int id)
    {
        Log.Model.Debug("Delete student session #" + id);
        // get session
        var session = context.SessionStudents.Find(id);
        if (session == null)
        {
            return;
        }

        // find all takes with this session id
        var sessionTakeIds = context.Takes
            .Where(t => t.Session != null && t.Session.Id == id)
            .Select(t => t.Id)
            .ToList();

        // The takes are deleted before the session itself is removed.
        context.DeleteTakes(sessionTakeIds);

        session.Student?.Sessions.Remove(session);
        // Unlike the group variant, this does not save; the caller must call SaveChanges.
        context.SessionStudents.Remove(session);
    }

    /// <summary>
    ///     Gets the date of the latest session for this student
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="studentId">The student identifier.</param>
    /// <returns></returns>
    public static DateTime GetLatestSessionDateForStudent(this IScDbContext context, int studentId)
    {
        // When a student has no sessions, the current time is returned instead of a missing value.
        return context.SessionStudents
            .Where(w => w.Student.Id == studentId)
            .OrderByDescending(o => o.Date)
            .ToList()
            .FirstOrDefault()?.Date ?? DateTime.Now;
    }

    /// <summary>
    ///     Gets a list of take ids for a session
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="session"></param>
    /// <returns></returns>
    public static List<int> GetAllTakeIDsForSession(this IScDbContext context, ISession session)
    {
        ArgumentNullException.ThrowIfNull(session);

        var sessionId = session.Id;
        return session switch
        {
            SessionStudent => context.Takes.Where(t => t.Session.Id == sessionId).Select(t => t.Id).ToList(),
            SessionGroup => context.Takes.Where(t => t.GroupSession.Id == sessionId).Select(t => t.Id).ToList(),
            _ => throw new ArgumentException($"{nameof(GetAllTakeIDsForSession)}: session={session}")
        };
    }

    /// <summary>
    ///     Gets a list of takes ids for a session
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="session"></param>
    /// <returns></returns>
    public static List<Take> GetAllTakesForSession(this IScDbContext context, ISession session)
    {
        ArgumentNullException.ThrowIfNull(session);

        var sessionId = session.Id;
        return session switch
        {
            SessionStudent => context.Takes.Where(w => w.Session.Id == sessionId).ToList(),
            SessionGroup => context.Takes.Where(w => w.GroupSession.Id == sessionId).ToList(),
            _ => throw new ArgumentException($"{nameof(GetAllTakeIDsForSession)}: session={session}")
        };
    }

    /// <summary>
    ///     Gets the group session for a given id
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="groupSessionId"></param>
    /// <returns></returns>
    public static SessionGroup? GetGroupSession(this IScDbContext context, int groupSessionId)
    {
        return context.SessionGroups.Find(groupSessionId);
    }

    /// <summary>
    ///     Gets a group session ID from a take ID
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="takeID"></param>
    /// <returns></returns>
    public static int? GetGroupSessionIDForTakeID(this IScDbContext context, int takeID)
    {
        var take = context.Takes.FirstOrDefault(t => t.Id == takeID);
        // ReSharper disable once ConvertToNullCoalescingCompoundAssignment - not possible in EF
        return take?.GroupSessionId ?? take?.GroupSession?.Id;
    }

    /// <summary>
    ///     Returns the IDs of sessions for a given student group sorted by last date first.
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="groupId">The group id.</param>
    /// <returns>List of Ids</returns>
    public static List<int> GetGroupSessionIdsForGroupId(this IScDbContext context, int groupId)
    {
        return context.SessionGroups
            .Where(s => s.StudentGroup.Id == groupId)
            .OrderByDescending(s => s.Date)
            .Select(s => s.Id)
            .ToList();
    }

    /// <summary>
    ///     Gets a group session result from the database
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="studentGroupId"></param>
    /// <param name="groupSessionId"></param>
    /// <param name="clubs"></param>
    /// <param name="studentGroupName"></param>
    /// <returns></returns>
    public static GroupSessionResult? GetGroupSessionResult(
        this IScDbContext context,
        int studentGroupId,
        int groupSessionId,
        IList<Club> clubs,
        string studentGroupName)
    {
        var session = context.GetGroupSession(groupSessionId);
        if (session == null)
        {
            return null;
        }

        var takes = session.Takes;
        var result = new List<TakeResult>();

        foreach (var take in takes)
        {
            var clubId = take.Club?.Id;
            var sessionid = take.Session?.Id;
            var isLeftHanded = take.IsLeftHanded;

            // A take without a student session is labelled with the group name.
            var studentFullname = take.Session?.Student?.FullName ?? session.StudentGroup.Name;

            var strokeData = context.StrokesData.Find(take.Id);

            var club = clubs.FirstOrDefault(c => c.Id == clubId);

            // A club that is unknown or missing falls back to the GenericFake club with the lowest
            // Id, then to an empty name.
            var clubName = club?.Name ??
                clubs.Where(c => c.Type == ClubTypeEnum.GenericFake).OrderBy(c => c.Id).FirstOrDefault()?.Name ?? "";

            var videoClips = context.VideoClips.Where(v => v.HardwareDataId == take.Id).ToList();

            result.Add(GetTakeResult(
                context,
                take,
                sessionid,
                groupSessionId,
                session.Date,
                club,
                clubName,
                studentFullname,
                isLeftHanded,
                videoClips,
                strokeData?.LaunchData,
                strokeData?.LandingFlatImpact));
        }


        return new GroupSessionResult(
            studentGroupId,
            groupSessionId,
            session.Type,
            studentGroupName,
            session.Date,
            result);
    }

    /// <summary>
    ///     Gets a session from the database.
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="sessionId">The session id.</param>
    /// <returns></returns>
    public static SessionStudent? GetStudentSession(this IScDbContext context, int sessionId)
    {
        return context.SessionStudents.Find(sessionId);
    }

    /// <summary>
    ///     Gets a session for student by the specified date, or null if not found.
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="studentId">The student id.</param>
    /// <param name="date">The date.</param>
    /// <returns></returns>
    public static SessionStudent? GetStudentSessionForStudentByDate(this IScDbContext context, int studentId, DateTime date)
    {
        // The date is compared for equality down to the stored precision, not by calendar day.
        return context.SessionStudents.FirstOrDefault(s => s.Student.Id.Equals(studentId) && s.Date.Equals(date));
    }

    /// <summary>
    ///     Gets a student session ID from a take ID
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="takeID"></param>
    /// <returns></returns>
    public static int? GetStudentSessionIDForTakeID(this IScDbContext context, int takeID)
    {
        var take = context.Takes.FirstOrDefault(t => t.Id == takeID);

        return take?.Session?.Id;
    }

    /// <summary>
    ///     Gets the ids of student sessions by student id.
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="studentId">The student id.</param>
    /// <returns></returns>
    public static List<int> GetStudentSessionIdsForStudentId(this IScDbContext context, int studentId)
    {
        return context.SessionStudents
            .Where(s => s.Student.Id == studentId)
            .OrderByDescending(s => s.Date)
            .Select(s => s.Id)
            .ToList();
    }

    /// <summary>
    ///     Gets a student session result from the database.
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="sessionId"></param>
    /// <param name="clubs"></param>
    /// <param name="student"></param>
    /// <returns></returns>
    public static StudentSessionResult? GetStudentSessionResult(this IScDbContext context, int sessionId,
        IList<Club> clubs, Student student)
    {
        var session = context.GetStudentSession(sessionId);
        if (session == null)
        {
            return null;
        }

        var takes = session.Takes;
        var result = new List<TakeResult>();

        foreach (var take in takes)
        {
            var clubId = take.Club?.Id;

            var videoClips = context.VideoClips.Where(w => w.HardwareDataId == take.Id).ToList();

            var strokeData = context.StrokesData.Find(take.Id);

            var club = clubs.FirstOrDefault(c => c.Id == clubId);
            var clubName = club?.Name ??
                clubs.Where(c => c.Type == ClubTypeEnum.GenericFake).OrderBy(c => c.Id).FirstOrDefault()?.Name ?? "";

            result.Add(GetTakeResult(
                context,
                take,
                session.Id,
                null,
                session.Date,
                club,
                clubName,
                student.FullName,
                take.IsLeftHanded,
                videoClips,
                strokeData?.LaunchData,
                strokeData?.LandingFlatImpact));
        }

        return new StudentSessionResult(
            sessionId,
            session.Type,
            student.FullName,
            session.Date,
            result);
    }

    /// <summary>
    ///     Gets a list of takes without ratings for a session
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="session"></param>
    /// <returns></returns>
    public static List<Take> GetTakesWithoutRatingFromSession(this IScDbContext context, ISession session)
    {
        ArgumentNullException.ThrowIfNull(session);

        var sessionId = session.Id;
        return session switch
        {
            SessionStudent => context.Takes.Where(t => t.Session.Id == sessionId && t.Rating == RatingEnum.None).ToList(),
            SessionGroup => context.Takes.Where(t => t.GroupSession.Id == sessionId && t.Rating == RatingEnum.None)
                .ToList(),
            _ => throw new ArgumentException($"{nameof(GetTakesWithoutRatingFromSession)}: session={session}")
        };
    }

    /// <summary>
    ///     Gets a list of takes with ratings for a session
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="session"></param>
    /// <returns></returns>
    public static List<Take> GetTakesWithRatingFromSession(this IScDbContext context, ISession session)
    {
        ArgumentNullException.ThrowIfNull(session);

        var sessionId = session.Id;
        return session switch
        {
            SessionStudent => context.Takes.Where(t => t.Session.Id == sessionId && t.Rating != RatingEnum.None).ToList(),
            SessionGroup => context.Takes.Where(t => t.GroupSession.Id == sessionId && t.Rating != RatingEnum.None).ToList(),
            _ => throw new ArgumentException($"{nameof(GetTakesWithRatingFromSession)}: session={session}")
        };
    }

    /// <summary>
    ///     Adds the specified session to the specipic group
    /// </summary>
    /// <param name="context">The operating database context</param>
    /// <param name="groupId"></param>
    /// <param name="groupSession"></param>
    private static SessionGroup AddSessionToGroup(this IScDbContext context, int groupId, SessionGroup groupSession)
    {
        ArgumentNullException.ThrowIfNull(groupSession);

        var group = context.StudentGroups.Find(groupId);
        if (group == null)
        {
            // When the group is not found, the unsaved session is returned as is, and callers
            // cannot tell it was not stored.
            Log.Model.Warn("Group not found.");
            return groupSession;
        }

        var existing = group.Sessions.FirstOrDefault(x => x.Id == groupSession.Id);
        if (existing != null)
        {
            Log.Model.Warn("Already added.");
            // The session already in the group is returned instead of the one passed in.
            return existing;
        }

        groupSession.StudentGroup = group;
        group.Sessions.Add(groupSession);
        context.SessionGroups.UpdateAndSaveChanges(groupSession);
        return groupSession;
    }

    private static int GetIDForSession(ISession session)
    {
        if (session is SessionStudent sesStu1)
        {
            return sesStu1.Id;
        }

        if (session is SessionGroup sesGrp1)
        {
            return sesGrp1.Id;
        }

        // Only the two known session types have an Id here; any other ISession throws.
        throw new ArgumentException("Unable to get ID from session object");
    }

    /// <summary>
    /// Builds the summary of one take of a session listing, from the values the caller has already
    /// looked up (session ids and date, club and the club name to show, student name, clips and
    /// launch/landing data). As for a single take, an Unspecified activity is replaced by the sport
    /// default and written back.
    /// </summary>
    private static TakeResult GetTakeResult(
        IScDbContext context,
        Take take,
        int? studentSessionId,
        int? groupSessionId,
        DateTime sessionDate,
        Club? club,
        string clubName,
        string studentName,
        bool isLeftHanded,
        IList<VideoClip>? videoClips,
        LaunchData? launchData,
        LandingData? landingFlatImpact)
    {
        var activity = take.Activity;
        if (activity == ActivityEnum.Unspecified)
        {
            activity = MelraLin.Common.ActivityFallbackLogic.GetDefaultActivityEnumBySport(take.SportID);
            TelnoRen.Model.Entities.Activities.ActivityFavoriteExtensions.UpdateActivityForTake(context, take.Id, activity);
        }

        var sessionType = take.Session?.Type;
        var result = new TakeResult
        {
            ClubID = club?.Id,
            ClubName = clubName,
            Comments = take.Comment,
            Rating = (TelnoRen.Model.Interfaces.RatingEnum)take.Rating,
            Date = take.Date,
            GroupSessionID = groupSessionId,
            Id = take.Id,
            IsStudentLeftHanded = isLeftHanded,
            Recorded = take.Date,
            SessionDate = sessionDate,
            SessionMode = sessionType is MelraLin.DomainModel.Session.SessionTypeEnum.Scanned or MelraLin.DomainModel.Session.SessionTypeEnum.Fitting
                ? TelnoRen.Model.Interfaces.SessionModeEnum.Fitting
                : TelnoRen.Model.Interfaces.SessionModeEnum.Training,
            StudentSessionID = studentSessionId,
            StudentName = studentName,
            VideoClips = videoClips?.ToList(),
            Sport = take.SportID,
            Activity = activity,
            LaunchMonitorType = take.Data.LaunchMonitor?.DeviceType ?? MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.Unknown,
            PelviRaShaft =
                Enum.TryParse(take.ShaftFitting?.Shaft, true, out MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa.PelviRaShaftEnum shaft)
                    ? shaft
                    : (MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa.PelviRaShaftEnum?)null,
            StationId = take.StationId
        };

        result.UpdateWithLaunchData(launchData);
        result.UpdateWithLandingData(landingFlatImpact);
        return result;
    }
}
