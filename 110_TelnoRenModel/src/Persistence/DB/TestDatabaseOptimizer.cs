/*
 * Keeps one process-wide template database file and copies it to create new databases instead of
 * building each from scratch. RegisterAsTemplate copies a finished database into the temp folder
 * under a unique versioned name and records its path and migration version. TryCreateFromTemplate
 * copies that file to a target only while the recorded version equals
 * MigrationManager.DatabaseVersion and the file still exists. Both methods share the static fields
 * under one lock, and both log and swallow every exception.
 */
using System;
using System.IO;
using System.Threading;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Persistence.DB;

internal static class TestDatabaseOptimizer
{
    private static string? _templateDatabasePath;
    /// <summary>
    /// -1 marks that no template has been recorded yet. A template recorded at version 5 is ignored
    /// once DatabaseVersion reports 6, so TryCreateFromTemplate returns false until
    /// RegisterAsTemplate runs again.
    /// </summary>
    private static int _templateDatabaseVersion = -1;
    private static readonly Lock TemplateLock = new();

    public static bool TryCreateFromTemplate(string targetDatabasePath)
    {
        try
        {
            using var _ = TemplateLock.EnterScope();

            var currentVersion = MigrationManager.DatabaseVersion;

            if (_templateDatabasePath is not null &&
                _templateDatabaseVersion == currentVersion &&
                File.Exists(_templateDatabasePath))
            {
                File.Copy(_templateDatabasePath, targetDatabasePath, overwrite: true);

                Log.Model.Debug($"Database created from template v{currentVersion}");

                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            Log.Model.Debug(ex,
                "Failed to create database from template, falling back to traditional creation");

            return false;
        }
    }

    public static void RegisterAsTemplate(string databasePath)
    {
        try
        {
            using var _ = TemplateLock.EnterScope();

            var currentVersion = MigrationManager.DatabaseVersion;

            // Registers again only when there is no usable template, so repeated calls while a
            // current template exists keep the first file.
            if (_templateDatabasePath is null ||
                _templateDatabaseVersion != currentVersion ||
                !File.Exists(_templateDatabasePath))
            {
                var tempDir = Path.GetTempPath();

                var templateName = $"TelnoRen_Template_v{currentVersion}_{Guid.NewGuid():N}.db";

                var templatePath = Path.Combine(tempDir, templateName);

                if (_templateDatabasePath is not null && File.Exists(_templateDatabasePath))
                {
                    try
                    {
                        File.Delete(_templateDatabasePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Model.Debug(ex, "Failed to delete old template database");
                    }
                }

                File.Copy(databasePath, templatePath, overwrite: true);

                _templateDatabasePath = templatePath;

                _templateDatabaseVersion = currentVersion;

                Log.Model.Debug($"Database template v{currentVersion} created from {databasePath}");
            }
        }
        catch (Exception ex)
        {
            Log.Model.Debug(ex, "Failed to register database as template");
        }
    }
}
