/*
 * Builds SQLite connection strings: one for a file at a fixed path with foreign key enforcement
 * turned on, and one for a private in-memory database.
 */
using System;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using Microsoft.Data.Sqlite;

namespace MelraLin.MotionCatalyst.Contexts.Persistence
{
    /// <summary>
    /// A concrete implementation of IConnectionStringProvider for SQLite.
    /// </summary>
    public sealed class CustomSqliteConnectionStringProvider : IConnectionStringProvider
    {
        private readonly string _databasePath;

        public CustomSqliteConnectionStringProvider(string databasePath)
        {
            _databasePath = databasePath ?? throw new ArgumentNullException(nameof(databasePath));
        }

        public string GetConnectionString()
        {
            return new SqliteConnectionStringBuilder
            {
                DataSource = _databasePath,
                ForeignKeys = true
            }.ToString();
        }

        /// <summary>
        /// Ignores databaseName and returns the file-based string, so tests using it share the real
        /// database path.
        /// </summary>
        public string GetTestConnectionString(string? databaseName = null)
        {
            return GetConnectionString();
        }

        public string GetInMemoryConnectionString()
        {
            // Foreign keys are not set here, so the in-memory string leaves enforcement at
            // SQLite's default.
            return new SqliteConnectionStringBuilder
            {
                DataSource = ":memory:"
            }.ToString();
        }
    }
}
