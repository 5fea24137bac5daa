/*
 * Exercises the deferred-deletion helper and the folder clean-up built on it, each inside a
 * temporary folder that every test instance creates and disposes. Each helper keeps two pending
 * lists, one for folders and one for files, in a lists folder under that temporary root. The tests
 * check that marked entries are deleted at once where possible and that no list file is left
 * behind when nothing stays pending. The clean-up tests set file sizes and write times and then
 * check which files an age limit and a byte budget remove.
 */
using MelraLin.MotionCatalyst.Services.Files;
using Xunit;

namespace MotionCatalyst.Tests.Services.Files
{
    /// <summary>
    /// Clean-up rules: deferred deletion of files and folders, removal of empty folder trees, and
    /// the age and size limits of folder clean-up (crash dumps, temp files).
    /// </summary>
    public class FileCleanupTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh instance and so its own folder, which Dispose removes again.
        /// </summary>
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose() => _folder.Dispose();

        /// <summary>
        /// Both list files sit in the same lists folder, and this factory does not create that
        /// folder.
        /// </summary>
        private FileDeleteHelper NewHelper() => new FileDeleteHelper(
            new FileInfo(Path.Combine(_folder.Root.FullName, "lists", "pending_directories.txt")),
            new FileInfo(Path.Combine(_folder.Root.FullName, "lists", "pending_files.txt")));

        [Fact]
        public void Marking_a_file_deletes_it_even_when_read_only_and_ignores_missing_files()
        {
            var helper = NewHelper();
            var readOnly = _folder.WriteFile("a/readonly.bin");
            // The helper must delete this file despite its read-only attribute.
            readOnly.Attributes = FileAttributes.ReadOnly;

            helper.MarkFileForDeletion(readOnly);
            // A path that does not exist and a null argument must both be passed over without
            // throwing.
            helper.MarkFileForDeletion(new FileInfo(Path.Combine(_folder.Root.FullName, "a", "missing.bin")));
            helper.MarkFileForDeletion(null);

            Assert.False(File.Exists(readOnly.FullName));
            // Nothing was left to retry, so the pending files list must not exist on disk.
            Assert.False(helper.PendingFilesList!.Exists);
        }

        [Fact]
        public async Task Marking_a_folder_deletes_its_files_and_the_folder()
        {
            var helper = NewHelper();
            var file1 = _folder.WriteFile("session/clip.mp4");
            _folder.WriteFile("session/data.pbuf");

            // file1.Directory is the session folder holding both files. The call is awaited, so
            // the files and the folder must be gone when it returns.
            await helper.MarkDirectoryForDeletionAsync(file1.Directory);

            Assert.False(Directory.Exists(file1.DirectoryName));
            Assert.False(helper.PendingDirectoriesList!.Exists);
        }

        [Fact]
        public void Empty_folder_trees_are_removed_but_folders_holding_files_stay()
        {
            var helper = NewHelper();
            var student = Path.Combine(_folder.Root.FullName, "student");
            // Under the same starting folder this builds two nested empty folders and, beside
            // them, a folder that holds one file.
            Directory.CreateDirectory(Path.Combine(student, "empty session", "empty sub"));
            var kept = _folder.WriteFile("student/kept session/data.pbuf");

            // In the first pass the empty branch goes, but the file keeps its folder and therefore
            // the starting folder as well.
            helper.DeleteDirAndSubdirsIfEmpty(student);

            Assert.False(Directory.Exists(Path.Combine(student, "empty session")));
            Assert.True(File.Exists(kept.FullName));

            kept.Delete();
            helper.DeleteDirAndSubdirsIfEmpty(student);

            // Once the last file is gone, the starting folder goes too.
            Assert.False(Directory.Exists(student));
        }

        [Fact]
        public void A_pass_with_nothing_left_pending_removes_the_pending_lists()
        {
            var helper = NewHelper();
            // Both lists live in one folder, so creating it once lets both be written. The listed
            // paths do not exist, so the pass finds nothing left pending.
            helper.PendingFilesList!.Directory!.Create();
            File.WriteAllLines(helper.PendingFilesList.FullName, ["/some/locked/file.bin"]);
            File.WriteAllLines(helper.PendingDirectoriesList!.FullName, ["/some/locked/folder"]);

            helper.DeletePendingFilesAndDirectories();

            Assert.False(File.Exists(helper.PendingFilesList.FullName));
            Assert.False(File.Exists(helper.PendingDirectoriesList.FullName));
        }

