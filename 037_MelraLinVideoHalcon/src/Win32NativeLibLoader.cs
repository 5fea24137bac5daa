using System;
using System.IO;
using MelraLin.Win32.Interop.Win32;

namespace MelraLin.Video.Halcon;

/// <summary>
/// Native library search path for the HALCON binaries.
/// </summary>
public static class Win32NativeLibLoader
{
    /// <summary>
    /// Adds the folder to the process's native library search path until the result is disposed.
    /// </summary>
    public static IDisposable AddDllDirectory(string directory)
    {
        return Kernel32.AddDllDirectorySafe(new DirectoryInfo(directory));
    }
}
