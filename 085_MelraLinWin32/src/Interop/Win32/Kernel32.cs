using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MotionCatalyst.Logging;

namespace MelraLin.Win32.Interop.Win32;

/// <summary>
/// Kernel32 functions and the safe wrappers built on them.
/// </summary>
public static partial class Kernel32
{
    private const string Lib = "kernel32.dll";

    /// <summary>
    /// LOAD_LIBRARY_SEARCH_DEFAULT_DIRS: the application folder, System32 and every folder added
    /// with AddDllDirectory.
    /// </summary>
    private const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

    [DllImport(Lib, SetLastError = true)]
    private static extern bool SetDefaultDllDirectories(uint directoryFlags);

    [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern IntPtr AddDllDirectory(string newDirectory);

    [DllImport(Lib, SetLastError = true)]
    private static extern bool RemoveDllDirectory(IntPtr cookie);

    /// <summary>
    /// Adds the folders to the native DLL search path of the process. Never throws: off Windows, or
    /// for a folder that does not exist or that Windows refuses, nothing is added for it. Disposing
    /// the result removes the folders that were added.
    /// </summary>
    public static IDisposable AddDllDirectoriesSafe(params string[] directories)
    {
        var cookies = new List<IntPtr>();
        if (!OperatingSystem.IsWindows() || directories == null)
            return new DllDirectories(cookies);

        try
        {
            // Without this, LoadLibrary ignores the folders added by AddDllDirectory.
            if (!SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS))
                Log.Model.Warn("SetDefaultDllDirectories error code: " + Marshal.GetLastWin32Error());

            foreach (var directory in directories.Where(d => !string.IsNullOrEmpty(d)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!Directory.Exists(directory))
                    continue;

                var cookie = AddDllDirectory(Path.GetFullPath(directory));
                if (cookie == IntPtr.Zero)
                    Log.Model.Warn("AddDllDirectory(" + directory + ") error code: " + Marshal.GetLastWin32Error());
                else
                    cookies.Add(cookie);
            }
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            Log.Model.Warn(ex, "The DLL search path could not be changed");
        }

        return new DllDirectories(cookies);
    }

    public static IDisposable AddDllDirectoriesSafe(IEnumerable<DirectoryInfo> directories)
    {
        return AddDllDirectoriesSafe(directories?.Select(d => d.FullName).ToArray());
    }

    public static IDisposable AddDllDirectorySafe(DirectoryInfo directory)
    {
        return AddDllDirectoriesSafe(directory?.FullName);
    }

    /// <summary>
    /// The folders one AddDllDirectoriesSafe call added; each is removed once, on the first Dispose.
    /// </summary>
    private sealed class DllDirectories : IDisposable
    {
        private List<IntPtr> _cookies;

        public DllDirectories(List<IntPtr> cookies)
        {
            _cookies = cookies;
        }

        public void Dispose()
        {
            var cookies = System.Threading.Interlocked.Exchange(ref _cookies, null);
            if (cookies == null)
                return;

            foreach (var cookie in cookies)
                RemoveDllDirectory(cookie);
        }
    }
}
