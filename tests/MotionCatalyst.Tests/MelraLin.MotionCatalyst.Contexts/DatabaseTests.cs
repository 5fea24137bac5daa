/*
 * These tests drive the SQLite database layer against a real file in a fresh temporary folder for
 * each test. Each test first runs the initializer, which creates or migrates the file and seeds an
 * instructor. It then writes and reads through separate units of work, built the same way the
 * commands build them. Raw SQL through NativeDB, with foreign keys off, puts the file into states
 * the program would not produce itself: an older or newer version number, an empty version table,
 * or an orphaned bookmark. Reading back through a new unit of work or a direct connection shows
 * what actually reached the file.
 */
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Exceptions;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using Xunit;

namespace MotionCatalyst.Tests.Contexts
{
    /// <summary>
    /// The program's SQLite database as every command opens it: a real file, created or migrated by
    /// DatabaseInitializer/DatabaseManager and written through the EF unit of work.
    /// </summary>
    public sealed class DatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and never
        /// shares a database file with another test.
        /// </summary>
        private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("mc-db-");
        private readonly ApplicationPaths _paths;

        public DatabaseTests()
        {
            // The database code logs through Log.Model, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
            // The database file is placed inside the database folder passed first, and the helpers
            // below open it directly by this path.
            _paths = new ApplicationPaths(
                Path.Combine(_root.FullName, "database"),
                Path.Combine(_root.FullName, "data"),
                Path.Combine(_root.FullName, "install"),
                Path.Combine(_root.FullName, "database", "TelnoRenDB.s3db"));
        }

