/*
 * Imports take files into a database set up under application paths from
 * ApplicationPaths.FromTempDir, then exports each imported take as raw TSV data into its own
 * folder under the destination. ExecuteAsync builds every dependency by hand (file storage, an EF
 * Core SQLite unit of work with two interceptors, settings, feature flags, metric registry) and
 * initializes the database before branching on whether the source is a file or a folder.
 * ConvertSingleTakeFile imports and stores one take inside the unit of work, then exports it by
 * its Id. ConvertTakesInDirectory runs that method concurrently over the found files, sharing one
 * unit of work, importer and exporter, and tallies outcomes with interlocked counters.
 */
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Rx;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.KeyMetrics;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.FeatureFlags;
using TelnoRen.Model.FeatureFlags.Categories;
using TelnoRen.Model.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Model.State;
using CtActivities = TelnoRen.Model.FeatureFlags.Categories.Activities;

namespace MelraLin.App.Commands
{
    [Command("convert-take-to-raw-data", Description = "Convert a take file or folder with takes to raw data")]
    public sealed partial class ConvertTakeToRawDataCommand : ICommand
    {
        [CommandOption("source", 's', Description = "Path to .take file or folder containing .take files")]
        public required string SourcePath { get; set; }

        [CommandOption("dest", 'd', Description = "Path to output directory for raw data")]
        public required DirectoryInfo DestinationDir { get; set; }

        [CommandOption("types", 't', Description = "Types of raw data to export (comma-separated, e.g. 'Force,LaunchMonitor')")]
        public TsvDataTypeEnum DataTypes { get; set; } = TsvDataTypeEnum.All;

        [CommandOption("recursive", 'r', Description = "Search for .take files recursively in subdirectories")]
        public bool IsRecursive { get; set; }

        /// <summary>
        /// Used both as the ParallelOptions limit and as the semaphore's initial count, so any
        /// value below 1 throws when folder conversion starts: zero is rejected by ParallelOptions
        /// and negative values by SemaphoreSlim.
        /// </summary>
        [CommandOption("parallel", 'p', Description = "Maximum number of takes to process in parallel")]
        public int MaxDegreeOfParallelism { get; set; } = Environment.ProcessorCount;


