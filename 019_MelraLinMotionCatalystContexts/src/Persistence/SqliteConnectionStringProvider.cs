/*
 * Builds Microsoft.Data.Sqlite connection strings for the application's database file, a fresh
 * temporary file for tests, or an in-memory database. Every variant goes through one private
 * builder, so all of them share a 30-second busy timeout and foreign key enforcement.
 */
using System;
using System.IO;

using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

using Microsoft.Data.Sqlite;

using TelnoRen.Installation.Info;


namespace MelraLin.MotionCatalyst.Contexts.Persistence;

public sealed class SqliteConnectionStringProvider : IConnectionStringProvider
{
    /// <summary>
    /// This is the number of seconds a command waits on a locked database before it fails, and it
    /// is passed to DefaultTimeout.
    /// </summary>
    internal const int BusyTimeoutSeconds = 30;

    private readonly IApplicationPaths _applicationPaths;

    /// <summary>
    /// Initializes a new instance of the ConnectionStringProvider class.
    /// </summary>
    public SqliteConnectionStringProvider(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    public string GetConnectionString()
    {
        return BuildConnectionString (_applicationPaths.DatabaseFile.FullName);
    }

    public string GetTestConnectionString(string? databaseName = null)
    {
        // With no name given, a random file name in the temp directory gives each test its own
        // database. SQLite creates that file when the connection opens.
        databaseName ??= Path.Combine (Path.GetTempPath(), Path.GetRandomFileName());

        return BuildConnectionString(databaseName);
    }

    public string GetInMemoryConnectionString()
    {
        // Each connection to ":memory:" gets its own private database, which is lost when that
        // connection closes.
        return BuildConnectionString (":memory:");
    }


    private static string BuildConnectionString (string dataSource, bool failIfMissing = false)
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = dataSource,

            // Waiting for the write lock beats failing on the first contended commit.
            DefaultTimeout = BusyTimeoutSeconds,

            ForeignKeys = true
        };

        // ReadWrite mode makes opening fail when the file is missing, instead of the default
        // behavior of creating it.
        if (failIfMissing)
        {
            builder.Mode = SqliteOpenMode.ReadWrite;
        }

        return builder.ToString();
    }
}
