/*
 * Exercises TakeDataFilesService against a FileStorageService rooted in a temporary folder. It
 * covers how video, trajectory and force plate files are named, the removal of a file being
 * replaced, reading back what was written, the results on unreadable input, and deleting lesson
 * files. One storage instance serves both the service and the tests, which use it to work out the
 * expected session folder, so both sides resolve paths the same way. Each instance owns its
 * TestFolder and deletes it on Dispose.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;
using Xunit;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

namespace MotionCatalyst.Tests.Services.Files
{
    /// <summary>
    /// The take data files: where each is written, replacing older files, and reading them back.
    /// </summary>
    public class TakeDataFilesServiceTests : IDisposable
    {
        private static readonly DateTime SessionDate = new DateTime(2024, 5, 1, 13, 45, 2);
        private static readonly DateTime TakeDate = new DateTime(2024, 5, 1, 13, 47, 10);
        private readonly TestFolder _folder = new TestFolder();
        private readonly FileStorageService _storage;
        private readonly TakeDataFilesService _service;

        public TakeDataFilesServiceTests()
        {
            _storage = new FileStorageService(_folder.Paths);
            _service = new TakeDataFilesService(_storage, FileDeleteHelper.CreateWithoutRetry());
        }

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void Video_files_get_the_next_free_numbered_name_in_the_created_session_folder()
        {
            var student = TestFolder.Student("Jane", "Doe", "1990");
            // The expected folder is derived from the student's full name, birth year and the
            // session date.
            var sessionFolder = _storage.GetStudentSessionFolder(student.FullName, student.BirthYear, SessionDate).FullName;

            // The test writes an empty file at each returned path so that the next call finds that
            // name taken.
            var first = _service.GetVideoDataFilePath(SessionDate, student, TakeDate, ".mp4", null!);
            File.WriteAllText(first.FullName, "");
            var second = _service.GetVideoDataFilePath(SessionDate, student, TakeDate, ".mp4", null!);
            File.WriteAllText(second.FullName, "");
            var third = _service.GetVideoDataFilePath(SessionDate, student, TakeDate, ".mp4", null!);

            // The first call gets the bare take name; later ones append a space and a counter
            // starting at 0, so the third free name ends in " 1".
            Assert.Equal(Path.Combine(sessionFolder, "Jane Doe - 2024-05-01 134710.mp4"), first.FullName);
            Assert.Equal(Path.Combine(sessionFolder, "Jane Doe - 2024-05-01 134710 0.mp4"), second.FullName);
            Assert.Equal(Path.Combine(sessionFolder, "Jane Doe - 2024-05-01 134710 1.mp4"), third.FullName);
        }

        [Fact]
        public void Saving_a_trajectory_writes_it_to_the_session_folder_and_drops_the_old_file()
        {
            var student = TestFolder.Student("Jane", "Doe", "1990");
            // Stands for the trajectory file of an earlier save in another folder; its path is
            // handed to the save as the old file.
            var old = _folder.WriteFile("old/balltrajectory.pbuf");
            BallTrajectoryPoint[] points = [new BallTrajectoryPoint(0.0, 1, 2, 3), new BallTrajectoryPoint(0.5, 4, 5, 6)];

            // Returns the new path as a string rather than a FileInfo.
            var path = _service.SaveBallTrajectoryToFile(student, SessionDate, TakeDate, points, old.FullName);

            Assert.Equal(Path.Combine(_storage.GetStudentSessionFolder("Jane Doe", "1990", SessionDate).FullName,
                "Jane Doe - 2024-05-01 134710-balltrajectory.pbuf"), path);
            // The earlier file is gone after the save.
            Assert.False(File.Exists(old.FullName));
            var read = _service.TryGetBallTrajectory(path);
            // Compared as (Time, X, Y, Z) tuples, so only these four values must survive the round
            // trip.
            Assert.Equal(points.Select(p => (p.Time, p.X, p.Y, p.Z)), read.Select(p => (p.Time, p.X, p.Y, p.Z)));

            // Saving again over the same path keeps the fresh file instead of marking it.
            _service.SaveBallTrajectoryToFile(student, SessionDate, TakeDate, points, path);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void Unreadable_trajectories_give_empty_results_or_null()
        {
            var garbage = _folder.WriteFile("garbage.pbuf");
            // Four bytes that do not parse as a trajectory file.
            File.WriteAllBytes(garbage.FullName, [0xFF, 0xFF, 0xFF, 0xFF]);

            // A missing file and an unparsable file both give an empty result rather than an
            // exception, while the club trajectory reader on a stream returns null.
            Assert.Empty(_service.TryGetBallTrajectory(Path.Combine(_folder.Root.FullName, "missing.pbuf")));
            Assert.Empty(_service.TryGetBallTrajectory(garbage.FullName));
            using var stream = File.OpenRead(garbage.FullName);
            Assert.Null(_service.TryGetClubTrajectory(stream));
        }

        /// <summary>
        /// Each case gives the data version, the channel indices, the rotation to save and the
        /// rotation expected back.
        /// </summary>
        public static TheoryData<ForcePlateDataVersion, int[], double, int> ForceDataCases => new()
        {
            // V2: forces and moments, rotation stored as whole degrees, serialization version 1.
            { ForcePlateDataVersion.V2, [0, 1, 2, 3, 4, 5], 12.7, 12 },
            // V1: the seven load cell channels at fixed file indices, serialization version 0.
            { ForcePlateDataVersion.V1, [4, 5, 2, 3, 6, 7, 8], 90, 90 },
        };

        [Theory]
        [MemberData(nameof(ForceDataCases))]
        public void Force_plate_data_is_saved_under_the_take_name_and_read_back(ForcePlateDataVersion version, int[] channels, double rotation, int storedRotation)
        {
            var student = TestFolder.Student("Jane", "Doe", "1990");
            var id = new ForcePlateIdentifier("FP1", ForcePlateDeviceType.NI9237);
            // Three frames carry the case's channels; channel c in frame i holds c*10+i, so
            // channel 4 in frame 2 holds 42, and frame i is stamped i ms.
            RawForceSample[] frames = Enumerable.Range(1, 3)
                .Select(i => new RawForceSample(channels, channels.Select(c => (float)(c * 10 + i)).ToArray(), TimeSpan.FromMilliseconds(i)))
                .ToArray();
            var data = new ForceData(version, ForcePlateDeviceType.NI9237, Angle.FromDegrees(rotation), frames);

            var file = _service.SaveForcePlateDataToFile(id, data, student, SessionDate, TakeDate);
            // The out parameter reports the serialization version stored in the file: 1 for V2 and
            // 0 for V1.
            var read = _service.TryGetForceData(file.FullName, id, "layout-1", out var serializationVersion);

            Assert.Equal(_service.GetForceDataFilePath(id, SessionDate, student, TakeDate).FullName, file.FullName);
            Assert.Equal("Jane Doe - 2024-05-01 134710-forceplate-FP1.pbuf", file.Name);
            Assert.Equal(version == ForcePlateDataVersion.V2 ? 1 : 0, serializationVersion);
            Assert.Equal(version, read.Data.Version);
            Assert.Equal(ForcePlateDeviceType.NI9237, read.Data.ForcePlateType);
            Assert.Equal(storedRotation, read.Data.RotationCcw.Degrees);
            // The frames must come back equal to those saved, in the same order.
            Assert.Equal(frames, read.Data.GetFrames());
            Assert.Equal("layout-1", read.LayoutId);
        }

        [Fact]
        public void A_motion_capture_file_that_cannot_be_written_fails_the_save()
        {
            // The folder "missing" is never created, so opening the file fails.
            var path = new FileInfo(Path.Combine(_folder.Root.FullName, "missing", "take.pbuf"));

            // The exception comes out of the save instead of being caught inside it.
            Assert.Throws<DirectoryNotFoundException>(() => _service.SaveMotionCaptureDataToFile(new MotionCaptureData(), path));
        }

        [Fact]
        public void A_captured_temp_file_is_moved_over_the_take_file()
        {
            // WriteFile creates the folders and a 10-byte file; the text write then replaces its
            // content.
            var temp = _folder.WriteFile("temp/capture.tmp");
            File.WriteAllText(temp.FullName, "new data");
            // The target already exists, so the move has to replace it.
            var target = _folder.WriteFile("session/take-forceplate.pbuf");
            // Saved before the move, so the assert checks the original location even if the
            // FileInfo is updated by it.
            var tempPath = temp.FullName;

            temp.MoveAndFlushToDisk(target);

            Assert.False(File.Exists(tempPath));
            Assert.Equal("new data", File.ReadAllText(target.FullName));
        }

        [Fact]
        public void Deleting_a_lesson_removes_its_video_and_thumbnail()
        {
            var video = _folder.WriteFile("lessons/lesson.mp4");
            var thumbnail = _folder.WriteFile("lessons/lesson.jpg");

            // The lesson needs only the two file names set here.
            _service.DeleteLessonFiles(new Lesson { VideoFilename = video.FullName, ThumbnailFilename = thumbnail.FullName });

            Assert.False(File.Exists(video.FullName));
            Assert.False(File.Exists(thumbnail.FullName));
        }
    }
}
