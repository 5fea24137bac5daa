// Stand-in for Akavache.Sqlite3: the blob cache kept in an SQLite file (one row per key).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Data.Sqlite;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache, IDisposable
    {
        private readonly ISerializer _serializer;
        private readonly SqliteConnection _connection;
        private readonly object _gate = new object();

        public SQLitePersistentBlobCache(string databaseFile, ISerializer serializer)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            var folder = Path.GetDirectoryName(Path.GetFullPath(databaseFile));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString());
            _connection.Open();
            using var create = _connection.CreateCommand();
            create.CommandText = "CREATE TABLE IF NOT EXISTS CacheElement (Key TEXT PRIMARY KEY, TypeName TEXT, Value BLOB, CreatedAt INTEGER)";
            create.ExecuteNonQuery();
        }

        public IObservable<T> GetObject<T>(string key) => Observable.Start(() =>
        {
            byte[] bytes;
            lock (_gate)
            {
                using var cmd = _connection.CreateCommand();
                cmd.CommandText = "SELECT Value FROM CacheElement WHERE Key = $key";
                cmd.Parameters.AddWithValue("$key", key);
                bytes = cmd.ExecuteScalar() as byte[];
            }
            if (bytes == null) throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
            return _serializer.Deserialize<T>(bytes);
        });

        public IObservable<Unit> InsertObject<T>(string key, T value) => Observable.Start(() =>
        {
            var bytes = _serializer.Serialize(value);
            lock (_gate)
            {
                using var cmd = _connection.CreateCommand();
                cmd.CommandText = "INSERT OR REPLACE INTO CacheElement (Key, TypeName, Value, CreatedAt) VALUES ($key, $type, $value, $created)";
                cmd.Parameters.AddWithValue("$key", key);
                cmd.Parameters.AddWithValue("$type", typeof(T).FullName);
                cmd.Parameters.AddWithValue("$value", bytes);
                cmd.Parameters.AddWithValue("$created", DateTime.UtcNow.Ticks);
                cmd.ExecuteNonQuery();
            }
        });

        public void Dispose() => _connection.Dispose();
    }

    public static class SqliteBuilderExtensions
    {
        /// <summary>Named caches are SQLite files under the application's cache folder.</summary>
        public static IAkavacheBuilder WithSqliteProvider(this IAkavacheBuilder builder)
        {
            builder.CacheFactory = name => new SQLitePersistentBlobCache(
                Path.Combine(CacheDatabase.CacheDirectory(builder.ApplicationName), name.ToLowerInvariant() + ".db"), builder.Serializer);
            return builder;
        }

        /// <summary>The default caches on the SQLite provider (the provider is set when none is).</summary>
        public static IAkavacheBuilder WithSqliteDefaults(this IAkavacheBuilder builder) =>
            builder.CacheFactory == null ? builder.WithSqliteProvider() : builder;
    }
}
