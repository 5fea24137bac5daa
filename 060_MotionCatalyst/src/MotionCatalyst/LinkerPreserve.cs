/*
 * References Akavache's SQLite blob cache type; any use of the class throws.
 */
using System;

namespace MotionCatalyst;

[Preserve]
public static class LinkerPreserve
{
    static LinkerPreserve()
    {
        throw new Exception( typeof( Akavache.Sqlite3.SQLitePersistentBlobCache ).FullName );
    }
}
