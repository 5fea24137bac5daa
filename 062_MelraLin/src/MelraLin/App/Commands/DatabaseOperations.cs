/*
 * Provides command-line database maintenance: it exports every take in a database to .take files,
 * imports .take files found under a directory, and copies the takes of one database file into
 * another by exporting them to a temporary directory and importing them back. Each operation
 * builds its own Entity Framework unit of work on SQLite, attaches a file interceptor and an event
 * interceptor to the options, connects the event interceptor to the unit of work, and runs
 * DatabaseInitializer before any query. The data work runs inside DoAsync delegates, where a
 * failing take is printed and the loop goes on to the next take. Progress lines estimate the time
 * left from the average time per take seen so far.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Installation.Info;
using MotionCatalyst.Installation.Windows;
using TelnoRen.Model;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Persistence.Export;
using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Platform;

using MotionCatalyst.Logging;

namespace MelraLin.App.Commands
{
	/// <summary>
	/// The class has no fields, so nothing carries over between calls, and each operation creates
	/// its own application paths and database objects.
	/// </summary>
	public static class DatabaseOperations
	{
		/// <summary>
		/// Walks the tree depth-first and appends every file matching filter to list, going into
		/// subdirectories before adding the files of the current directory.
		/// </summary>
		private static void DirSearch(string sDir, List<FileInfo> list, string filter)
		{
			// An exception at one level is printed and ends the search of that directory only;
			// results already added from its subdirectories stay in the list.
			try
			{
				foreach (string d in Directory.GetDirectories(sDir))
				{
					DirSearch(d, list, filter);
				}

				foreach (string f in Directory.GetFiles(sDir, filter))
				{
					list.Add(new FileInfo(f));
				}
			}
			catch (Exception excpt)
			{
				Console.WriteLine(excpt.Message);
			}
		}


		/// <summary>
		/// Both import paths use this helper to build the take data service and the importer.
		/// </summary>
		public static IFileDeleteHelper GetFileDeleteHelper() => FileDeleteHelper.CreateInSystemTemp("TelnoRen", "DBTool");

		/// <summary>
		/// Exports every take of every student to exportPath/&lt;student name&gt;, all inside one
		/// DoAsync, and waits for a key press before returning.
		/// </summary>
		public static async Task ExportAllAsync(string databaseFile, string exportPath)
		{
			// The paths come from the registry and are disposed when the method returns, whichever
			// way it ends.
			using var applicationPaths = ApplicationPaths.FromRegistry(new AppRegistryService());
			try
			{
				// A null or empty exportPath falls back to an "ExportAll" folder in My Documents.
				if (string.IsNullOrEmpty(exportPath))
				{
					var myDocumentsDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					exportPath = Path.Combine(myDocumentsDir, "ExportAll");
				}
				// A missing databaseFile is replaced by the installation's database path; the
				// connection string below is built from the same registry paths.
				if (string.IsNullOrEmpty(databaseFile))
				{
					databaseFile = applicationPaths.DatabaseFile.FullName;
				}
				Console.WriteLine("Starting to export to " + new DirectoryInfo(exportPath).FullName);
				Console.WriteLine("Using database file: " + databaseFile);
				// Starting guess for the time-left display, replaced after the first successful
				// take.
				TimeSpan avgTimePerTake = TimeSpan.FromSeconds(2);
				var numExported = 0;
				var connectionStringProvider = new SqliteConnectionStringProvider(applicationPaths);
				var databaseSeeder = new DatabaseSeeder();
				var databaseManager = new DatabaseManager(applicationPaths, true);
				var fileInterceptor = new ScDbContextFileInterceptor();
				var builder = new DbContextOptionsBuilder<ScDbContext>();
				builder.UseSqlite(connectionStringProvider.GetConnectionString());
				var sessionSaveInterceptor = new ScDbContextEventInterceptor();
				// Interceptors must be on the builder before Options is read on the next line,
				// because EF Core options are immutable once taken.
				builder.AddInterceptors(fileInterceptor, sessionSaveInterceptor);
				var unitOfWork = new EfUnitOfWork(builder.Options, applicationPaths.DatabaseDir);
				unitOfWork.ConnectToInterceptor(sessionSaveInterceptor);
				// Initialization must finish before DoAsync so the schema exists when the students
				// and takes are queried.
				await new DatabaseInitializer(applicationPaths, connectionStringProvider, unitOfWork, databaseSeeder, databaseManager)
					.InitializeAsync()
					.ConfigureAwait(false);
				var exportAllStart = DateTime.Now;
				await unitOfWork.DoAsync(ctx =>
				{
					// Students are materialized up front so the loops below walk a fixed array
					// while sessions and takes load from it.
					var students = ctx.Students.All().ToArray();
					var totalTakesCount = ctx.Takes.Count();
					Console.WriteLine("{0} takes in total to export", totalTakesCount);
					for (var s = 0; s < students.Length; s++)
					{
						var student = students[s];
						foreach (var session in student.Sessions)
						{
							var t = 0;
							foreach (var take in session.Takes)
							{
								// With 10 takes in total, 0 exported and the 2 s starting average,
								// this shows 0h 0m 20s.
								var estimatedTimeLeft = TimeSpan.FromSeconds((totalTakesCount - numExported) * avgTimePerTake.TotalSeconds);
								try
								{
									var takeExportStart = DateTime.Now;
									Console.WriteLine(
										"Exporting student {0}/{1} {4}, take {2}/{3}", s + 1, students.Length, t + 1,
										session.Takes.Count, student.FullName);
									Console.WriteLine($"Estimated time left: {estimatedTimeLeft.Hours}h {estimatedTimeLeft.Minutes}m {estimatedTimeLeft.Seconds}s");
									// Students with the same name, or with no name, share one
									// folder.
									var studentExportPath = new DirectoryInfo(Path.Combine(exportPath, student.FullName ?? "(no student name)"));
									if (!studentExportPath.Exists)
									{
										studentExportPath.Create();
									}

									// A path without a directory part (such as a root) makes every
									// take fail here, and each one is reported by the per-take
									// catch.
									if (Path.GetDirectoryName(databaseFile) == null)
									{
										throw new InvalidOperationException("Database file has NULL directory");
									}

									var exportedInfo =
										TakeExporter.Export(take, studentExportPath);
									// A null result means the exporter failed; throwing sends it
									// to the per-take catch so the loop continues.
									if (exportedInfo == null)
									{
										throw new IOException("The take could not be exported, see the log for the cause.");
									}

									var takeExportEnd = DateTime.Now;
									var lastDuration = takeExportEnd - takeExportStart;
									var timeAfterLastTake = DateTime.Now;
									var timeSpent = timeAfterLastTake - exportAllStart;
									Console.WriteLine($"Exporting take lasted {lastDuration.TotalSeconds.ToString("#0.0")} seconds.");
									// numExported grows only on success, while timeSpent counts
									// all time since the start: 9 s elapsed after 3 successes
									// gives a 3 s average, so time spent on failed takes raises
									// it.
									avgTimePerTake = TimeSpan.FromSeconds(timeSpent.TotalSeconds / ++numExported);
									Console.Write("Success!");
									Console.WriteLine("\n");
								}
								catch (Exception e)
								{
									Console.Write("Failed! " + e);
									Console.WriteLine("\n");
								}
								t++;
							}
						}
					}
				}, SessionFlushAction.Auto, System.Data.IsolationLevel.Unspecified).ConfigureAwait(false);

				var exportInterval = DateTime.Now - exportAllStart;
				Console.WriteLine("Exported {3} takes in {0} hours, {1} minutes and {2} seconds.", exportInterval.Hours, exportInterval.Minutes, exportInterval.Seconds, numExported);
				Console.WriteLine("Press any key to exit.");
				Console.ReadKey(true);
			}
			catch (Exception e)
			{
				// Setup and loop errors outside the per-take catch are logged, and the method
				// returns without rethrowing.
				Log.General.Error(e);
			}
		}

		/// <summary>
		///     Import the takes from the specified path.
		/// </summary>
		/// <param name="importBasePath">The directory to search for .take files to import.</param>
		public static async Task ImportAllAsync(string databaseFile, string importBasePath)
		{
			// Disposed in the finally below instead of with a using declaration.
			var applicationPaths = ApplicationPaths.FromRegistry(new AppRegistryService());

			try
			{
				var takePathsFound = new List<FileInfo>();
				// Taken before database initialization and the directory search, so the average
				// below also includes that setup time.
				var importAllStart = DateTime.Now;
				try
				{
					Console.WriteLine("Starting to import from " + importBasePath);
					var connectionStringProvider = new SqliteConnectionStringProvider(applicationPaths);
					var databaseSeeder = new DatabaseSeeder();
					var databaseManager = new DatabaseManager(applicationPaths, true);
					var fileInterceptor = new ScDbContextFileInterceptor();
					var builder = new DbContextOptionsBuilder<ScDbContext>();
					builder.UseSqlite(connectionStringProvider.GetConnectionString());
					var sessionSaveInterceptor = new ScDbContextEventInterceptor();
					builder.AddInterceptors(fileInterceptor, sessionSaveInterceptor);
					var unitOfWork = new EfUnitOfWork(builder.Options, applicationPaths.DatabaseDir);
					unitOfWork.ConnectToInterceptor(sessionSaveInterceptor);
					await new DatabaseInitializer(applicationPaths, connectionStringProvider, unitOfWork, databaseSeeder, databaseManager)
						.InitializeAsync()
						.ConfigureAwait(false);
					var fileStorage = new FileStorageService(applicationPaths);
					var fileDeleteHelper = GetFileDeleteHelper();
					var takeDataService = new TakeDataFilesService(fileStorage, fileDeleteHelper);
					// The importer shares one file storage and one delete helper with the take
					// data service.
					var importer = TakeImporterFactory.Create(fileDeleteHelper, takeDataService, fileStorage);
					await unitOfWork.DoAsync(ctx =>
						{
							// Cleared first so the list holds only what the search below finds.
							takePathsFound.Clear();
							DirSearch(importBasePath, takePathsFound, "*.take");
							Console.WriteLine("Found {0} takes to be imported.", takePathsFound.Count);
							// Starting guess of 5 s per take, replaced after the first take.
							TimeSpan avgTimePerTake = TimeSpan.FromSeconds(5);
							for (var i = 0; i < takePathsFound.Count; i++)
							{
								try
								{
									var takeFile = takePathsFound[i];
									// With 20 takes found and i = 0 at the 5 s average, this shows
									// 0h 1m 40s.
									TimeSpan estimatedTimeLeft = TimeSpan.FromSeconds((takePathsFound.Count - i) * avgTimePerTake.TotalSeconds);
									// The printed take number i is zero-based, so the first take
									// shows as #0.
									Console.WriteLine("Importing take #{0} of {1}, estimated time left: {2}h {3}m {4}s", i, takePathsFound.Count,
										estimatedTimeLeft.Hours, estimatedTimeLeft.Minutes, estimatedTimeLeft.Seconds);
									Console.WriteLine("Filename: " + takeFile);
									var startTime = DateTime.Now;
									var take = importer.Import(takeFile);
									// A null take adds nothing to the database.
									if (take != null)
									{
										take.Type = TakeTypeEnum.ImportedFromTake;
										// Assigns the take to the default instructor and lets the
										// context find or create the student and session it
										// belongs to.
										ctx.AddNewTakeAndCreateStudentAndSessionIfNotFound(ctx.GetDefaultInstructor().Id, take, int.MaxValue);
									}
									var endTime = DateTime.Now;
									var lastDuration = endTime - startTime;
									var timeAfterLastTake = DateTime.Now;
									var importIntervalSec = (timeAfterLastTake - importAllStart);
									Console.WriteLine("Importing take lasted {0:#0.0} seconds.\n", lastDuration.TotalSeconds);
									// Divides by i + 1 whether or not the take succeeded: 30 s
									// elapsed after the third take gives a 10 s average.
									avgTimePerTake = TimeSpan.FromSeconds(importIntervalSec.TotalSeconds / (i + 1));
									Console.WriteLine("Success!");
								}
								catch (Exception e)
								{
									Console.Write("Failed! " + e);
									Console.WriteLine();
								}
							}
						}, SessionFlushAction.Auto, System.Data.IsolationLevel.Unspecified)
						.ConfigureAwait(false);
					Console.WriteLine("Import ended successfully after {0} duration", DateTime.Now - importAllStart);
				}
				catch (Exception e)
				{
					// Errors from setup or the search are printed, not rethrown.
					Console.WriteLine("Error importing takes. " + e);
				}
			}
			finally
			{
				// Runs even if setting up the paths or the database throws.
				applicationPaths?.Dispose();
			}
		}

		/// <summary>
		///     Import the takes of one database file into another. Every take of the source is
		///     exported to a take file in a temporary directory and imported from there into the
		///     destination, as export-all and import-all do, so the destination matches or creates
		///     the student and session of each take. A take that fails is reported and the others go on.
		/// </summary>
		/// <param name="destinationDatabaseFile">The database file the takes are added to.</param>
		/// <param name="sourceDatabaseFile">The database file the takes are read from.</param>
		public static void ImportDb(string destinationDatabaseFile, string sourceDatabaseFile)
		{
			// Blocks until the async copy finishes; GetResult rethrows the original exception, not
			// an AggregateException.
			ImportDbAsync(destinationDatabaseFile, sourceDatabaseFile).GetAwaiter().GetResult();
		}

		private static async Task ImportDbAsync(string destinationDatabaseFile, string sourceDatabaseFile)
		{
			// Both files are checked before anything is created, so a missing file leaves no
			// temporary directory behind.
			foreach (var databaseFile in new[] { sourceDatabaseFile, destinationDatabaseFile })
			{
				if (!File.Exists(databaseFile))
				{
					throw new FileNotFoundException("Database file not found: " + databaseFile, databaseFile);
				}
			}

			using var applicationPaths = ApplicationPaths.FromRegistry(new AppRegistryService());
			// A GUID name keeps concurrent or leftover transfer directories apart; the finally
			// below deletes the directory and everything in it.
			var transferDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ImportDb_" + Guid.NewGuid().ToString("N")));
			try
			{
				// The source also goes through DatabaseInitializer, so it is brought to the
				// current schema before export.
				var source = await OpenDatabaseFileAsync(applicationPaths, sourceDatabaseFile).ConfigureAwait(false);
				var takeFiles = new List<FileInfo>();
				await source.DoAsync(ctx =>
				{
					// Cleared first so the list holds only this pass's exports.
					takeFiles.Clear();
					foreach (var student in ctx.Students.All().ToArray())
					{
						foreach (var session in student.Sessions)
						{
							foreach (var take in session.Takes)
							{
								// One folder per take, so takes with the same file name do not overwrite each other.
								var exported = TakeExporter.Export(take, transferDir.CreateSubdirectory(takeFiles.Count.ToString()));
								// A failed export adds no file, so the next take uses the same
								// numbered subdirectory.
								if (exported == null)
								{
									Console.WriteLine("Failed to export take {0} of {1}, see the log for the cause.", take.Id, student.FullName);
									continue;
								}
								takeFiles.Add(exported);
							}
						}
					}
				}).ConfigureAwait(false);
				Console.WriteLine("Found {0} takes to be imported.", takeFiles.Count);

				// Opened only after the source export ends, using the same application paths.
				var destination = await OpenDatabaseFileAsync(applicationPaths, destinationDatabaseFile).ConfigureAwait(false);
				var fileStorage = new FileStorageService(applicationPaths);
				var fileDeleteHelper = GetFileDeleteHelper();
				var importer = TakeImporterFactory.Create(fileDeleteHelper, new TakeDataFilesService(fileStorage, fileDeleteHelper), fileStorage);
				var imported = 0;
				// Imports run outside any DoAsync, and only adding each take to the destination
				// happens inside one.
				foreach (var takeFile in takeFiles)
				{
					try
					{
						var take = importer.Import(takeFile);
						if (take == null)
						{
							Console.WriteLine("Failed to import " + takeFile.Name);
							continue;
						}
						take.Type = TakeTypeEnum.ImportedFromTake;
						// Each take goes through its own DoAsync, so a failure on one take leaves
						// takes added before it in the destination.
						await destination.DoAsync(ctx =>
							ctx.AddNewTakeAndCreateStudentAndSessionIfNotFound(ctx.GetDefaultInstructor().Id, take, int.MaxValue, takeFile)).ConfigureAwait(false);
						imported++;
					}
					catch (Exception e)
					{
						Console.WriteLine("Failed to import " + takeFile.Name + ": " + e.Message);
					}
				}
				Console.WriteLine("Imported {0} of {1} takes.", imported, takeFiles.Count);
			}
			finally
			{
				// Removes the exported take files even when the export or import throws.
				transferDir.Delete(true);
			}
		}

		/// <summary>
		///     A unit of work on the given database file, brought to the current schema.
		/// </summary>
		private static async Task<EfUnitOfWork> OpenDatabaseFileAsync(IApplicationPaths applicationPaths, string databaseFile)
		{
			// The connection string comes from the given file, while the unit of work and the
			// initializer still use the installation's database directory from applicationPaths.
			var connectionStringProvider = new CustomSqliteConnectionStringProvider(databaseFile);
			var builder = new DbContextOptionsBuilder<ScDbContext>();
			builder.UseSqlite(connectionStringProvider.GetConnectionString());
			var sessionSaveInterceptor = new ScDbContextEventInterceptor();
			builder.AddInterceptors(new ScDbContextFileInterceptor(), sessionSaveInterceptor);
			var unitOfWork = new EfUnitOfWork(builder.Options, applicationPaths.DatabaseDir);
			unitOfWork.ConnectToInterceptor(sessionSaveInterceptor);
			await new DatabaseInitializer(applicationPaths, connectionStringProvider, unitOfWork, new DatabaseSeeder(), new DatabaseManager(applicationPaths, true))
				.InitializeAsync()
				.ConfigureAwait(false);
			// Returned only after initialization, so callers can query it right away.
			return unitOfWork;
		}
	}
}