        /// <summary>
        /// Clearing the pools comes first, so no pooled connection still holds the database file
        /// when the folder is deleted.
        /// </summary>
        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            _paths.Dispose();
            _root.Delete(true);
        }

        /// <summary>Seeds one instructor into an empty database and counts its calls.</summary>
        private sealed class InstructorSeeder : IDatabaseSeeder
        {
            /// <summary>
            /// The count is kept across calls, so one seeder passed to two initializations can
            /// prove that seeding ran only once.
            /// </summary>
            public int Seeded;

            /// <summary>
            /// Seeding is asked for only while no instructor exists. A second initialization over
            /// the same file therefore finds the admin instructor and skips seeding.
            /// </summary>
            public Task<bool> NeedsSeedingAsync(IScDbContext context) => Task.FromResult(!context.Instructors.Any());

            public Task SeedAsync(IScDbContext context)
            {
                Seeded++;
                // Later tests look this instructor up by the username "admin", so changing it
                // breaks them.
                context.Instructors.AddAndSaveChanges(new Instructor { FirstName = "Default", Username = "admin" });
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// A new provider is built from the same paths each time, so this string points at the same
        /// file as every unit of work here.
        /// </summary>
        private string ConnectionString => new SqliteConnectionStringProvider(_paths).GetConnectionString();

        private EfUnitOfWork NewUnitOfWork() => NewUnitOfWork(_paths);

        /// <summary>The unit of work as the CLI commands build it.</summary>
        internal static EfUnitOfWork NewUnitOfWork(ApplicationPaths paths)
        {
            // This needs only the paths, so any test holding an ApplicationPaths can build a unit
            // of work the way the commands do.
            var builder = new DbContextOptionsBuilder<ScDbContext>();
            builder.UseSqlite(new SqliteConnectionStringProvider(paths).GetConnectionString());
            var eventInterceptor = new ScDbContextEventInterceptor();
            // The event interceptor is kept in a variable so the same instance can be connected to
            // the unit of work below. The tests that listen to AddedStudent and DeletedTake on the
            // unit of work rely on that link.
            builder.AddInterceptors(new ScDbContextFileInterceptor(), eventInterceptor);
            var unitOfWork = new EfUnitOfWork(builder.Options, paths.DatabaseDir);
            unitOfWork.ConnectToInterceptor(eventInterceptor);
            return unitOfWork;
        }

        /// <summary>
        /// Each call builds a new initializer, unit of work and manager, like a fresh program
        /// start. The default is a new InstructorSeeder, so only tests that pass their own seeder
        /// can count its calls.
        /// </summary>
        private Task InitializeAsync(IDatabaseSeeder seeder = null) =>
            new DatabaseInitializer(_paths, new SqliteConnectionStringProvider(_paths), NewUnitOfWork(),
                                    seeder ?? new InstructorSeeder(), new DatabaseManager(_paths)).InitializeAsync();

        /// <summary>Runs SQL on the file directly, with foreign key checks off (as older tools wrote it).</summary>
        private void Sql(string sql, params (string Name, object Value)[] values)
        {
            // With foreign keys off, raw SQL can insert rows whose parent row does not exist, such
            // as the orphaned bookmark below.
            using var db = new NativeDB(new SqliteConnectionStringBuilder { DataSource = _paths.DatabaseFile.FullName, ForeignKeys = false }.ToString());
            db.ExecuteUsingNewCommand(sql, command =>
            {
                // Values are bound by name, so ("@version", 88) fills @version in the SQL text.
                foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value);
                command.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// The version is read with the program's own reader over a normal connection, the same way
        /// the initializer sees it.
        /// </summary>
        private long RecordedVersion()
        {
            using var db = new NativeDB(ConnectionString);
            return DatabaseManager.GetDatabaseVersion(db);
        }

        /// <summary>
        /// Column names are matched ignoring case.
        /// </summary>
        private bool ColumnExists(string table, string column)
        {
            using var db = new NativeDB(ConnectionString);
            return db.CheckIfColumnExists(table, column, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The first call creates and seeds the file. The second finds the current version and an
        /// instructor already present, so Seeded must still be 1.
        /// </summary>
        [Fact]
        public async Task A_missing_database_file_is_created_at_the_current_schema_and_seeded_once()
        {
            var seeder = new InstructorSeeder();

            await InitializeAsync(seeder);
            await InitializeAsync(seeder);

            Assert.True(File.Exists(_paths.DatabaseFile.FullName));
            Assert.Equal(MigrationManager.DatabaseVersion, RecordedVersion());
            // The read-only probe (for closed files such as backups) sees the main file only: close the
            // connections first, as the program does on exit, so the WAL is merged into it.
            SqliteConnection.ClearAllPools();
            Assert.True(DatabaseManager.TryReadDatabaseVersionReadOnly(_paths.DatabaseFile.FullName, out var readOnlyVersion));
            Assert.Equal(MigrationManager.DatabaseVersion, readOnlyVersion);
            // The EF model and the last migration step agree on the newest columns.
            Assert.True(ColumnExists("VideoClip", "ClockSkewPpm"));
            Assert.Equal(1, seeder.Seeded);
        }

        /// <summary>
        /// The file is first built at the current schema and then turned back by hand, so the
        /// second start has to run the newest migration step again.
        /// </summary>
        [Fact]
        public async Task An_older_database_is_backed_up_and_migrated_to_the_current_schema()
        {
            await InitializeAsync();
            // Put the file back to version 88: the column step 89 adds is gone again.
            Sql("ALTER TABLE VideoClip DROP COLUMN ClockSkewPpm; UPDATE DatabaseInfo SET Version = @version;", ("@version", 88));
            Assert.False(ColumnExists("VideoClip", "ClockSkewPpm"));

            await InitializeAsync();

            Assert.True(ColumnExists("VideoClip", "ClockSkewPpm"));
            Assert.Equal(MigrationManager.DatabaseVersion, RecordedVersion());
            // Only the second, migrating start writes a backup; the first start created the file,
            // and no backup is expected from it. The name must contain " migration " and end with
            // the old version, " v88 - backup.s3db".
            var backup = Assert.Single(_paths.DatabaseBackupDir.GetFiles("*.s3db"));
            Assert.Contains(" migration ", backup.Name);
            Assert.EndsWith(" v88 - backup.s3db", backup.Name);
        }

        [Fact]
        public async Task A_database_newer_than_the_program_is_refused_and_left_as_it_is()
        {
            await InitializeAsync();
            // One above the program's newest version is the smallest value that must be refused.
            var newer = MigrationManager.DatabaseVersion + 1;
            Sql("UPDATE DatabaseInfo SET Version = @version;", ("@version", newer));

            var refused = await Assert.ThrowsAsync<SCDatabaseVersionNotSupportedException>(() => InitializeAsync());

            // The exception carries the version found in the file, and the file itself keeps that
            // version unchanged.
            Assert.Equal(newer, refused.DatabaseVersion);
            Assert.Equal(newer, RecordedVersion());
            // The Exists check comes first because the backup folder may never have been created.
            // Either way, no backup file may exist after a refusal.
            Assert.False(_paths.DatabaseBackupDir.Exists && _paths.DatabaseBackupDir.GetFiles().Length > 0);
        }

        [Fact]
        public async Task A_version_table_without_a_row_stops_the_start_instead_of_guessing_a_version()
        {
            await InitializeAsync();
            // The version table still exists but has no rows, so the initializer must throw
            // DatabaseManagerException rather than assume a version.
            Sql("DELETE FROM DatabaseInfo;");

            await Assert.ThrowsAsync<DatabaseManagerException>(() => InitializeAsync());
        }

        [Fact]
        public async Task Rows_left_without_their_take_are_removed_when_the_database_is_opened()
        {
            await InitializeAsync();
            // TakeId 4242 matches no Take row, so this bookmark is an orphan. The initialize call
            // below must delete it, leaving the count at 0.
            Sql("INSERT INTO Bookmark (TypeID, TakeId, Name, Time, IsDefault) VALUES (@type, @take, 'orphan', 0, 0);",
                ("@type", Guid.NewGuid().ToString()), ("@take", 4242));

            await InitializeAsync();

            using var db = new NativeDB(ConnectionString);
            Assert.Equal(0L, (long)db.ExecuteScalar("SELECT COUNT(*) FROM Bookmark"));
        }

        [Fact]
        public async Task Users_sessions_and_takes_written_through_the_unit_of_work_read_back_from_the_file()
        {
            await InitializeAsync();
            var writer = NewUnitOfWork();
            var addedStudents = new List<string>();
            // The handler records each added student's FullName, which joins the first and last
            // names.
            writer.AddedStudent += (student, _) => addedStudents.Add(student.FullName);

            // The student, the session and both takes are added in one piece of work and saved
            // together when it ends.
            await writer.DoAsync(ctx =>
            {
                var instructor = ctx.Instructors.Single(i => i.Username == "admin");
                var student = new Student { FirstName = "Ada", LastName = "Lovelace", Email = "ada@example.org", Instructor = instructor };
                var session = new SessionStudent { Name = "Range day", Student = student, Date = new DateTime(2024, 5, 1, 10, 0, 0) };
                session.Takes.Add(new Take { Comment = "first swing", Session = session, Date = new DateTime(2024, 5, 1, 10, 5, 0) });
                session.Takes.Add(new Take { Comment = "second swing", Session = session, Date = new DateTime(2024, 5, 1, 10, 6, 0) });
                ctx.Students.Add(student);
                ctx.SessionStudents.Add(session);
            });

            // A new unit of work opens new connections, so what it reads came from the file.
            var read = NewUnitOfWork().DoReadOnly(ctx =>
            {
                var student = ctx.Students.Single(s => s.LastName == "Lovelace");
                var session = Assert.Single(student.Sessions);
                // Navigation properties are read and copied into a tuple inside the callback,
                // while its context is still open.
                return (student.FullName, student.Email, Instructor: student.Instructor.Username, session.Name,
                        Takes: session.Takes.OrderBy(t => t.Date).Select(t => t.Comment).ToArray());
            });

            Assert.Equal(("Ada Lovelace", "ada@example.org", "admin", "Range day"), (read.FullName, read.Email, read.Instructor, read.Name));
            // Takes are ordered by Date, so the 10:05 take comes before the 10:06 take whatever
            // order the rows come back in.
            Assert.Equal(new[] { "first swing", "second swing" }, read.Takes);
            // Only one student was added, so the event must fire exactly once.
            Assert.Equal(new[] { "Ada Lovelace" }, addedStudents);
        }

        [Fact]
        public async Task Work_that_fails_leaves_nothing_behind_even_after_it_saved()
        {
            await InitializeAsync();
            var unitOfWork = NewUnitOfWork();

            // The exception thrown inside the work reaches the caller as itself, not wrapped,
            // which is why its message can be compared.
            var failure = await Assert.ThrowsAsync<InvalidOperationException>(() => unitOfWork.DoAsync(ctx =>
            {
                // This row is saved before the throw, so the rollback must also undo a SaveChanges
                // that already ran.
                ctx.Students.AddAndSaveChanges(new Student { FirstName = "Rolled", LastName = "Back" });
                throw new InvalidOperationException("the work failed");
            }));

            Assert.Equal("the work failed", failure.Message);
            Assert.Equal(0, NewUnitOfWork().DoReadOnly(ctx => ctx.Students.Count(s => s.LastName == "Back")));
        }
    

        [Fact]
        public async Task Work_nested_in_other_work_joins_its_transaction()
        {
            await InitializeAsync();
            var unitOfWork = NewUnitOfWork();

            await Assert.ThrowsAsync<InvalidOperationException>(() => unitOfWork.DoAsync(async outer =>
            {
                // The inner call uses the same unit of work while the outer work is still running,
                // so it joins the outer transaction instead of committing on its own.
                await unitOfWork.DoAsync(inner => inner.Students.Add(new Student { FirstName = "Inner", LastName = "Write" }));
                // The inner work has ended and saved, but only inside the outer transaction.
                Assert.Equal(1, outer.Students.Count(s => s.LastName == "Write"));
                throw new InvalidOperationException("the outer work failed");
            }));

            // The outer failure also undoes the inner write, even though the inner work had
            // finished and saved.
            Assert.Equal(0, NewUnitOfWork().DoReadOnly(ctx => ctx.Students.Count(s => s.LastName == "Write")));
        }

        [Fact]
        public async Task A_save_in_a_rolled_back_transaction_is_not_announced_by_a_later_save()
        {
            await InitializeAsync();
            // Here the context is built directly, with only the event interceptor and no unit of
            // work, so that the interceptor's own handling of transactions is what gets tested.
            var builder = new DbContextOptionsBuilder<ScDbContext>();
            builder.UseSqlite(ConnectionString);
            var eventInterceptor = new ScDbContextEventInterceptor();
            builder.AddInterceptors(eventInterceptor);
            var addedStudents = new List<string>();
            eventInterceptor.AddedStudent += (student, _) => addedStudents.Add(student.LastName);
            using var ctx = new ScDbContext(builder.Options, _paths.DatabaseDir);

            // The transaction is disposed without Commit, so EF Core rolls back the save made
            // inside it.
            using (ctx.Database.BeginTransaction())
            {
                ctx.Students.Add(new Student { FirstName = "Rolled", LastName = "Back" });
                ctx.SaveChanges();
            }
            // Clearing the tracker drops the rolled-back student, so the second save carries only
            // the new one. Only "Later" may then be announced, not the earlier "Back".
            ctx.ChangeTracker.Clear();
            ctx.Students.Add(new Student { FirstName = "Saved", LastName = "Later" });
            ctx.SaveChanges();

            Assert.Equal(new[] { "Later" }, addedStudents);
        }

        [Fact]
        public async Task A_media_path_outside_the_database_folder_is_kept_on_save()
        {
            await InitializeAsync();
            var outside = Path.Combine(_root.FullName, "elsewhere", "lesson.mp4");
            var inside = Path.Combine(_paths.DatabaseDir.FullName, "Lessons", "lesson.jpg");

            // DoAsync hands back the callback's value, here the Id of the saved lesson.
            var lessonId = await NewUnitOfWork().DoAsync(ctx => ctx.Lessons.AddAndSaveChanges(new Lesson
            {
                Title = "Grip", Comment = "", VideoFilenameRaw = outside, ThumbnailFilenameRaw = inside,
                Instructor = ctx.Instructors.Single(i => i.Username == "admin"),
            }).Entity.Id);

            var read = NewUnitOfWork().DoReadOnly(ctx => ctx.Lessons.Single(l => l.Id == lessonId));
            // The path outside the database folder must come back exactly as written, and the path
            // inside the folder must also read back unchanged.
            Assert.Equal((outside, inside), (read.VideoFilenameRaw, read.ThumbnailFilenameRaw));
        }

        [Fact]
        public async Task Upserting_a_detached_copy_of_a_stored_row_updates_the_row()
        {
            await InitializeAsync();
            var studentId = await NewUnitOfWork().DoAsync(ctx => ctx.Students.AddAndSaveChanges(new Student { FirstName = "Old", LastName = "Name" }).Entity.Id);

            // The new Student instance is not tracked but has an existing Id, so the upsert must
            // update that row instead of inserting a second one.
            await NewUnitOfWork().DoAsync(ctx => ctx.Students.UpsertAndSaveChanges(new Student { Id = studentId, FirstName = "New", LastName = "Name" }));

            Assert.Equal("New", NewUnitOfWork().DoReadOnly(ctx => ctx.Students.Single(s => s.Id == studentId).FirstName));
        }

        [Fact]
        public async Task A_group_is_found_by_its_name_written_in_another_case()
        {
            await InitializeAsync();
            await NewUnitOfWork().DoAsync(ctx => ctx.StudentGroups.AddAndSaveChanges(new StudentGroup("Juniors")));

            // The lookup is made with "JUNIORS" against a group stored as "Juniors", so it must
            // ignore case.
            var found = NewUnitOfWork().DoReadOnly(ctx => ctx.TryGetGroupByName("JUNIORS"));

            Assert.Equal("Juniors", found?.Name);
        }

        [Fact]
        public async Task Deleting_a_take_removes_its_hardware_data_and_bookmarks_with_it()
        {
            await InitializeAsync();
            var unitOfWork = NewUnitOfWork();
            var deleted = new List<string>();
            // The handler records the Comment of each deleted take, so the test can check that one
            // delete raises the event once.
            unitOfWork.DeletedTake += take => deleted.Add(take.Comment);
            var takeId = await unitOfWork.DoAsync(ctx =>
            {
                var take = new Take { Comment = "to delete" };
                take.Bookmarks.Add(new Bookmark { Name = "Impact", Time = TimeSpan.FromMilliseconds(1250), TypeID = Guid.NewGuid() });
                return ctx.Takes.AddAndSaveChanges(take).Entity.Id;
            });

            // Find loads the take by its key inside a new piece of work, and removing it must also
            // remove its HardwareData and Bookmark rows.
            await unitOfWork.DoAsync(ctx => ctx.Takes.Remove(ctx.Takes.Find(takeId)));

            using var db = new NativeDB(ConnectionString);
            Assert.Equal(0L, (long)db.ExecuteScalar("SELECT COUNT(*) FROM Take"));
            Assert.Equal(0L, (long)db.ExecuteScalar("SELECT COUNT(*) FROM HardwareData"));
            Assert.Equal(0L, (long)db.ExecuteScalar("SELECT COUNT(*) FROM Bookmark"));
            Assert.Equal(new[] { "to delete" }, deleted);
        }

        [Fact]
        public async Task Updating_a_takes_bookmarks_keeps_both_bookmarks_of_one_type()
        {
            await InitializeAsync();
            var typeId = Guid.NewGuid();
            var takeId = await NewUnitOfWork().DoAsync(ctx =>
            {
                var take = new Take { Comment = "two marks" };
                take.Bookmarks.Add(new Bookmark { Name = "A", Time = TimeSpan.FromSeconds(1), TypeID = typeId });
                take.Bookmarks.Add(new Bookmark { Name = "B", Time = TimeSpan.FromSeconds(2), TypeID = typeId });
                return ctx.Takes.AddAndSaveChanges(take).Entity.Id;
            });

            // Both new bookmarks share one TypeID with the stored pair. The update must still keep
            // two bookmarks, moved to 1.5 s and 2.5 s, and not merge them into one.
            await NewUnitOfWork().DoAsync(ctx => ctx.UpdateBookmarksForTake(takeId, new[]
            {
                new Bookmark { Name = "A", Time = TimeSpan.FromSeconds(1.5), TypeID = typeId },
                new Bookmark { Name = "B", Time = TimeSpan.FromSeconds(2.5), TypeID = typeId },
            }));

            // Include loads the bookmarks, and sorting the times makes the check independent of
            // row order.
            var times = NewUnitOfWork().DoReadOnly(ctx => ctx.Takes.Include(t => t.Bookmarks).Single(t => t.Id == takeId)
                                                             .Bookmarks.Select(b => b.Time.TotalSeconds).OrderBy(t => t).ToArray());
            Assert.Equal(new[] { 1.5, 2.5 }, times);
        }
    }
}
