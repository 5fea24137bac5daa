/*
 * Sets up Akavache's SQLite-backed cache: Batteries_V2.Init loads the SQLite provider before
 * CacheDatabase.Initialize registers the System.Text.Json serializer and application name, and the
 * LocalMachine cache is then exposed as BlobCache.
 */
using System.Runtime;
using Akavache;
using Akavache.Sqlite3;
using Akavache.SystemTextJson;

using SQLitePCL;

namespace TelnoRen.Model.Persistence;

public sealed class BlobPersistenceLocalMachine : MelraLin.MotionCatalyst.DomainModel.IBlobPersistence
{
    public BlobPersistenceLocalMachine()
    {
        //https://github.com/reactiveui/Akavache/wiki/Fsharp
        //https://github.com/akavache/Akavache/blob/main/INSTALL.md#sqlite-provider
        Batteries_V2.Init();

        CacheDatabase.Initialize<SystemJsonSerializer>(b =>
        {
            b.WithApplicationName("MotionCatalyst")
            .WithSqliteProvider()
            .WithSqliteDefaults();
        } , null);

        BlobCache = CacheDatabase.LocalMachine;
    }

    public IBlobCache BlobCache { get; }
}