        [Fact]
        public void Helpers_in_the_system_temp_folder_keep_their_lists_per_application_and_service()
        {
            // The lists go under the system temp path in a folder per application and then per
            // service, so helpers of different services keep separate lists.
            var helper = FileDeleteHelper.CreateInSystemTemp("App", "Svc");

            Assert.Equal(Path.Combine(Path.GetTempPath(), "App", "Svc", "pending_files.txt"), helper.PendingFilesList!.FullName);
            Assert.Equal(Path.Combine(Path.GetTempPath(), "App", "Svc", "pending_directories.txt"), helper.PendingDirectoriesList!.FullName);
            // A helper made without retry has no pending list at all.
            Assert.Null(FileDeleteHelper.CreateWithoutRetry().PendingFilesList);
        }

        [Theory]
        // Within the size budget only files older than the maximum age go.
        [InlineData(1_000_000UL, new[] { "old.dmp" })]
        // 310 bytes against a 250 byte budget: the oldest young file goes as well.
        [InlineData(250UL, new[] { "old.dmp", "young1.dmp" })]
        // 310 bytes against a 50 byte budget: young files go, oldest first, until 260 bytes are marked.
        [InlineData(50UL, new[] { "old.dmp", "young1.dmp", "young2.dmp", "young3.dmp" })]
        public void Folder_clean_up_deletes_old_files_and_then_the_oldest_files_over_the_size_budget(ulong maxBytesTotal, string[] expectedDeleted)
        {
            // old.dmp is 10 bytes and 40 days old, and the three young files are 100 bytes each,
            // 310 bytes in all. With the 30-day limit old.dmp goes in every case. With the 250
            // byte budget, the remaining 300 bytes are still over, so young1.dmp, the oldest, goes
            // too and 200 bytes remain.
            var now = DateTime.UtcNow;
            var files = new Dictionary<string, DateTime>
            {
                ["old.dmp"] = now.AddDays(-40),
                ["young1.dmp"] = now.AddDays(-3),
                ["young2.dmp"] = now.AddDays(-2),
                ["young3.dmp"] = now.AddDays(-1),
            };
            foreach (var (name, time) in files)
            {
                var file = _folder.WriteFile("dumps/" + name, name == "old.dmp" ? 10 : 100);
                file.LastWriteTimeUtc = time;
            }
            // notes.txt is as old as old.dmp but does not match the *.dmp pattern, so it must
            // survive every case.
            var other = _folder.WriteFile("dumps/notes.txt");
            other.LastWriteTimeUtc = now.AddDays(-40);

            new FileSystemCleaningUtils(NewHelper()).CleanDirectoryByConstraints(
                new DirectoryInfo(Path.Combine(_folder.Root.FullName, "dumps")), "*.dmp", TimeSpan.FromDays(30), 1.0, maxBytesTotal);

            // The names are sorted so they can be compared in order with the expected arrays.
            var deleted = files.Keys.Where(name => !File.Exists(Path.Combine(_folder.Root.FullName, "dumps", name))).OrderBy(n => n);
            Assert.Equal(expectedDeleted, deleted);
            Assert.True(File.Exists(other.FullName));
        }

        [Theory]
        [InlineData(1, 1_000_000_000UL, 1_000_000UL)]
        [InlineData(2.5, 2_500_000_000UL, 2_500_000UL)]
        public void Size_limits_are_decimal_gigabytes_and_megabytes(double amount, ulong gigabyteBytes, ulong megabyteBytes)
        {
            // Attribute arguments cannot be decimal, so the amounts arrive as double and are cast
            // here. An amount of 2.5 gives 2,500,000,000 bytes, so a gigabyte counts as 10^9
            // bytes, not 2^30.
            Assert.Equal(gigabyteBytes, FileSystemCleaningUtils.GigabytesToBytes((decimal)amount));
            Assert.Equal(megabyteBytes, FileSystemCleaningUtils.MegabytesToBytes((decimal)amount));
        }
    }
}
