/*
 * Adds the SQL function unicodelower to a connection; it lowercases text using invariant-culture
 * .NET rules and returns NULL unchanged.
 */
using System;
using System.Globalization;

using Microsoft.Data.Sqlite;

namespace MelraLin.MotionCatalyst.Contexts.Persistence;

public static class SqliteCustomFunctions
{
    public static void RegisterCustomFunctions(this SqliteConnection connection)
    {
        connection.CreateFunction<string?, string?>("unicodelower", arg => arg?.ToLower(CultureInfo.InvariantCulture));
    }
}
