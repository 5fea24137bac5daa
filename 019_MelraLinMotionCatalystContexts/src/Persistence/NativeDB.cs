using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using Microsoft.Data.Sqlite;

using MotionCatalyst.Logging;


namespace MelraLin.MotionCatalyst.Contexts.Persistence;

/// <summary>
/// 	Lightweight data access class specifically for server or client that doesn't need the
/// 	overhead of the entire framwork. Note that all code assumes all exceptions will
/// 	be handled by the caller.
/// </summary>
public sealed class NativeDB
    : IDisposable
{
    /// <summary>
    /// Set to null once disposed, so any later call fails on the null connection rather than
    /// touching a disposed one.
    /// </summary>
    private SqliteConnection? _connection = null;

    private bool _isDisposed = false;

    /// <summary>
    /// This is set to true only if this instance of NativeDB owns the underlying Connection.
    /// </summary>
    private readonly bool _ownConnection;

    /// <summary>
    /// The underlying database connection.
    /// </summary>
    public IDbConnection? Connection => _connection;

    /// <summary>
    /// Every command goes through this lock, so one instance runs one command at a time across
    /// threads.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <summary>
    /// This will create an entire ADO.Net object within itself as opposed to the other
    /// constructor that allows for using an instance that's been provided.
    /// </summary>
    public NativeDB(string dataSource)
    {
        _ownConnection = true;

        _connection = new SqliteConnection(dataSource);

        // Registered before Open so the custom functions are available to the first statement run
        // on this connection.
        _connection.RegisterCustomFunctions();

        // Open the connection, if there is an exception, close the connection such that it can be
        // reopened by another call to this ctor if the client wants to try again.
        try
        {
            _connection.Open();
        }
        catch
        {
            _connection.Dispose();
            throw;
        }
    }

    public NativeDB(SqliteConnection dbConnection)
    {
        // The caller keeps ownership of a connection passed in, so Dispose leaves it open.
        _ownConnection = false;

        _connection = dbConnection ?? throw new ArgumentNullException(nameof(dbConnection));
    }

    public void Dispose()
    {
        // Taken under the lock so a dispose cannot run while a command holds the connection, and a
        // second call returns early.
        using var scope = _syncRoot.EnterScope();

        if (_isDisposed)
            return;

        try
        {
            if (_ownConnection)
                _connection?.Dispose();

            _connection = null;
        }
        finally
        {
            // Marked in finally so a throw from the connection's dispose still leaves this
            // instance disposed and never retried.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Check wether any particular column exits.
    /// </summary>
    /// <param name="table">Table name.</param>
    /// <param name="column">Column name.</param>
    /// <returns>true if the column exists</returns>
    public bool CheckIfColumnExists(string table, string column, IEqualityComparer<string>? comparer = null)
    {
        // Defaults to ordinal, case-sensitive matching; pass a case-insensitive comparer to match
        // SQLite's own column lookup.
        comparer ??= EqualityComparer<string>.Default;

        using var syncLock = _syncRoot.EnterScope();

        // If the column list is 0 length it means the table is most likely assigned to a different database then "main"
        string query = $"PRAGMA table_info('{table?.Replace("'", "''")}');";
        // The reader below is consumed within the lock; returning early disposes it and the
        // command before the lock is released.
        using var command = _connection!.CreateCommand();

        command.CommandText = query;
        using var reader = command.ExecuteReader();

        while (reader.Read())
        {
            string dbValue = reader["name"] as string ?? string.Empty;
            if (comparer.Equals(dbValue, column))
                return true;
        }

        return false;
    }

    public bool CheckIfTableExists(string table)
    {
        // Quotes are doubled so a table name such as o'k becomes 'o''k' and stays one literal.
        string query = "SELECT COUNT(*) FROM SQLITE_MASTER WHERE type = 'table' AND name = '" + table?.Replace("'", "''") + "'";
        // COUNT(*) comes back from SQLite as a long, so the cast must be to long, not int.
        return (long)ExecuteScalar(query) > 0;
    }

    public object ExecuteScalar(string sql)
    {
        using var scope = _syncRoot.EnterScope();

        using var command = _connection!.CreateCommand();

        command.CommandText = sql;
        return command.ExecuteScalar();
    }

    public int ExecuteNonQuery(string sql)
    {
        using var scope = _syncRoot.EnterScope();

        using var command = _connection!.CreateCommand();

        command.CommandText = sql;

        return command.ExecuteNonQuery();
    }

    public void Vacuum()
    {
        ExecuteNonQuery("VACUUM;");
    }

    public List<string> ExecuteQueryToStrings(string q)
    {
        var result = new List<string>();

        ExecuteUsingNewCommand(q, cmd =>
        {
            using var reader = cmd.ExecuteReader();

            // Only the first column is read; a NULL or non-text value becomes an empty string
            // rather than being skipped.
            while (reader.Read())
                result.Add(reader.GetValue(0) as string ?? string.Empty);
        });

        return result;
    }

    /// <summary>
    /// This creates the Command and invokes the delegate for the consumer to do whatever
    /// they need to do.
    /// </summary>
    /// <param name="commandText">SQL to create the command.</param>
    /// <param name="action">What to do with the command within the lock.</param>
    public void ExecuteUsingNewCommand(string commandText, Action<SqliteCommand> action)
    {
        using var scope = _syncRoot.EnterScope();

        using var command = _connection!.CreateCommand();

        command.CommandText = commandText;

        // The action runs inside the lock, so it must finish with the command and any reader
        // before returning.
        action(command);
    }

    /// <summary>
    /// This is a convenience method to return a table from a sql statement, doesn't include schema information.
    /// </summary>
    /// <param name="sql">Sql to execute</param>
    /// <returns>DataTable</returns>
    /// <remarks>We should NOT use this for anything other then test code</remarks>
    public DataTable GetDataTable(string sql)
    {
        using var syncBlock = _syncRoot.EnterScope();

        var table = new DataTable();
        using var command = _connection!.CreateCommand();

        command.CommandText = sql;

        using var reader = command.ExecuteReader();

        // Load consumes the whole result set while the lock is held, so the table is complete once
        // returned.
        table.Load(reader);
        return table;
    }

    public SqliteTransaction GetTransaction()
    {
        using var syncBlock = _syncRoot.EnterScope();

        // Only the start of the transaction is locked; commands run on it later still take the
        // lock one by one.
        return _connection!.BeginTransaction();
    }
}
