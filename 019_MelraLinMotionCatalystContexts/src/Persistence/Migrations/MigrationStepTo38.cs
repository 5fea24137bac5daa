/*
 * Removes the root-directory prefix from trajectory file paths stored in LaunchMonitorData.
 * MigrationScript first checks that both application directories are absolute and exist. It then
 * reads the distinct prefixes that come before '\golfers\' in the ball and club path columns, and
 * strips each prefix from both columns with SQL updates. The two application directories are only
 * logged and checked; the prefixes that get removed come from the stored data itself. A
 * two-substep progress monitor advances after the query and again after the conversion.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.Installation.Info;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo38 : MigrationStepBase
{
    private readonly IApplicationPaths _appPaths;

    public MigrationStepTo38(NativeDB db, IApplicationPaths applicationPaths) : base(db, 37)
    {
        _appPaths = applicationPaths;
    }


    protected override void MigrationScript()
    {
        // The database dir location that should be in the database.
        DirectoryInfo correctAppDataDir = _appPaths.DatabaseDir;

        // The database dir path that is currently stored in the database.
        DirectoryInfo incorrectAppDataDir = _appPaths.DataDir;

        Log.Model.Info($"DatabasePath: {correctAppDataDir.FullName}");
        Log.Model.Info($"DataPath: {incorrectAppDataDir.FullName}");
        
        // Validation throws before any database change, so a bad directory leaves the paths
        // untouched.
        EnsureValidDirectoryPathAndExists(incorrectAppDataDir);
        EnsureValidDirectoryPathAndExists(correctAppDataDir);

        using var progress = new SubstepProgressMonitor(this, 2);

        // The app data dirs used to store paths in the database.
        var databaseDirPaths = GetDatabaseDirPathsStoredInDatabase();
        progress.ItemProcessed();

        ConvertPathsToRelative(databaseDirPaths);
        progress.ItemProcessed();
    }

    private static void EnsureValidDirectoryPathAndExists(DirectoryInfo dir)
    {
        if (Path.IsPathRooted(dir.FullName) == false) {
            throw new ArgumentException("Path is not absolute.")
                .AddData(dir.FullName);
        }

        if (Directory.Exists(dir.FullName) == false) {
            throw new DirectoryNotFoundException("Directory does not exist.")
                .AddData(dir.FullName);
        }
    }


    private void ConvertPathsToRelative(IEnumerable<DirectoryInfo> databaseDirPaths)
    {
        Log.Model.Info("Start converting paths to relative.");

        foreach (var dir in databaseDirPaths) {
            // Slashes become backslashes so the prefix matches the normalised column text, and the
            // prefix ends in a backslash so what remains starts at 'golfers\'.
            string path = dir.FullName.Replace('/', '\\').WithEnding(@"\");
            // Doubling single quotes keeps a directory name such as O'Neil from ending the SQL
            // literal.
            string escapedPath = path.Replace("'", "''");
            Log.Model.Info("Convert DB path: " + dir.FullName);

            // Each column is normalised to backslashes before replace. Replace removes every
            // occurrence of the prefix, not only a leading one.
            var sql = $"""

                       update LaunchMonitorData
                       set BallTrajectoryFilePath = replace(replace(BallTrajectoryFilePath, '/', '\'), '{escapedPath}', '');

                       update LaunchMonitorData
                       set ClubTrajectoryFilePath = replace(replace(ClubTrajectoryFilePath, '/', '\'), '{escapedPath}', '');

                       """;

            DB.ExecuteNonQuery(sql);
        }

        Log.Model.Info("Completed converting paths.");
    }


    private List<DirectoryInfo> GetDatabaseDirPathsStoredInDatabase()
    {
        // For example, the stored path 'C:\App\golfers\a' gives instr 7, and substr(x, 0, 7)
        // yields 'C:\App'. A path without '\golfers\' gives instr 0 and an empty string, which the
        // filter drops along with relative results.
        return new[] {
                // Ball flight paths.
                "select distinct substr(replace(BallTrajectoryFilePath, '/', '\\'), 0, instr(replace(BallTrajectoryFilePath, '/', '\\'), '\\golfers\\')) from LaunchMonitorData;",

                // Club path.
                "select distinct substr(replace(ClubTrajectoryFilePath, '/', '\\'), 0, instr(replace(ClubTrajectoryFilePath, '/', '\\'), '\\golfers\\')) from LaunchMonitorData;",
            }
            .SelectMany(DB.ExecuteQueryToStrings)
            .Where(path => !string.IsNullOrWhiteSpace(path) && Path.IsPathRooted(path))
            .Distinct()
            .Select(path => new DirectoryInfo(path))
            .ToList();
    }
}
