using System.Runtime.InteropServices;

namespace TelnoRen.Utilities;

/// <summary>
/// Loads the native libraries that ship with the program. They lie in a folder per process
/// bitness beside the program ("x64" or "x86"), each in a subfolder of its vendor, for example
/// x64\FFmpeg\avutil-51.dll. Once loaded, a library stays loaded for the life of the process, so
/// the DllImports that name it resolve to that copy.
/// </summary>
public static class NativeLibLoader
{
    public static bool Is64 => Environment.Is64BitProcess;

    /// <summary>
    /// Folder of the native libraries that match the bitness of this process.
    /// </summary>
    public static DirectoryInfo PlatformSpecificRelativeLibPath =>
        new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, Is64 ? "x64" : "x86"));

    /// <summary>
    /// Loads the library at <paramref name="relativePath"/> below
    /// <see cref="PlatformSpecificRelativeLibPath"/>; a missing file or a failed load throws.
    /// </summary>
    public static IntPtr LoadFromStandardPath(string relativePath)
    {
        var file = new FileInfo(Path.Combine(PlatformSpecificRelativeLibPath.FullName, relativePath));
        if (!file.Exists)
        {
            throw new FileNotFoundException("Native library not found", file.FullName);
        }

        return NativeLibrary.Load(file.FullName);
    }
}
