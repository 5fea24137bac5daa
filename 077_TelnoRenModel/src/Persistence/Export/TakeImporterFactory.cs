/*
 * Builds take importers and migrators that share one default chain of migration steps, with the
 * file services passed in from outside.
 */
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using TelnoRen.Model.Interfaces.Persistence.Export.Migration;
using TelnoRen.Model.Persistence.Export.Migration;

namespace TelnoRen.Model.Persistence.Export;

public static class TakeImporterFactory
{
    public static TakeImporter Create(
        IFileDeleteHelper fileDeleteHelper,
        ITakeDataFilesService takeDataFilesService, IFileStorageService fileStorageService)
    {
        // Create and CreateMigrator both build the migrator from CreateDefaultMigrationSteps, so
        // adding a step there changes both.
        var migrator = new TakeMigrator(CreateDefaultMigrationSteps(takeDataFilesService));

        return new TakeImporter(
            fileDeleteHelper,
            takeDataFilesService,
            fileStorageService,
            migrator,
            TakeExportMapper.ToEntity);
    }

    /// <summary>
    /// Returns the same migrator that Create wires in, without an importer.
    /// </summary>
    public static ITakeMigrator CreateMigrator(ITakeDataFilesService takeDataFilesService)
    {
        return new TakeMigrator(CreateDefaultMigrationSteps(takeDataFilesService));
    }

    public static IMigrateTakeToVersion[] CreateDefaultMigrationSteps(ITakeDataFilesService filesService)
    {
        // The steps are listed by ascending target version, and only the first one needs the files
        // service.
        return
        [
            new MigrateTakeToVersion12FromAllVersionsUpTo11(filesService),
            new MigrateToV13(),
            new MigrateToV14(),
            new MigrateToV15(),
            new MigrateToV16()
        ];
    }
}
