/*
 * Declares record types pairing a table with its relationship column and child with parent tables,
 * an exception type, and an extension that adds a lowercase SQL function to a SQLite connection.
 */
using Microsoft.Data.Sqlite;

namespace TelnoRen.Model.Persistence.DB.NativeSQL;


internal record struct TableInfo(string Table, string RelationshipColumn);

internal record struct RelatedTables(TableInfo ChildTable, TableInfo ParentTable);

public sealed class DatabaseManagerException : Exception
{
    public DatabaseManagerException(string message) : base(message) { }
    public DatabaseManagerException(string message, Exception exception) : base(message, exception) { }
}

public static class SqliteCustomFunctions
{
    /// <summary>
    /// The function exists only on this connection, so call this on each connection before SQL uses
    /// unicodelower; null arguments yield null, and lowercasing ignores the current culture.
    /// </summary>
    public static void RegisterCustomFunctions(this SqliteConnection connection)
    {
        connection.CreateFunction("unicodelower", 
            (string arg) => arg?.ToLower(System.Globalization.CultureInfo.InvariantCulture));
    }
}