        /// <summary>
        /// Builds the object graph, initializes the database, then converts a single file or a
        /// folder. The completion message prints after either branch returns; in folder mode
        /// per-file errors are caught, so it prints even when some files failed.
        /// </summary>
        public async ValueTask ExecuteAsync(IConsole console)
        {
            // The using scope is the whole method, so these paths outlive every awaited import and
            // export below.
            using var appPaths = ApplicationPaths.FromTempDir();

            var fileStorageService = new FileStorageService(appPaths);
            var fileDeleteHelper = FileDeleteHelper.CreateInSystemTemp("TelnoRen", "ConvertTakeToRawDataCommand");
            var takeDataFilesService = new TakeDataFilesService(fileStorageService, fileDeleteHelper);

            IConnectionStringProvider connectionStringProvider = new SqliteConnectionStringProvider(appPaths);
            var databaseSeeder = new DatabaseSeeder();
            var databaseManager = new DatabaseManager(appPaths, true);
            var fileInterceptor = new ScDbContextFileInterceptor();
            var dbContextOptionsBuilder = new DbContextOptionsBuilder<ScDbContext>().UseSqlite(connectionStringProvider.GetConnectionString(), options => options.MigrationsHistoryTable("__SCMigrationsHistory"));
            var interceptor = new ScDbContextEventInterceptor();
            // Options is read only after both interceptors are added, so the unit of work built
            // from it carries them.
            dbContextOptionsBuilder.AddInterceptors(fileInterceptor, interceptor);

            var unitOfWork = new EfUnitOfWork(dbContextOptionsBuilder.Options, appPaths.DatabaseDir);
            unitOfWork.ConnectToInterceptor(interceptor);

            var databaseInitializer = new DatabaseInitializer(appPaths, connectionStringProvider, unitOfWork, databaseSeeder, databaseManager);
            // Awaited before the importer or exporter exists, so the database is initialized
            // before any take is added to it.
            await databaseInitializer.InitializeAsync();


            var importer = TakeImporterFactory.Create(fileDeleteHelper, takeDataFilesService, fileStorageService);
            var settings = new SettingsModel(appPaths.SettingsDir);
            settings.Save();

            using var product = new ProductModel(TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseProducts.MotionCatalyst);

            var keyMetricsFlagsModel = new KeyMetricsFlagsModel(product);
            // The same keyMetricsFlagsModel instance goes into the feature flags and into the
            // exporter, so both see one object.
            IActivityFlagsModel activityFlags = new ActivityFlagsModel(new GolfActivityFlagsModel(), new BaseballFlagsModel(), new SoftballFlagsModel(), new BalanceActivityFlagsModel(), new JumpActivityFlagsModel(), new OtherActivityFlagsModel(), new SkiActivityFlagsModel(), new StrengthActivityFlagsModel());
            IFeatureFlagsModel featureFlags = new FeatureFlagsModel(new DrawingToolFlagsModel(), new LicenseFlagsModel(product), new LessonFlagsModel(), new HardwareFlagsModel(), new UsersFlagsModel(), new BrandingFlagsModel(), new LaunchMonitorFlagsModel(), keyMetricsFlagsModel, new AnalysisFlagsModel(), activityFlags, new DataBoxLayoutFlagsModel(), new DataSharingFlagsModel(), new ComponentFlagsModel());
            IPleaseWaitModel pleaseWaitModel = new PleaseWaitModel();

            IAnalysisFactory analysisFactory = new AnalysisFactory(featureFlags);

            IMetricRegistryModel globalMetricRegistry = new MetricRegistryModel(new MetricDefinitionLoaderService());
            IMetricProviderFactory keyMetricsFactory = new MetricProviderFactory();

            // The exporter gets the same unit of work the importer writes through, so it can look
            // up takes by the Ids assigned during import.
            var exporter = new TsvDataExporter(keyMetricsFlagsModel, settings, takeDataFilesService, unitOfWork, pleaseWaitModel, new SchedulerProvider(), analysisFactory, globalMetricRegistry, keyMetricsFactory);

            // A file is checked first, so a path that is a file never takes the folder branch. The
            // output folder is the file name without extension: "takes/swing1.take" exports into
            // DestinationDir/swing1.
            if (File.Exists(SourcePath))
            {
                var takeFileName = Path.GetFileNameWithoutExtension(SourcePath);
                var takeDirInfo = DestinationDir.CreateSubdirectory(takeFileName);

                await console.Output.WriteLineAsync($"Converting take file: {SourcePath}");
                await ConvertSingleTakeFile(unitOfWork, importer, SourcePath, exporter, DataTypes, takeDirInfo);
            }
            else if (Directory.Exists(SourcePath))
            {
                await ConvertTakesInDirectory(unitOfWork, importer, SourcePath, exporter, DataTypes, IsRecursive, console);
            }
            else
            {
                throw new FileNotFoundException($"The specified source path '{SourcePath}' does not exist.");
            }

            await console.Output.WriteLineAsync("Conversion completed successfully.");
        }

        /// <summary>
        /// The take is imported and added inside unitOfWork.Do, and its Id is read only after Do
        /// returns, so the export receives the Id that the add produced.
        /// </summary>
        private async Task ConvertSingleTakeFile(IUnitOfWork unitOfWork, TakeImporter importer, string takeFilePath, ITsvDataExporter exporter, TsvDataTypeEnum dataTypes, DirectoryInfo takeDirInfo)
        {

            var take = unitOfWork.Do(ctx =>
            {
                var importedTake = importer.Import(new FileInfo(takeFilePath));
                if (importedTake != null)
                {
                    // Every imported take is forced to ImportedFromTake, whatever type the file carried.
                    importedTake.Type = MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum.ImportedFromTake;
                    ctx.AddNewTakeAndCreateStudentAndSessionIfNotFound(ctx.GetDefaultInstructor().Id, importedTake, int.MaxValue);
                }
                return importedTake;
            });


            await exporter.ExportAsync(takeDirInfo, [take.Id], dataTypes, false);
        }

