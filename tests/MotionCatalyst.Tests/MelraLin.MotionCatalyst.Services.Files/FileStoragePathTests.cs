/*
 * Checks how the file storage service turns students, session times, devices and takes into folder
 * paths and file names under a temporary database folder. A student folder name joins a cleaned,
 * length-capped student name with the birth year. A session folder adds a time stamp of the
 * session, and data file names add the take time, a data type and a device id. One test builds
 * database folders of exact lengths to pin the path length limit, and others cover how stored
 * relative paths resolve and how temp file names are drawn.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using TelnoRen.Collect.HardwareVersions;
using Xunit;

namespace MotionCatalyst.Tests.Services.Files
{
    /// <summary>
    /// Where the take files go: student and session folders under the students folder of the
    /// database, data file names, and stored relative paths.
    /// </summary>
    public class FileStoragePathTests : IDisposable
    {
        /// <summary>
        /// This one fixed time is shared by the tests and is formatted as 2024-05-01 134502 in
        /// folder and file names.
        /// </summary>
        private static readonly DateTime SessionDate = new DateTime(2024, 5, 1, 13, 45, 2);
        private readonly TestFolder _folder = new TestFolder();
        private readonly FileStorageService _storage;

        public FileStoragePathTests()
        {
            // The service takes its folders from the test folder's paths, so every result lies
            // under the temporary root.
            _storage = new FileStorageService(_folder.Paths);
        }

        public void Dispose() => _folder.Dispose();

        [Theory]
        [InlineData("Jane", "Doe", "1990", "Jane Doe (1990)")]
        // Names are capped at 35 characters with an ellipsis.
        [InlineData("Maximiliana-Josephina", "von Hohenzollern-Sigmaringen", "1985", "Maximiliana-Josephina von Hohenzol… (1985)")]
        // Characters no Windows file name may hold are dropped.
        [InlineData("Jo:e", "D/o*e?", "2001", "Joe Doe (2001)")]
        public void Student_folder_is_named_after_the_student_under_the_students_folder(string first, string last, string birthYear, string expectedName)
        {
            // In the long case the name is cut after 34 characters, and the ellipsis makes the
            // name part exactly 35 characters before the birth year.
            var folder = _storage.GetStudentFolder(TestFolder.Student(first, last, birthYear));

            Assert.Equal(Path.Combine(_folder.Paths.StudentsDir.FullName, expectedName), folder);
        }

        [Fact]
        public void Session_folder_is_named_by_the_session_time_and_only_created_on_request()
        {
            var folder = _storage.GetStudentSessionFolder("Jane Doe", "1990", SessionDate);

            Assert.Equal(Path.Combine(_folder.Paths.StudentsDir.FullName, "Jane Doe (1990)", "2024-05-01 134502"), folder.FullName);
            // Building the path does not create the folder.
            Assert.False(folder.Exists);

            // The creating variant must return the same path and leave the folder on disk.
            var created = _storage.GetAndCreateStudentSessionFolder("Jane Doe", "1990", SessionDate);

            Assert.Equal(folder.FullName, created.FullName);
            Assert.True(Directory.Exists(created.FullName));
        }

        [Fact]
        public void Session_without_a_student_name_goes_to_the_default_golfer()
        {
            var folder = _storage.GetStudentSessionFolder(null, "1990", SessionDate);

            // A null student name is replaced by a default name, which still carries the given
            // birth year.
            Assert.Equal("Default Golfer (1990)", folder.Parent!.Name);
        }

        [Theory]
        [InlineData(180, false, false)] // student folder fits, session folder fits
        [InlineData(215, false, true)]  // student folder fits, the session folder is too long
        [InlineData(235, true, true)]   // the student folder itself is too long
        public void Folder_paths_longer_than_248_characters_are_refused(int databaseDirLength, bool studentFolderTooLong, bool sessionFolderTooLong)
        {
            using var longFolder = new TestFolder();
            // This builds a database path of exactly databaseDirLength characters: the root, one
            // separator, then d characters for the rest.
            var databaseDir = longFolder.Root.FullName + "/" + new string('d', databaseDirLength - longFolder.Root.FullName.Length - 1);
            var storage = new FileStorageService(new TelnoRen.Installation.Info.ApplicationPaths(databaseDir, longFolder.Root.FullName, longFolder.Root.FullName));
            var student = TestFolder.Student("Jane", "Doe", "1990"); // "/golfers/Jane Doe (1990)" adds 24 characters

            var studentFolder = Record.Exception(() => storage.GetStudentFolder(student));
            // The session folder adds 18 characters for its separator and time stamp. With 180 the
            // two paths are 204 and 222 characters long. With 215 the student folder is 239 but
            // the session folder is 257. With 235 the student folder alone is 259. Each is
            // measured against the 248 limit.
            var sessionFolder = Record.Exception(() => storage.GetStudentSessionFolder(student.FullName, student.BirthYear, SessionDate));

            // Record.Exception returns null when nothing is thrown, so the is test is false for a
            // path that fits.
            Assert.Equal(studentFolderTooLong, studentFolder is PathTooLongException);
            Assert.Equal(sessionFolderTooLong, sessionFolder is PathTooLongException);
        }

        [Fact]
        public void Stored_relative_paths_resolve_under_the_database_folder_and_rooted_ones_stay()
        {
            var rooted = Path.Combine(_folder.Root.FullName, "elsewhere", "clip.mp4");

            // A relative path is joined onto the database folder, while a rooted path comes back
            // unchanged.
            Assert.Equal(Path.Combine(_folder.Paths.DatabaseDir.FullName, "golfers", "clip.mp4"), _storage.GetFilePath(Path.Combine("golfers", "clip.mp4")));
            Assert.Equal(rooted, _storage.GetFilePath(rooted));
            Assert.Throws<ArgumentNullException>(() => _storage.GetFilePath(null!));
        }

        [Fact]
        public void Temp_file_paths_are_random_names_in_the_temp_folder()
        {
            var first = _storage.GetNewTempFilePath(".mp4");
            // The second argument sets the name length, which is 10 in the first call. Without an
            // extension the name has none.
            var second = _storage.GetNewTempFilePath(null, 16);

            Assert.Equal(_folder.Paths.TempDir.FullName, Path.GetDirectoryName(first));
            Assert.Matches("^[A-Za-z0-9]{10}\\.mp4$", Path.GetFileName(first));
            Assert.Matches("^[A-Za-z0-9]{16}$", Path.GetFileName(second));
        }

        [Fact]
        public void Data_file_names_carry_student_take_time_data_type_and_a_shortened_device_id()
        {
            var take = new DateTime(2024, 5, 1, 13, 45, 2);

            // Names follow the pattern student - date time-type-id.pbuf. The trajectory names
            // below have no device part.
            Assert.Equal("Jane Doe - 2024-05-01 134502-forceplate-FP1.pbuf",
                FileStorageService.GetForceDataFileName(new ForcePlateIdentifier("FP1", ForcePlateDeviceType.NI9237), "Jane Doe", take));
            // The id part, dash included, is cut to 18 characters with an ellipsis.
            Assert.Equal("Jane Doe - 2024-05-01 134502-pressure-ABCDEFGHIJKLMNOP….pbuf",
                FileStorageService.GetPressureDataFileName(new PressurePadIdentifier("ABCDEFGHIJKLMNOPQRSTUVWXYZ", PressurePadDeviceType.BrisaVo), "Jane Doe", take));
            Assert.Equal("Jane Doe - 2024-05-01 134502-balltrajectory.pbuf", FileStorageService.GetBallTrajectoryFileName("Jane Doe", take));
            Assert.Equal("Jane Doe - 2024-05-01 134502-clubtrajectory.pbuf", FileStorageService.GetClubTrajectoryFileName("Jane Doe", take));
        }

        [Fact]
        public void Data_file_names_keep_no_directory_separator_of_the_student_name()
        {
            // The slash in the student name is dropped, so a name cannot add a folder level to the
            // path.
            Assert.Equal("ACDC - 2024-05-01 134502-forceplate-FP1.pbuf",
                FileStorageService.GetForceDataFileName(new ForcePlateIdentifier("FP1", ForcePlateDeviceType.NI9237), "AC/DC", SessionDate));
        }

        [Fact]
        public void Take_and_clip_file_names_fall_back_to_placeholders()
        {
            var take = new Take { Id = 42, Date = new DateTime(2024, 5, 1, 13, 45, 2) };

            // A take with no student gets a placeholder student name and ends with the take id. A
            // clip name with a null second argument is just the student and the time.
            Assert.Equal("Default Student - 2024-05-01 134502 - 42", FileStorageService.GetTakeFileName(take));
            Assert.Equal("Jane Doe - 2024-05-01 134502", FileStorageService.GetVideoClipFileName("Jane Doe", null, take.Date));
        }
    }
}
