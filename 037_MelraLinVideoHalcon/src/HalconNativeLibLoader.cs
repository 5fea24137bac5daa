/*
 * Prepares the process to use the native HALCON libraries, once per process. It reads HALCONROOT,
 * HALCON_VERSION and HALCON_DOTNET_BINARIES, adds the binaries directory to the DLL search path
 * and checks the libraries it finds against SupportedFileVersion. Problems are reported as text
 * through Error and Warning. Initialize returns true only if Error is empty after the attempt, so
 * a warning alone does not fail loading.
 */
using System.IO;
using System.Reactive.Disposables;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Halcon;

/// <summary>
///     Loads Halcon
/// </summary>
public static class HalconNativeLibLoader
{
    /// <summary>
    /// Observers see each change as setup assigns or appends messages.
    /// </summary>
    public static IObservablePropertyNotNull<string?> Error => _error;
    public static IObservablePropertyNotNull<string?> Warning => _warning;
    private static bool _initialized, _failed;

    /// <summary>
    /// Starts empty, so an empty string in the checks below means no error so far.
    /// </summary>
    private static readonly ObservablePropertyNotNull<string?> _error = new(string.Empty);
    private static readonly ObservablePropertyNotNull<string?> _warning = new(string.Empty);
    private static IDisposable? _dllDir;

    private const string SupportedFileVersion = "12.0.3";

    /// <summary>
    ///     Loads the halcon native lib and returns whether loading succeeded (error items are acquired with
    ///     Error and Warning
    /// </summary>
    public static bool Initialize()
    {
        // The outcome of the first call is kept: later calls return it without loading again, so a
        // failed load is not retried in the same process.
        if (_initialized) return !_failed;
        _initialized = true;

        try
        {
            InitializeInternal();
        }
        catch (Exception e)
        {
            _error.Value = e.ToString();
        }

        // Any character in Error fails initialization. This includes an error set before an early
        // return in InitializeInternal, where no exception is thrown.
        if (_error.Value.Any()) _failed = true;

        return !_failed;
    }

    private static void InitializeInternal()
    {
        var halconDir = Environment.GetEnvironmentVariable("HALCONROOT");
        // A missing variable stops setup at once, and the message set here makes Initialize report
        // failure.
        if (halconDir == null)
        {
            _error.Value = "HALCONROOT environment variable not set, cannot load HALCON";
            return;
        }
        Log.Halcon.Info($"Found HALCONROOT=\"{halconDir}\"");

        //HALCON_VERSION
        {
            var version = Environment.GetEnvironmentVariable("HALCON_VERSION");
            if (version == null)
            {
                _error.Value = "HALCON_VERSION environment variable not set, cannot load HALCON";
                return;
            }
            Log.Halcon.Info($"Found HALCON_VERSION=\"{version}\"");

            // A HALCON_VERSION mismatch is only logged; the library version checked below decides
            // the errors and warnings.
            if (version != SupportedFileVersion)
                Log.Halcon.Warn($"Found outdated or newer HALCON version {version}, recommended version {SupportedFileVersion}");
        }

        //HALCON_DOTNET_BINARIES
        try
        {
            var halconDotNetBin = Environment.GetEnvironmentVariable("HALCON_DOTNET_BINARIES");
            if (halconDotNetBin == null)
            {
                _error.Value = "HALCON_DOTNET_BINARIES environment variable not set, cannot load HALCON";
                return;
            }

            var requirementsFlag = false;

          
            // An empty value, or a path that is not an existing directory, falls through to the
            // error further down.
            if (!string.IsNullOrEmpty(halconDotNetBin) && Directory.Exists(halconDotNetBin))
            {
                _dllDir = Win32NativeLibLoader.AddDllDirectory(halconDotNetBin); //Prepend halcon paths to executable library

                // Entries with a null value are reported as missing below, and the value of the
                // "halcon" entry is compared as a version.
                var foundFiles = InitializeRequirementsCheck.CheckLibraries(halconDotNetBin);

                bool incorrectVersion = false;
                // There are three outcomes. A version equal to SupportedFileVersion sets
                // requirementsFlag. A different version only sets a warning. A missing or null
                // entry leaves both flags false, which the next check turns into an error.
                if (foundFiles.TryGetValue("halcon", out var halconVersion))
                    if (halconVersion != null)
                    {
                        if (halconVersion != SupportedFileVersion)
                        {
                            incorrectVersion = true;
                            _warning.Value = "Incorrect version of Halcon binaries, expected " + SupportedFileVersion + ", found " + halconVersion + ". Please contact your representative.";
                        }
                        else
                        {
                            requirementsFlag = true;
                        }
                    }

                if (!incorrectVersion && !requirementsFlag)
                {
                    _error.Value = "Halcon is installed correctly, but not the required SDK build, please contact your representative.";
                }

                // Each missing library appends its message to any error already set, so several
                // problems can appear in one string.
                foreach (var (name, loadedFile) in foundFiles)
                {
                    if (loadedFile == null)
                        _error.Value += "Could not find " + name + " DLL. Check that the path " + halconDotNetBin +
                                        " contains the complete HALCON library.";
                }
            }
            else
            {
                _error.Value = "Couldn't find usable Halcon C++/Native Shared Files at \"" + halconDotNetBin + "\"";
            }    

            if (_error.Value.Length > 0)
                Log.Halcon.Error($"Encountered initialization errors loading HALCON: {_error.Value}");


            // Success is logged only when there is no error and the version matched; a run that
            // ends with a version warning logs no success message.
            if (string.IsNullOrEmpty(_error.Value))
            {
                if (requirementsFlag)
                {
                    Log.Halcon.Info("Halcon library initialization success");
                }
            }
        }
        catch (Exception ex)
        {
            _error.Value = ex.ToString();
            Log.Halcon.Error(ex, $"Error loading halcon library, message {ex.Message}");

            // Only two known messages are mapped to a readable error. Any other exception is
            // rethrown, and Initialize then stores its full text instead.
            if (ex.Message.Contains("the specified module could not be found"))
                _error.Value = "Missing halcon.dll on PATH or contained as a dependency";
            else if (ex.Message.Contains("Bad image format"))
            {
                _error.Value =
                    "Unsupported Halcon binary bit-format: Only Halcon 64-bit and AnyCPU target are supported!";
            }
            else
            {
                throw;
            }
        }
        finally
        {
            Log.Halcon.Info("Finished Halcon lib load");
        }
    }
}