        private async Task ConvertTakesInDirectory(IUnitOfWork unitOfWork, TakeImporter importer, string directoryPath, ITsvDataExporter exporter, TsvDataTypeEnum dataTypes, bool recursive, IConsole console)
        {
            await console.Output.WriteLineAsync($"Converting takes in directory: {directoryPath}");

            var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Only files matching "*.take" are collected. With recursive set, every subfolder is
            // searched and files are processed in whatever order the concurrent loop picks.
            var takeFiles = Directory.GetFiles(directoryPath, "*.take", searchOption);

            await console.Output.WriteLineAsync($"Found {takeFiles.Length} take files.");

            var semaphore = new SemaphoreSlim(MaxDegreeOfParallelism);
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = MaxDegreeOfParallelism
            };

            // totalProcessed counts every finished file, including failures, while processedCount
            // and skippedCount count only their outcome. With 10 files, 7 converted, 2 skipped and
            // 1 failed, progress reaches 10/10 and the summary reports 7 processed and 2 skipped
            // out of 10.
            int processedCount = 0;
            int skippedCount = 0;
            int totalProcessed = 0;

            await Parallel.ForEachAsync(takeFiles, parallelOptions, async (takeFile, token) =>
            {
                await semaphore.WaitAsync(token);
                try
                {
                    // Relative path with its extension removed: with source "takes" and file
                    // "takes/a/swing.take" this gives "a/swing", so output goes to
                    // DestinationDir/a/swing.
                    var takeFileName = Path.ChangeExtension(Path.GetRelativePath(directoryPath, takeFile), null);
                    // The output folder follows the file's path relative to the source folder, so
                    // takes with the same name in different subfolders get separate folders.
                    var takeDirInfo = DestinationDir.CreateSubdirectory(takeFileName);

                    await ConvertSingleTakeFile(unitOfWork, importer, takeFile, exporter, dataTypes, takeDirInfo);
                    // Incremented only after the import and export both returned, so a throwing
                    // conversion is never counted as converted.
                    Interlocked.Increment(ref processedCount);

                    // The value returned by Interlocked.Increment is this file's own position, so
                    // each progress line shows a distinct count even when lines print out of
                    // order. For example, the 3rd of 8 files shows 37.50%.
                    var currentTotal = Interlocked.Increment(ref totalProcessed);
                    var percentComplete = ((double)currentTotal / takeFiles.Length) * 100;
                    await console.Output.WriteLineAsync($"Progress: {currentTotal}/{takeFiles.Length} ({percentComplete:F2}%) - Converted: {takeFile}");
                }
                catch (Exception ex) when (ex.InnerException is TelnoRen.Model.DatabaseTools.DatabaseWorkerException)
                {
                    Interlocked.Increment(ref skippedCount);
                    var currentTotal = Interlocked.Increment(ref totalProcessed);
                    var percentComplete = ((double)currentTotal / takeFiles.Length) * 100;
                    // Reported to standard output as already imported, with the same progress
                    // format as a successful conversion.
                    await console.Output.WriteLineAsync($"Progress: {currentTotal}/{takeFiles.Length} ({percentComplete:F2}%) - Skipped (already imported): {takeFile}");
                }
                catch (Exception ex)
                {
                    // A failure advances only the total and prints the full exception to the error
                    // stream with no progress line. It is not rethrown, so the remaining files
                    // still run.
                    Interlocked.Increment(ref totalProcessed);
                    await console.Error.WriteLineAsync($"Failed to convert take file {takeFile}.\n{ex}");
                }
                finally
                {
                    // Released in finally so a slot is returned whether the conversion succeeded,
                    // was skipped or failed.
                    semaphore.Release();
                }
            });

            // Runs after ForEachAsync has been awaited, so all workers have finished and the
            // counters are final.
            await console.Output.WriteLineAsync($"Conversion completed. Processed {processedCount} files, skipped {skippedCount} files, out of {takeFiles.Length} total files.");
        }

        private TsvDataTypeEnum ParseDataTypes(string dataTypesString)
        {
            if (string.IsNullOrWhiteSpace(dataTypesString) || dataTypesString.Equals("All", StringComparison.OrdinalIgnoreCase))
                return TsvDataTypeEnum.All;

            TsvDataTypeEnum result = TsvDataTypeEnum.None;
            foreach (var part in dataTypesString.Split(','))
            {
                if (Enum.TryParse<TsvDataTypeEnum>(part.Trim(), true, out var parsedType))
                    result |= parsedType;
                else
                    Console.WriteLine($"Warning: Unrecognized data type '{part}'. Ignoring.");
            }
            return result;
        }
    }
}
