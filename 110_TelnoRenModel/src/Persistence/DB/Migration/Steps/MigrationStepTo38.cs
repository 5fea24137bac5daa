/*
 * Rewrites the absolute ball and club trajectory file paths in LaunchMonitorData into paths
 * relative to the folder that holds 'golfers', as the step from version 37. MigrationScript first
 * checks that the data and database directories are absolute and exist. It then reads the distinct
 * prefixes stored in the table and strips each prefix from both path columns, reporting one
 * progress substep per phase.
 */
using MelraLin.Utils.Extensions;

using MotionCatalyst.Logging;

using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
///     Migrate the 37 database to 38 database. Converts stored trajectory file paths to relative paths.
/// </summary>
internal sealed class MigrationStepTo38 : MigrationStepBase
{
    private readonly IApplicationPaths _appPaths;

    public MigrationStepTo38( NativeDB db, IApplicationPaths applicationPaths ) : base( db, 37 )
    {
        _appPaths = applicationPaths;
    }

    protected override void MigrationScript()
    {
        var dbDir   = _appPaths.DatabaseDir;
        var dataDir = _appPaths.DataDir;

        Log.Model.Info( $"DatabasePath: {dbDir.FullName}" );
        Log.Model.Info( $"DataPath: {dataDir.FullName}" );

        EnsureValidDirectoryPathAndExists( dataDir );
        EnsureValidDirectoryPathAndExists( dbDir );

        using var progress = new SubstepProgressMonitor( this, 2 );

        var storedDatabaseDirPath = GetDatabaseDirPathsStoredInDatabase();
        progress.ItemProcessed();

        ConvertPathsToRelative( storedDatabaseDirPath );
        progress.ItemProcessed();
    }

    /// <summary>
    /// Throws before any SQL of this step runs if either directory is relative or missing.
    /// </summary>
    private static void EnsureValidDirectoryPathAndExists( DirectoryInfo dir )
    {
        if( !Path.IsPathRooted( dir.FullName ) )
        {
            throw new ArgumentException( @"Path is not absolute." ).AddData( dir.FullName );
        }

        if( !Directory.Exists( dir.FullName ) )
        {
            throw new DirectoryNotFoundException( "Directory does not exist." ).AddData( dir.FullName );
        }
    }

    private void ConvertPathsToRelative( IEnumerable<DirectoryInfo> databaseDirPaths )
    {
        Log.Model.Info( "Start converting paths to relative." );

        foreach( var dbDir in databaseDirPaths )
        {
            // Stored paths are compared after turning '/' into '\', so the prefix is normalised
            // the same way and given a trailing backslash; 'C:\data' becomes 'C:\data\', and
            // 'C:\data\golfers\a.bin' is left as 'golfers\a.bin'.
            var dirInDb = dbDir.FullName.Replace( '/', '\\' ).WithEnding( @"\" );
            Log.Model.Info( $"Convert DB path: {dbDir.FullName}" );

            const string script = @"
update LaunchMonitorData
set BallTrajectoryFilePath = replace(replace(BallTrajectoryFilePath, '/', '\'), '{0}', '');

update LaunchMonitorData
set ClubTrajectoryFilePath = replace(replace(ClubTrajectoryFilePath, '/', '\'), '{0}', '');
";
            // Single quotes are doubled because the prefix is spliced into an SQL string literal.
            DB.ExecuteNonQuery( string.Format( script, dirInDb.Replace( "'", "''" ) ) );
        }

        Log.Model.Info( "Completed converting paths." );
    }

    /// <summary>
    /// Each query cuts a path just before its '\golfers\' segment. Paths without that segment give
    /// an empty prefix, which the filter drops along with relative ones, and Distinct merges
    /// prefixes shared by both columns.
    /// </summary>
    private List<DirectoryInfo> GetDatabaseDirPathsStoredInDatabase()
    {
        return new[]
               {
                   "select distinct substr(replace(BallTrajectoryFilePath, '/', '\\'), 0, instr(replace(BallTrajectoryFilePath, '/', '\\'), '\\golfers\\')) from LaunchMonitorData;",
                   "select distinct substr(replace(ClubTrajectoryFilePath, '/', '\\'), 0, instr(replace(ClubTrajectoryFilePath, '/', '\\'), '\\golfers\\')) from LaunchMonitorData;"
               }.SelectMany( DB.ExecuteQueryToStrings )
                .Where( path => !string.IsNullOrWhiteSpace( path ) && Path.IsPathRooted( path ) )
                .Distinct()
                .Select( path => new DirectoryInfo( path ) )
                .ToList();
    }
}
