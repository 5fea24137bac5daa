/*
 * Loads the MVS camera SDK's native library and accepts it only if the SDK reports at least
 * MinimumSupportedVersion. InitializeInternal first preloads GCC runtime DLLs from this assembly's
 * folder. It then locates MvCameraControl.dll under the MVS runtime folder in Common Program Files
 * (x86), or else under the NA one, adds that folder to the DLL search directories and loads the
 * file. Every failure ends in a false return rather than an exception, and the search-directory
 * handle is kept until Dispose.
 */
using MelraLin.Collect.Core;
using MelraLin.Win32;
using MelraLin.Win32.Interop.Win32;
using MotionCatalyst.Logging;
using System;
using System.IO;
using System.Reflection;
using MvCamCtrl.NET;

namespace MelraLin.Video.MVS;

/// <summary>
/// Initializer.
/// </summary>
public sealed class Initializer : HardwareSystemInitializerBase, IDisposable
{
    private bool _isDisposed;
    /// <summary>
    /// Handle returned when the SDK folder is added to the DLL search directories; it stays null if
    /// loading fails before that step.
    /// </summary>
    private IDisposable? _libsPath;

    /// <summary>
    /// Gets the minimum supported SDK version.
    /// </summary>
    public static Version MinimumSupportedVersion => new(3, 5, 0, 4);

    /// <summary>
    /// Disposes the initializer.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the instance disposed even if disposing the handle throws, so a
        // later call does not try again.
        try
        {
            _libsPath?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <inheritdoc />
    protected override bool InitializeInternal()
    {
        try
        {
            try
            {
                PreloadMinGWRuntimeDlls();

                // Chooses the runtime subfolder that matches the process bitness reported by
                // NativeLibLoader.
                var basePath = NativeLibLoader.Is64 ? "Win64_x64" : "Win32_i86";
                var libPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                    "MVS\\Runtime",
                    basePath,
                    "MvCameraControl.dll");

                // Fall back to NA dir if not found
                var fileInfo = new FileInfo(libPath);
                // The fallback path is used without its own existence check; if it is missing too,
                // the load below fails and that failure is reported as false.
                if (!fileInfo.Exists)
                {
                    fileInfo = new FileInfo(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        "NA\\Runtime",
                        basePath,
                        "MvCameraControl.dll"));
                }

                _libsPath = Kernel32.AddDllDirectorySafe(fileInfo.Directory);
                NativeLibLoader.LoadSpecificFile(fileInfo);
            }
            catch (Exception ex)
            {
                // Wrapping marks load failures so the outer handler returns false without adding
                // its generic warning.
                throw new NativeLibLoaderException("Failed to load native dlls", ex);
            }

            var sdkVer = MyCamera.MV_CC_GetSDKVersion_NET();

            // The SDK packs its version one byte per component, high byte first: 0x03050004 gives
            // 3.5.0.4.
            var sdkVerHex0 = sdkVer >> 24 & 0xff;
            var sdkVerHex1 = sdkVer >> 16 & 0xff;
            var sdkVerHex2 = sdkVer >> 8 & 0xff;
            var sdkVerHex3 = sdkVer & 0xff;

            var sdkVersion = new Version((int)sdkVerHex0, (int)sdkVerHex1, (int)sdkVerHex2, (int)sdkVerHex3);

            Log.Video.Info($"Initialized MVS SDK, Version: {sdkVersion}");

            if (sdkVersion < MinimumSupportedVersion)
            {
                Error = "Please install a newer version of the MVS runtime, download the latest version from https://vendor.example/drivers";
                Log.Video.Warn(Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            // Only other errors, such as one thrown by the version query, are logged here.
            if (ex is not NativeLibLoaderException)
            {
                Log.Video.Warn(ex, "Failed");
            }

            return false;
        }

        return true;
    }

    private static void PreloadMinGWRuntimeDlls()
    {
        // MVS native DLLs are MinGW-built and depend on the GCC runtime DLLs, so these
        // are loaded from this assembly's directory before MvCameraControl.dll.
        var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // With no directory for this assembly, no preload is tried and loading of the SDK goes on.
        if (string.IsNullOrEmpty(dir))
        {
            return;
        }

        string[] runtimeDlls = ["libwinpthread-1.dll", "libgcc_s_seh-1.dll", "libstdc++-6.dll"];
        foreach (var name in runtimeDlls)
        {
            var path = Path.Combine(dir, name);
            // Runtime files that are absent are skipped, and a failed load is only logged, so the
            // SDK load is still attempted.
            if (File.Exists(path))
            {
                try
                {
                    NativeLibLoader.LoadSpecificFile(new FileInfo(path));
                }
                catch (Exception ex)
                {
                    // Not fatal.
                    Log.Video.Warn(ex, $"Failed to pre-load {name}");
                }
            }
        }
    }
}
