/*
 * Ensures the native SQLite interop library is loaded once, from the "SQLite" folder under the
 * standard path that NativeLibLoader uses. The static constructor loads it on first use of the
 * class, and other classes also call Initialize before they touch SQLite.
 */
using System;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Persistence.DB.Interop
{
    public class SQLiteLoader
    {
        private const String SQLITE_DLL_NAME = "SQLite.Interop.dll";

        /// <summary>
        /// Set only after a successful load, so a failed load is tried again on the next call.
        /// </summary>
        private static bool _initialized = false;

        static SQLiteLoader()
        {
            Initialize();
        }

        /// <summary>
        /// Preloads SQLite.Interop.dll if it is not already loaded.
        /// </summary>
        public static bool Initialize()
        {
            if (!_initialized)
            {
                try
                {
                    try
                    {
                        NativeLibLoader.LoadFromStandardPath("SQLite\\" + SQLITE_DLL_NAME);
                        _initialized = true;
                    }
                    catch (Exception ex)
                    {
                        // The load failure is wrapped, logged and rethrown. When this happens
                        // inside the static constructor, the runtime surfaces it as a
                        // TypeInitializationException.
                        throw new Exception("Failed to load native dlls", ex);
                    }
                }
                catch (Exception ex)
                {
                    Log.General.ErrorFormat("SQLiteLoader.Initialize: failed to initialize\n" + ex);
                    throw;
                }
            }

            return _initialized;
        }

    }
}
