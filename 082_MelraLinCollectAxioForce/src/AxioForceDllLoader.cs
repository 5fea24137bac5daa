using System.Reflection;
using System.Runtime.InteropServices;
using MelraLin.Collect.AxioForce.PInvoke;
using MelraLin.Win32;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.AxioForce;

/// <summary>
///     Loads and manages AxioForce native DLLs.
/// </summary>
public sealed class AxioForceDllLoader
{
    private const string SdkDllName = "axioforce_c_api";
    private const string SdkDllRelativePath = @"AxioForce\axioforce_c_api.dll";

    private const string WrapperDllName = "axioforce_wrapper";
    private const string WrapperDllFileName = "axioforce_wrapper.dll";

    /// <summary>
    /// The instance is built on first access to Instance, so the SDK load runs once per process and
    /// only when something asks for it.
    /// </summary>
    private static readonly Lazy<AxioForceDllLoader> LazyInstance = new(static () => new AxioForceDllLoader());

    private readonly bool _isDllAvailable;
    private readonly string? _loadError;
    private readonly string? _sdkDllFullPath;
    private readonly string? _wrapperDllFullPath;

    private AxioForceDllLoader()
    {
        try
        {
            // Any failure here, including a missing SDK, is caught below and leaves the loader
            // unavailable rather than throwing to the caller.
            var sdkDllFile = NativeLibLoader.LoadFromStandardPath(SdkDllRelativePath, "dependencies");
            _sdkDllFullPath = sdkDllFile.FullName;
            _isDllAvailable = true;

            // The wrapper DLL is expected next to this assembly
            var currentDllDir = Path.GetDirectoryName(typeof(AxioForceDllLoader).Assembly.Location);
            // A missing wrapper is not an error: the SDK alone still counts as available, and the
            // resolver then returns zero for wrapper imports.
            if (currentDllDir is not null)
            {
                var wrapperDllPath = Path.Combine(currentDllDir, WrapperDllFileName);
                if (File.Exists(wrapperDllPath))
                {
                    _wrapperDllFullPath = wrapperDllPath;
                    Log.Collect.Debug($"AxioForce native wrapper DLL found at: {_wrapperDllFullPath}");
                }
            }

            // Registered only after the SDK path is known, so the resolver never runs without a
            // path to load from.
            RegisterDllImportResolver();

            Log.Collect.Info($"AxioForce DLL loaded successfully from: {_sdkDllFullPath}");
        }
        catch (Exception ex)
        {
            // Once constructed, the loader never retries; a failed load stays failed for the
            // process.
            _isDllAvailable = false;
            _loadError = $"Failed to load AxioForce DLL: {ex.Message}";
            Log.Collect.Warn(ex, "Failed to load AxioForce DLL.");
        }
    }

    /// <summary>
    ///     Registers a DllImport resolver to load the AxioForce DLL from the specified path.
    /// </summary>
    private void RegisterDllImportResolver()
    {
        // When the DLL is a standalone DLL (not copied alongside the app),
        // we must instruct the runtime to load it from its full path.
        NativeLibrary.SetDllImportResolver(typeof(AxioForceApi).Assembly, (libraryName, _, _) =>
        {
            // Imports may name the library with or without the .dll suffix, so both forms are
            // matched.
            if (libraryName.Equals(SdkDllName, StringComparison.OrdinalIgnoreCase) ||
                libraryName.Equals($"{SdkDllName}.dll", StringComparison.OrdinalIgnoreCase))
            {
                IntPtr hModule;
                if (_sdkDllFullPath is not null && File.Exists(_sdkDllFullPath) &&
                    NativeLibrary.TryLoad(_sdkDllFullPath, out hModule))
                {
                    return hModule;
                }

                // Returning zero hands resolution back to the runtime's default search.
                return IntPtr.Zero;
            }
            else if (libraryName.Equals(WrapperDllName, StringComparison.OrdinalIgnoreCase) ||
                     libraryName.Equals(WrapperDllFileName, StringComparison.OrdinalIgnoreCase))
            {
                if (_wrapperDllFullPath is not null && File.Exists(_wrapperDllFullPath))
                {
                    IntPtr hModule;
                    if (NativeLibrary.TryLoad(_wrapperDllFullPath, out hModule))
                    {
                        Log.Collect.Debug($"AxioForce native wrapper DLL loaded from: {_wrapperDllFullPath}");
                        return hModule;
                    }

                    Log.Collect.Warn($"Failed to load AxioForce native wrapper DLL from: {_wrapperDllFullPath}");
                }
                else
                {
                    Log.Collect.Debug("AxioForce native wrapper DLL not found.");
                }

                return IntPtr.Zero;
            }

            // Other libraries in the assembly fall through to default resolution.
            return IntPtr.Zero;
        });
    }

    /// <summary>
    ///     Gets the singleton instance of <see cref="AxioForceDllLoader" />.
    /// </summary>
    public static AxioForceDllLoader Instance => LazyInstance.Value;

    /// <summary>
    ///     Gets a value indicating whether the AxioForce DLL is loaded and available.
    /// </summary>
    public bool IsDllAvailable => _isDllAvailable;

    /// <summary>
    ///     Gets the error message if the DLL failed to load, otherwise null.
    /// </summary>
    public string? LoadError => _loadError;

    /// <summary>
    ///     Initializes the AxioForce DLL system.
    /// </summary>
    /// <returns>True if initialization succeeded; otherwise false.</returns>
    public bool Initialize() => _isDllAvailable;
}
