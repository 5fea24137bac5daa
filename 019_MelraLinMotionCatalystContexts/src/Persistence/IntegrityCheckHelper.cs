using System;
using System.Data;
using System.Text;

using Microsoft.Data.Sqlite;

using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence;

/// <summary>
/// Static methods used to ensure the integrity of the database and to repair it should there be an issue.
/// </summary>
public static class IntegrityCheckHelper
{
    public static bool DoIntegrityCheck(string filepath, string debugTag)
    {
        using var ndb = new NativeDB(BuildConnectionString(filepath));

        return DoIntegrityCheck(ndb, debugTag);
    }

    public static bool DoIntegrityCheck(NativeDB ndb, string debugTag)
    {
        bool isOk = true;
        var messageBuilder = new StringBuilder();
        DataTable? table = null;

        try
        {
            table = ndb.GetDataTable("PRAGMA integrity_check");

            if ((string)table.Rows[0]["integrity_check"] != "ok")
            {
                isOk = false;

                foreach (DataRow row in table.Rows)
                    foreach (object? item in row.ItemArray)
                        messageBuilder.Append("\t" + item?.ToString());
            }
        }
        catch (Exception)
        {
            isOk = false;
            throw;
        }
        finally
        {
            // This also runs when an exception was rethrown; in that case the log message usually
            // has no detail text.
            if (!isOk)
            {
                Log.Model.Error($"FAILED on {debugTag}!, {messageBuilder}");

            }
            table?.Dispose();
        }

        return isOk;
    }

    /// <summary>
    /// This sets no busy timeout and no foreign key option, unlike SqliteConnectionStringProvider.
    /// </summary>
    private static string BuildConnectionString(string filePath)
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = filePath
        };

        return builder.ToString();
    }
}
