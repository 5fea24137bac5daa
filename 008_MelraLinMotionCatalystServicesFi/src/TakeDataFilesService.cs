/*
 * Builds the storage paths for per-take sensor files (ball and club trajectories, force plate,
 * pressure pad, motion capture and video) inside a student-session folder that the injected
 * storage service resolves. It also writes and reads those files through format-specific
 * serializers. Overloads that take a Student resolve the folder and file name first, then delegate
 * to an overload that takes a directory or FileInfo, which does the actual write. Replaced media
 * and trajectory files are handed to the delete helper to be marked rather than deleted inline.
 * Separate correction methods patch loaded force and pressure data for particular sensor plate
 * versions.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Utils.Extensions;
using static MelraLin.Utils.NetFx.Extensions.StringExtensions;
using MelraLin.Utils.Profiling;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.LaunchMonitor;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.MotionCapture;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.PressurePad;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace MelraLin.MotionCatalyst.Services.Files;

public sealed class TakeDataFilesService : ITakeDataFilesService
{
    private readonly IFileStorageService _fileStorageService;
    /// <summary>
    /// Deleting lesson media, video clip media and old trajectory paths goes through this helper's
    /// MarkFileForDeletion. Overwritten or partially written sensor files are removed directly with
    /// FileInfo.Delete instead.
    /// </summary>
    private readonly IFileDeleteHelper _fileDeleteHelper;

    public TakeDataFilesService(IFileStorageService fileStorageService, IFileDeleteHelper fileDeleteHelper)
    {
        this._fileStorageService = fileStorageService;
        this._fileDeleteHelper = fileDeleteHelper;
    }

    /// <summary>
    /// Optional factories that open a write stream for a path. Force saves assign the force factory
    /// to the serializer's CreateFile only when it is set. Pressure saves pass the pressure factory
    /// to SaveDataToDisk as is, even when it is null. Being internal and init-only, they can only
    /// be supplied in an object initializer from inside the assembly.
    /// </summary>
    internal Func<string, Stream>? OpenPressureFileForWrite { get; init; }
    internal Func<string, Stream>? OpenForceFileForWrite { get; init; }

    public void DeleteLessonFiles(Lesson entity)
    {
        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(DeleteLessonFiles));
        // Video and thumbnail names that are null, empty or whitespace are skipped. Any exception,
        // including a path the FileInfo constructor rejects, is logged and swallowed. A failure on
        // the video name therefore also skips the thumbnail.
        try
        {
            if (!string.IsNullOrWhiteSpace(entity.VideoFilename))
            {
                this._fileDeleteHelper.MarkFileForDeletion(new FileInfo(entity.VideoFilename));
            }

            if (!string.IsNullOrWhiteSpace(entity.ThumbnailFilename))
            {
                this._fileDeleteHelper.MarkFileForDeletion(new FileInfo(entity.ThumbnailFilename));
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Error deleting files.");
        }
    }

    /// <param name="videoClip">Video clip to delete.</param>
    public void DeleteVideoClipFiles(VideoClip videoClip)
    {
        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(DeleteVideoClipFiles));
        // Unlike DeleteLessonFiles, only null paths are skipped here. An empty string reaches the
        // FileInfo constructor, throws, and is logged by the catch below, which also abandons the
        // thumbnail.
        try
        {
            if (videoClip.VideoFilePathAbsolute != null)
            {
                this._fileDeleteHelper.MarkFileForDeletion(new FileInfo(videoClip.VideoFilePathAbsolute));
            }

            if (videoClip.ThumbnailFilePathAbsolute != null)
            {
                this._fileDeleteHelper.MarkFileForDeletion(new FileInfo(videoClip.ThumbnailFilePathAbsolute));
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Error deleting files.");
        }
    }

    /// <summary>
    /// Actually saves files to disk, module path. Returns the path of the file created.
    /// </summary>
    public string SaveBallTrajectoryToFile(Student student, DateTime studentSessionDateTime, DateTime takeDateTime, IReadOnlyList<BallTrajectoryPoint> data, string? oldFilePathToDelete = null)
    {
        ArgumentNullException.ThrowIfNull(student);
        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(SaveBallTrajectoryToFile));
        // The null check on FullName comes after this lookup, so a null name is first passed to
        // GetStudentSessionFolder. What that service does with null decides whether the
        // ArgumentNullException below is ever reached.
        var ssDir = this._fileStorageService.GetStudentSessionFolder(student.FullName, student.BirthYear, studentSessionDateTime);

        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName));
        }
        // Delegates to the directory-based overload, which derives the file name, writes the file
        // and handles old-path cleanup.
        return this.SaveBallTrajectoryToFile(ssDir, student.FullName, takeDateTime, data, oldFilePathToDelete); ;
    }

    /// <summary>
    /// Actually saves files to disk, module path. Returns the path of the file created.
    /// </summary>
    public string SaveBallTrajectoryToFile(DirectoryInfo studentSessionDir, string studentFullName, DateTime takeDateTime, IReadOnlyList<BallTrajectoryPoint> data, string? oldFilePathToDelete = null)
    {
        ArgumentNullException.ThrowIfNull(studentSessionDir);
        ArgumentNullException.ThrowIfNull(studentFullName);
        ArgumentNullException.ThrowIfNull(data);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(SaveBallTrajectoryToFile));
        // The file name comes from the static FileStorageService helper, using the student's name
        // and take time. The session directory only supplies the folder.
        var fileName = FileStorageService.GetBallTrajectoryFileName(studentFullName, takeDateTime);
        var absPath = Path.Combine(studentSessionDir.FullName, fileName);
        Log.Model.Info("Write to: " + absPath);

        // The new file is written before any deletion, so if serialization throws, the old file is
        // left untouched.
        BallTrajectorySerializer.WriteProtobufFile(absPath, data);

        // Old-file cleanup needs three conditions: a previous path was given, it differs from the
        // new path by IsSameFilePath, and it still exists. For example, a take re-saved under a
        // new take time writes the new name and marks the old one. When the paths match, marking
        // would target the file just written, so it is skipped.
        if (oldFilePathToDelete != null)
        {
            if (!oldFilePathToDelete.IsSameFilePath(absPath))
            {
                if (File.Exists(oldFilePathToDelete))
                {
                    Log.Model.Warn("Delete data file at old path: " + oldFilePathToDelete);
                    this._fileDeleteHelper.MarkFileForDeletion(new FileInfo(oldFilePathToDelete));
                }
            }
        }

        return absPath;
    }

    /// <summary>
    /// Actually saves files to disk. Returns the path of the file created.
    /// </summary>
    /// <param name="file">File to write.</param>
    /// <param name="data">Data to be written.</param>
    public string SaveBallTrajectoryToFile(FileInfo file, IReadOnlyList<BallTrajectoryPoint> data)
    {
        ArgumentNullException.ThrowIfNull(file);
        ArgumentNullException.ThrowIfNull(data);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(SaveBallTrajectoryToFile));
        Log.Model.Info("Write to: " + file);

        // Writes to exactly the given file, with no name derivation and no old-file cleanup. The
        // returned value is FullName, the absolute form of the path.
        var filePath = file.FullName;
        BallTrajectorySerializer.WriteProtobufFile(filePath, data);
        return filePath;
    }

    /// <summary>
    /// Actually saves files to disk, module path. Returns the path of the file created.
    /// </summary>
    public string SaveClubTrajectoryToFile(Student student, DateTime studentSessionDateTime, DateTime takeDateTime, IReadOnlyList<ClubTrajectoryPoint> data, string? oldFilePathToDelete = null)
    {
        ArgumentNullException.ThrowIfNull(student);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(SaveClubTrajectoryToFile));
        // As in the ball trajectory overload, the folder lookup runs before FullName is checked
        // for null.
        var ssDir = this._fileStorageService.GetStudentSessionFolder(student.FullName, student.BirthYear, studentSessionDateTime);

        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName));
        }
        return this.SaveClubTrajectoryToFile(ssDir, student.FullName, takeDateTime, data, oldFilePathToDelete);
    }

    /// <summary>
    /// Actually saves files to disk, module path. Returns the path of the file created.
    /// </summary>
    public string SaveClubTrajectoryToFile(DirectoryInfo studentSessionDir, string studentFullName, DateTime takeDateTime, IReadOnlyList<ClubTrajectoryPoint> data, string? oldFilePathToDelete = null)
    {
        ArgumentNullException.ThrowIfNull(studentSessionDir);
        ArgumentNullException.ThrowIfNull(studentFullName);
        ArgumentNullException.ThrowIfNull(data);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(SaveClubTrajectoryToFile));

        // Club files follow the same layout as ball files: a name from the take time and student
        // name, placed in the session directory.
        var fileName = FileStorageService.GetClubTrajectoryFileName(studentFullName, takeDateTime);
        var absPath = Path.Combine(studentSessionDir.FullName, fileName);
        Log.Model.Info("Write to: " + absPath);

        // Written first, so a failed write leaves any previous file in place.
        ClubTrajectorySerializer.WriteProtobufFile(absPath, data);

        // Same three-part guard as the ball trajectory path: given, different from the new path,
        // and existing on disk.
        if (oldFilePathToDelete != null)
        {
            if (!oldFilePathToDelete.IsSameFilePath(absPath))
            {
                if (File.Exists(oldFilePathToDelete))
                {
                    Log.Model.Warn("Delete data file at old path: " + oldFilePathToDelete);
                    this._fileDeleteHelper.MarkFileForDeletion(new FileInfo(oldFilePathToDelete));
                }
            }
        }

        return absPath;
    }

    /// <summary>
    /// Actually saves files to disk. Returns the path of the file created.
    /// </summary>
    /// <param name="file">File to write.</param>
    /// <param name="data">Data to be written.</param>
    public string SaveClubTrajectoryToFile(FileInfo file, IReadOnlyList<ClubTrajectoryPoint> data)
    {
        ArgumentNullException.ThrowIfNull(file);
        ArgumentNullException.ThrowIfNull(data);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(SaveClubTrajectoryToFile));

        // No name derivation or cleanup here. The caller chooses the exact file.
        var filePath = file.FullName;
        Log.Model.Info("Write to: " + filePath);

        ClubTrajectorySerializer.WriteProtobufFile(filePath, data);
        return filePath;
    }

    /// <summary>
    /// Overwrites the target: an existing file is deleted first, then the serializer writes a new
    /// one. overrideSerializationVersion is passed straight to SaveDataToDisk. If the write fails,
    /// the partial file is removed and the original exception is rethrown, so a failed save leaves
    /// neither the earlier file nor a partial one.
    /// </summary>
    public FileInfo SaveForcePlateDataToFile(ForceData forceData, FileInfo filePath, int? overrideSerializationVersion = null)
    {
        ArgumentNullException.ThrowIfNull(filePath);
        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(GetForceDataFilePath));
        if (File.Exists(filePath.FullName))
        {
            filePath.Delete();
        }
        Log.Model.Debug("Saving force data to path: " + filePath);
        // The serializer is disposed at the end of this method. A custom stream factory must be
        // assigned before SaveDataToDisk for it to take effect.
        using var writer = new ForcePlateDataSerializer();
        if (OpenForceFileForWrite != null)
        {
            writer.CreateFile = OpenForceFileForWrite;
        }
        try
        {
            writer.SaveDataToDisk(forceData, filePath.FullName, overrideSerializationVersion);
        }
        catch
        {
            // DeletePartialFile swallows its own errors, so the exception that propagates is
            // always the write failure.
            DeletePartialFile(filePath);
            throw;
        }
        return filePath;
    }

    /// <summary>
    /// Rejects a null name before the path lookup, then writes with the serializer's default
    /// version choice by passing no override.
    /// </summary>
    public FileInfo SaveForcePlateDataToFile(ForcePlateIdentifier id, ForceData forceData, Student student, DateTime sessionDateTime, DateTime takeDate)
    {
        ArgumentNullException.ThrowIfNull(forceData);
        ArgumentNullException.ThrowIfNull(student);
        
        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName));
        }

        var filePath = GetForceDataFilePath(id, sessionDateTime, student, takeDate);
        return SaveForcePlateDataToFile(forceData, filePath);
    }

    /// <summary>
    /// Uses the same delete-then-write pattern as force saves but logs a warning on overwrite.
    /// There is no catch here, so a SerializeToFile exception propagates directly.
    /// </summary>
    public FileInfo SaveMotionCaptureDataToFile(MotionCaptureData motionCaptureData, FileInfo filePath)
    {
        ArgumentNullException.ThrowIfNull(motionCaptureData);
        ArgumentNullException.ThrowIfNull(filePath);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(GetMotionCaptureDataFilePath));

        if (File.Exists(filePath.FullName))
        {
            Log.Model.Warn($"File {filePath} already exists. Overwriting file...");
            filePath.Delete();
        }

        Log.Model.Debug("Saving motion capture data to path: " + filePath);

        //Write data to disk in protobuf format
        MotionCaptureDataSerializer.SerializeToFile(motionCaptureData, filePath.FullName);
        return filePath;
    }

    /// <summary>
    /// Only computes the path. It uses GetStudentSessionFolder, whereas GetVideoDataFilePath calls
    /// GetAndCreateStudentSessionFolder. A null student raises ArgumentException, not
    /// ArgumentNullException.
    /// </summary>
    public FileInfo GetPressureDataFilePath(PressurePadIdentifier id, DateTime sessionDateTime, Student student, DateTime takeDate)
    {
        if (student is null)
        {
            throw new ArgumentException("Take.Session.Student was null.", nameof(student));
        }

        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName), $"{nameof(Student)}.{nameof(Student.FullName)} cannot be null.");
        }

        var ssDir = this._fileStorageService.GetStudentSessionFolder(student.FullName, student.BirthYear, sessionDateTime);
        var fileName = FileStorageService.GetPressureDataFileName(id, student.FullName, takeDate);
        // GetFilePath combines the session folder with the generated file name.
        return new FileInfo(ssDir.GetFilePath(fileName));
    }

    /// <summary>
    /// Unlike the pressure and force getters, a null student or null name raises
    /// ArgumentNullException through ThrowIfNull.
    /// </summary>
    public FileInfo GetMotionCaptureDataFilePath(DateTime sessionDateTime, Student student, DateTime takeDate, IVideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(student.FullName);

        var ssDir = this._fileStorageService.GetStudentSessionFolder(student.FullName, student.BirthYear, sessionDateTime);
        var fileName = FileStorageService.GetVideoClipFileName(student.FullName, videoSource, takeDate);

        // The motion capture file reuses the video clip base name for the same source and take
        // time, with ".pbuf" appended. For example, a base name "X" gives "X.pbuf".
        return new FileInfo(ssDir.GetFilePath(fileName) + ".pbuf");
    }

    /// <summary>
    /// Same validation and path building as the pressure getter, with the name coming from
    /// GetForceDataFileName.
    /// </summary>
    public FileInfo GetForceDataFilePath(ForcePlateIdentifier id, DateTime sessionDateTime, Student student, DateTime takeDate)
    {
        if (student is null)
        {
            throw new ArgumentException("Take.Session.Student was null.", nameof(student));
        }

        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName), $"{nameof(Student)}.{nameof(Student.FullName)} cannot be null.");
        }

        var ssDir = this._fileStorageService.GetStudentSessionFolder(student.FullName, student.BirthYear, sessionDateTime);
        var fileName = FileStorageService.GetForceDataFileName(id, student.FullName, takeDate);
        return new FileInfo(ssDir.GetFilePath(fileName));
    }

    /// <summary>
    /// fileExtensions is appended verbatim to the name, so the caller includes the leading dot. The
    /// result points to a file name that did not exist when the loop checked.
    /// </summary>
    public FileInfo GetVideoDataFilePath(DateTime sessionDateTime, Student student, DateTime takeDate, string fileExtensions, IVideoSource videoSource)
    {
        if (student is null)
        {
            throw new ArgumentException("Take.Session.Student was null.", nameof(student));
        }

        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName), $"{nameof(Student)}.{nameof(Student.FullName)} cannot be null.");
        }
            // Unlike the other path getters, this calls GetAndCreateStudentSessionFolder.
            var ssDir = this._fileStorageService.GetAndCreateStudentSessionFolder(student.FullName, student.BirthYear, sessionDateTime);
        var fileName = FileStorageService.GetVideoClipFileName(student.FullName, videoSource, takeDate);

        var fileExt = fileExtensions;

        var path = ssDir.GetFilePath(fileName);
        var filePath = path;
        int i = 0;
        // Probes for a free name: first the base name, then "base 0", "base 1" and so on. For
        // example, if "A.mp4" and "A 0.mp4" exist, the first check moves to "A 0", the second to
        // "A 1", and "A 1.mp4" is free, so it is returned.
        while (File.Exists(filePath + fileExt))
        {
            // "<name> 2025-03-21 22-20-23.mp4" --> if the file already exists, in the current logic we want
            // "<name> 2025-03-21 22-20-23 0.mp4"
            filePath = path + " " + i++;
        }

        filePath = filePath + fileExt;
        return new FileInfo(filePath);
    }

    /// <summary>
    /// Same delete, write, then clean up and rethrow pattern as SaveForcePlateDataToFile, except
    /// the serializer here is static.
    /// </summary>
    public FileInfo SavePressureDataToFile(PressureData pressureData, FileInfo filePath)
    {
        ArgumentNullException.ThrowIfNull(filePath);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(SavePressureDataToFile));

        if (File.Exists(filePath.FullName))
        {
            filePath.Delete();
        }
        Log.Model.Debug("Saving pressure data to path: " + filePath);

        try
        {
            // OpenPressureFileForWrite is passed on even when null, and the serializer decides how
            // to open the file in that case.
            PressureDataSerializer.SaveDataToDisk(pressureData, filePath.FullName, this.OpenPressureFileForWrite);
        }
        catch
        {
            DeletePartialFile(filePath);
            throw;
        }

        return filePath;
    }

    /// <summary>
    /// Best-effort removal after a failed write. Any error during cleanup is logged as a warning
    /// and never thrown.
    /// </summary>
    private static void DeletePartialFile(FileInfo filePath)
    {
        try
        {
            // Refresh reloads FileInfo's cached state, so Exists reflects what the failed write
            // actually left on disk.
            filePath.Refresh();
            if (filePath.Exists)
            {
                filePath.Delete();
            }
        }
        catch (Exception cleanupEx)
        {
            // FormattableStringFactory builds a FormattableString, so the logger receives the
            // format and the argument separately.
            Log.Model.Warn(cleanupEx, FormattableStringFactory.Create("Unable to delete partial file: {0}", filePath));
        }
    }

    /// <summary>
    /// Builds the path from the pad id, session time, student and take time, then delegates to the
    /// FileInfo overload.
    /// </summary>
    public FileInfo SavePressureDataToFile(PressurePadIdentifier id, PressureData pressureData, Student student, DateTime sessionDateTime, DateTime takeDate)
    {
        ArgumentNullException.ThrowIfNull(pressureData);
        ArgumentNullException.ThrowIfNull(student);

        if (student.FullName == null)
        {
            throw new ArgumentNullException(nameof(student.FullName));
        }
        var filePath = GetPressureDataFilePath(id, sessionDateTime, student, takeDate);
        return SavePressureDataToFile(pressureData, filePath);
    }

    /// <summary>
    /// A null or blank path, a missing file, and a read failure each return an empty list. Callers
    /// can tell a corrupt file from an absent one only through the warning log.
    /// </summary>
    public IReadOnlyList<BallTrajectoryPoint> TryGetBallTrajectory(string? ballTrajectoryFilePath)
    {
        if (string.IsNullOrWhiteSpace(ballTrajectoryFilePath)) { return []; }
        if (!File.Exists(ballTrajectoryFilePath)) { return []; }

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(TryGetBallTrajectory));
        try
        {
            return BallTrajectorySerializer.ReadFromProtobufFile(ballTrajectoryFilePath);
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to read.");
            return [];
        }
    }

    /// <summary>
    /// Only a null stream is rejected. A read failure is logged and yields an empty list, although
    /// the return type allows null.
    /// </summary>
    public IReadOnlyList<BallTrajectoryPoint>? TryGetBallTrajectory(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(TryGetBallTrajectory));
        try
        {
            return BallTrajectorySerializer.ReadFromProtobuf(stream);
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to read.");
            return [];
        }
    }

    /// <summary>
    /// Same pre-checks and empty-list fallbacks as the ball trajectory reader, but with a nullable
    /// return type.
    /// </summary>
    public IReadOnlyList<ClubTrajectoryPoint>? TryGetClubTrajectory(string? clubTrajectoryFilePath)
    {
        if (string.IsNullOrWhiteSpace(clubTrajectoryFilePath)) { return []; }
        if (!File.Exists(clubTrajectoryFilePath)) { return []; }

        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(TryGetClubTrajectory));
        try
        {
            return ClubTrajectorySerializer.ReadFromProtobufFile(clubTrajectoryFilePath);
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to read.");
            return [];
        }
    }

    /// <summary>
    /// Differs from the other trajectory readers: a null stream is not rejected up front but goes
    /// straight to the serializer. A read failure returns null instead of an empty list, so callers
    /// must check for null.
    /// </summary>
    public IReadOnlyList<ClubTrajectoryPoint>? TryGetClubTrajectory(Stream stream)
    {
        using var _ = DotNetProfiler.Span(nameof(TakeDataFilesService) + ":" + nameof(TryGetClubTrajectory));
        try
        {
            return ClubTrajectorySerializer.ReadFromProtobuf(stream);
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to read.");
            return null;
        }
    }

    /// <summary>
    /// A null sequence yields an empty list. Entries with a null or empty path are skipped, and the
    /// rest are read from highest Id to lowest. WhereNotNull drops results the deserializer returns
    /// as null. An exception thrown by DeserializeFromFile is not caught here.
    /// </summary>
    public List<MotionCaptureData> TryGetMotionCapture(IEnumerable<MotionCapture>? motionCaptures)
    {
        return
        [
            .. motionCaptures?
                .Where(motionCapture => !string.IsNullOrEmpty(motionCapture.DataFilePathAbsolute))
                .OrderByDescending(motionCapture => motionCapture.Id)
                .Select(motionCapture => MotionCaptureDataSerializer.DeserializeFromFile(motionCapture.DataFilePathAbsolute))
                .WhereNotNull()
            ?? [],
        ];
    }

    /// <summary>
    /// Acts only on SensorPlateVersion15_BaseballWithPressure. A blank layout id is replaced with
    /// the version's LayoutPressurePadId as a string, and a non-blank id is kept. The result is
    /// built with "with", leaving the input value unchanged. Any other version gets the input back
    /// as is.
    /// </summary>
    public PressureDataWithPlateId ApplyPressureDataCorrections(PressureDataWithPlateId pressureDataWithId, ISensorPlateVersion dataSensorPlateVersion)
    {
        if (dataSensorPlateVersion is SensorPlateVersion15_BaseballWithPressure version)
        {
            var pressurePadId = pressureDataWithId.LayoutId;
            if (string.IsNullOrWhiteSpace(pressurePadId))
            {
                Log.Model.Warn($"Take entity pressure data does not have layout id, overriding/default to the correct pressure pad layout id for this sensor plate/layout");
                pressurePadId = version.LayoutPressurePadId.ToString();
            }

            return pressureDataWithId with { LayoutId = pressurePadId };
        }

        return pressureDataWithId;
    }

    /// <summary>
    /// Changes data only when three things hold: the plate version is a BaseballSensorPlateVersion,
    /// the serialization version is 0 (for example the value TryGetForceData outputs), and the
    /// layout id parses to LayoutBackForcePlateId. Guid.Parse throws FormatException for a layout
    /// id that is not a GUID, and that is not caught here.
    /// </summary>
    public ForceDataWithId ApplyForceDataCorrections(ForceDataWithId forceDataId, ISensorPlateVersion sensorPlateVersion, int serializationVersion)
    {
        if (sensorPlateVersion is BaseballSensorPlateVersion baseballVersion && serializationVersion == 0)
        {
            if (Guid.Parse(forceDataId.LayoutId) == baseballVersion.LayoutBackForcePlateId)
            {
                // Issue: In the BaseballFull layout, back force plate, with default sensor version config, the force data rotation is 180 degrees offset from what it should be
                // Workaround: We need to adjust the data matching that type, since the other triggers only have issues in net (only 1 fp... maybe these are not fully exhausted cases)
                Log.Model.Info("Applying old baseball force data rotation correction");

                var forceData = forceDataId.Data;
                // Rebuilds the data with the third constructor argument set to zero degrees
                // through UnitsNet. Version, plate type and frames are kept, and the device and
                // layout ids are carried into the new wrapper.
                forceData = new ForceData(forceData.Version, forceData.ForcePlateType, 0.Degrees(), forceData.GetFrames());
                return new ForceDataWithId(forceData, forceDataId.DeviceId, forceDataId.LayoutId);
            }
        }

        return forceDataId;
    }
    #region Try Get Data File

    /// <summary>
    /// Nothing is caught despite the Try prefix, so a missing or unreadable file lets the
    /// serializer's exception propagate. serializationVersion comes from the load and can be passed
    /// to ApplyForceDataCorrections.
    /// </summary>
    public ForceDataWithId TryGetForceData(string filePath, ForcePlateIdentifier forcePlateId, string layoutDeviceId, out int serializationVersion)
    {
        ArgumentNullException.ThrowIfNull(filePath);

        using var serializer = new ForcePlateDataSerializer();
        return new ForceDataWithId(serializer.LoadDataFromFile(filePath, out serializationVersion), forcePlateId, layoutDeviceId);
    }

    /// <summary>
    /// Handedness, pad id and pad version go to the loader, and the pad id and layout device id are
    /// also stored in the wrapper. Exceptions from loading are not caught.
    /// </summary>
    public PressureDataWithPlateId TryGetPressureData(string filePath, PressurePadIdentifier pressurePadId, PressurePadVersion pressurePadVersion, string layoutDeviceId, bool dataIsLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(filePath);
        return new PressureDataWithPlateId(PressureDataSerializer.LoadDataFromFile(filePath, dataIsLeftHanded, pressurePadId, pressurePadVersion), pressurePadId, layoutDeviceId);
    }
    #endregion
}
