using System.IO;
using System.Runtime.InteropServices;

namespace MelraLin.Win32;

/// <summary>
/// Loads the native libraries that ship with the program. They lie below a folder beside the program
/// (e.g. "dependencies"), in a folder per process bitness ("x64" or "x86"), each in a subfolder of its
/// vendor, for example dependencies\x64\Torbetro\ftd2xx.dll. A loaded library stays loaded for the
/// life of the process, so the DllImports that name it resolve to that copy.
/// </summary>
public static class NativeLibLoader
{
    public static bool Is64 => Environment.Is64BitProcess;

    public static PlatformTypeEnum Platform => Is64 ? PlatformTypeEnum.X64 : PlatformTypeEnum.X86;

    /// <summary>
    /// The bitness folder below <paramref name="subFolder"/> beside the program, then the one beside
    /// the program itself.
    /// </summary>
    public static IEnumerable<DirectoryInfo> GetPlatformSpecificRelativeLibPaths(string subFolder)
    {
        var platformFolder = Is64 ? "x64" : "x86";
        if (!string.IsNullOrEmpty(subFolder))
            yield return new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, subFolder, platformFolder));
        yield return new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, platformFolder));
    }

    /// <summary>
    /// Loads <paramref name="relativePath"/> from the first of
    /// <see cref="GetPlatformSpecificRelativeLibPaths"/> that holds it and returns that file; a missing
    /// file or a failed load throws.
    /// </summary>
    public static FileInfo LoadFromStandardPath(string relativePath, string subFolder)
    {
        var candidates = GetPlatformSpecificRelativeLibPaths(subFolder)
            .Select(dir => new FileInfo(Path.Combine(dir.FullName, relativePath)))
            .ToList();
        var file = candidates.FirstOrDefault(f => f.Exists);
        if (file == null)
        {
            throw new FileNotFoundException("Native library not found", candidates[0].FullName);
        }

        LoadSpecificFile(file);
        return file;
    }

    /// <summary>
    /// Loads a library that a driver installs into the Windows system folder (e.g. a camera
    /// driver's API DLL) and returns that file; a failed load throws.
    /// </summary>
    public static FileInfo LoadFromSystemPath(string fileName)
    {
        var file = new FileInfo(Path.Combine(Environment.SystemDirectory, fileName));
        LoadSpecificFile(file);
        return file;
    }

    /// <summary>
    /// Loads the library at the given path; a failed load throws.
    /// </summary>
    public static IntPtr LoadSpecificFile(FileInfo file)
    {
        ArgumentNullException.ThrowIfNull(file);
        return NativeLibrary.Load(file.FullName);
    }
}
