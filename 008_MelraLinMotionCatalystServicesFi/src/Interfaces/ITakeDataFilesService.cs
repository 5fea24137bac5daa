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

namespace MelraLin.MotionCatalyst.Services.Files.Interfaces;

/// <summary>
/// Saves and loads the data files of takes (force, pressure, motion capture, launch monitor
/// trajectories) and deletes the files of clips and lessons. Save methods return the path or file
/// actually written; the Get...FilePath methods only compute paths.
/// </summary>
public interface ITakeDataFilesService
{
    void DeleteLessonFiles(Lesson entity);

    void DeleteVideoClipFiles(VideoClip videoClip);

    /// <summary>
    /// When oldFilePathToDelete is given (and differs from the new path), that file is marked for
    /// deletion after the new one is written.
    /// </summary>
    string SaveBallTrajectoryToFile(Student student, DateTime studentSessionDateTime, DateTime takeDateTime, IReadOnlyList<BallTrajectoryPoint> data, string? oldFilePathToDelete = null);

    string SaveBallTrajectoryToFile(DirectoryInfo studentSessionDir, string studentFullName, DateTime takeDateTime, IReadOnlyList<BallTrajectoryPoint> data, string? oldFilePathToDelete = null);

    /// <summary>
    /// Writes to exactly the given file, without building a path from student or session.
    /// </summary>
    string SaveBallTrajectoryToFile(FileInfo file, IReadOnlyList<BallTrajectoryPoint> data);

    string SaveClubTrajectoryToFile(Student student, DateTime studentSessionDateTime, DateTime takeDateTime, IReadOnlyList<ClubTrajectoryPoint> data, string? oldFilePathToDelete = null);

    string SaveClubTrajectoryToFile(DirectoryInfo studentSessionDir, string studentFullName, DateTime takeDateTime, IReadOnlyList<ClubTrajectoryPoint> data, string? oldFilePathToDelete = null);

    string SaveClubTrajectoryToFile(FileInfo file, IReadOnlyList<ClubTrajectoryPoint> data);

    /// <summary>
    /// overrideSerializationVersion writes a specific format version. Null uses the current one.
    /// </summary>
    FileInfo SaveForcePlateDataToFile(ForceData forceData, FileInfo filePath, int? overrideSerializationVersion = null);

    FileInfo SaveForcePlateDataToFile(ForcePlateIdentifier id, ForceData forceData, Student student, DateTime sessionDateTime, DateTime takeDate);

    FileInfo SaveMotionCaptureDataToFile(MotionCaptureData motionCaptureData, FileInfo filePath);

    FileInfo SavePressureDataToFile(PressureData pressureData, FileInfo filePath);

    FileInfo SavePressureDataToFile(PressurePadIdentifier id, PressureData pressureData, Student student, DateTime sessionDateTime, DateTime takeDate);

    FileInfo GetPressureDataFilePath(PressurePadIdentifier id, DateTime sessionDateTime, Student student, DateTime takeDate);

    FileInfo GetMotionCaptureDataFilePath(DateTime sessionDateTime, Student student, DateTime takeDate, IVideoSource videoSource);

    FileInfo GetForceDataFilePath(ForcePlateIdentifier id, DateTime sessionDateTime, Student student, DateTime takeDate);

    /// <summary>
    /// Creates the session folder and returns a video file path in it that is not taken yet.
    /// </summary>
    FileInfo GetVideoDataFilePath(DateTime sessionDateTime, Student student, DateTime takeDate, string fileExtensions, IVideoSource videoSource);

    /// <summary>
    /// Try methods give an empty list (or null where the type allows) rather than throwing when the
    /// file or stream cannot be read.
    /// </summary>
    IReadOnlyList<BallTrajectoryPoint> TryGetBallTrajectory(string? ballTrajectoryFilePath);

    IReadOnlyList<BallTrajectoryPoint>? TryGetBallTrajectory(Stream stream);

    IReadOnlyList<ClubTrajectoryPoint>? TryGetClubTrajectory(string? clubTrajectoryFilePath);

    IReadOnlyList<ClubTrajectoryPoint>? TryGetClubTrajectory(Stream stream);

    List<MotionCaptureData> TryGetMotionCapture(IEnumerable<MotionCapture>? motionCaptures);

    PressureDataWithPlateId ApplyPressureDataCorrections(PressureDataWithPlateId pressureDataWithId, ISensorPlateVersion dataSensorPlateVersion);

    ForceDataWithId ApplyForceDataCorrections(ForceDataWithId forceDataId, ISensorPlateVersion sensorPlateVersion, int serializationVersion);

    /// <summary>
    /// serializationVersion is the version stored in the file; pass it to ApplyForceDataCorrections.
    /// </summary>
    ForceDataWithId TryGetForceData(string filePath, ForcePlateIdentifier forcePlateId, string layoutDeviceId, out int serializationVersion);

    PressureDataWithPlateId TryGetPressureData(string filePath, PressurePadIdentifier pressurePadId, PressurePadVersion pressurePadVersion, string layoutDeviceId, bool dataIsLeftHanded);
}
