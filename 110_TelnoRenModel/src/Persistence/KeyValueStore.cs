/*
 * A persistent key-value cache backed by a SQLite file, storing each value as UTF-8 JSON in a blob
 * column keyed by a text id. The constructor opens one connection and creates the table, and every
 * later read and write reuses that connection. GetObject and InsertObject return deferred
 * observables, so the SQL runs only when a subscriber subscribes, and a lock shared with Dispose
 * serializes that work.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;

using Microsoft.Data.Sqlite;

using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Persistence;

public sealed class KeyValueStore : IKeyValueStore, IDisposable
{
    /// <summary>
    /// Opened once and kept open for the store's lifetime; it is shared by every call and guarded
    /// by _lock.
    /// </summary>
    private readonly SqliteConnection _connection;
    private bool _isDisposed;

    public KeyValueStore() : this(BuildBlobCacheConnectionString())
    {
    }

    internal KeyValueStore(string connectionString)
    {
        _connection = new SqliteConnection(connectionString);
        _connection.Open();

        using var cmd = _connection.CreateCommand();
        cmd.CommandText =
        @"CREATE TABLE IF NOT EXISTS CacheEntry (
    Id TEXT PRIMARY KEY,
    CreatedAt INTEGER NOT NULL,
    ExpiresAt INTEGER,
    TypeName TEXT,
    Value BLOB
);";
        cmd.ExecuteNonQuery();
    }

    private static string BuildBlobCacheConnectionString()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MotionCatalyst",
            "BlobCache");
        // Makes sure the folder exists so SQLite can create the database file there; it does
        // nothing if the folder is already present.
        Directory.CreateDirectory(folder);
        var dbPath = Path.Combine(folder, "blobs.db");
        return $"Data Source={dbPath}";
    }

    /// <summary>
    /// Shared by reads, writes and Dispose, so commands never overlap on the single connection and
    /// never run after it is disposed.
    /// </summary>
    private readonly object _lock = new();

    public IObservable<T> GetObject<T>(string key) =>
        Observable.Defer(() =>
        {
            lock (_lock)
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                using var cmd = _connection.CreateCommand();
                // A row with a NULL ExpiresAt never expires; otherwise it is returned only while
                // its UTC tick count is later than now.
                cmd.CommandText = "SELECT Value, TypeName FROM CacheEntry WHERE Id = $key AND (ExpiresAt IS NULL OR ExpiresAt > $now);";
                cmd.Parameters.AddWithValue("$key", key);
                cmd.Parameters.AddWithValue("$now", DateTimeOffset.UtcNow.Ticks);

                using var reader = cmd.ExecuteReader();
                // A missing row, an expired row and a NULL Value all end the observable with
                // KeyNotFoundException instead of throwing to the caller.
                if (!reader.Read() || reader.IsDBNull(0))
                    return Observable.Throw<T>(new KeyNotFoundException($"Key '{key}' not found"));

                var bytes = (byte[])reader.GetValue(0);
                var json = System.Text.Encoding.UTF8.GetString(bytes);
                var result = System.Text.Json.JsonSerializer.Deserialize<T>(json);
                return Observable.Return(result!);
            }
        });

    public IObservable<T> GetObjectOrDefault<T>(string key, T defaultValue = default!) =>
        GetObject<T>(key).Catch(Observable.Return(defaultValue));

    public IObservable<Unit> InsertObject<T>(string key, T value) =>
        Observable.Defer(() =>
        {
            lock (_lock)
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                var json = System.Text.Json.JsonSerializer.Serialize(value);
                var bytes = System.Text.Encoding.UTF8.GetBytes(json);
                using var cmd = _connection.CreateCommand();
                // INSERT OR REPLACE overwrites a row with the same Id, so CreatedAt is reset and
                // ExpiresAt becomes NULL again.
                cmd.CommandText = @"INSERT OR REPLACE INTO CacheEntry (Id, CreatedAt, ExpiresAt, TypeName, Value)
VALUES ($key, $created, NULL, $type, $value);";
                cmd.Parameters.AddWithValue("$key", key);
                cmd.Parameters.AddWithValue("$created", DateTimeOffset.UtcNow.Ticks);
                cmd.Parameters.AddWithValue("$type", typeof(T).FullName!);
                cmd.Parameters.AddWithValue("$value", bytes);
                cmd.ExecuteNonQuery();
            }
            return Observable.Return(Unit.Default);
        });

    public void Dispose()
    {
        lock (_lock)
        {
            // Calling Dispose again after the first call returns without doing anything.
            if (_isDisposed) return;
            _isDisposed = true;
            _connection.Dispose();
        }
    }
}
