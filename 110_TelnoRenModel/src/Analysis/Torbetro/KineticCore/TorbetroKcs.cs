/*
 * Decides whether the native Torbetro KCS library can be used and starts its license validation.
 * IsKcsAvailable registers the dependency directories and calls InitializeKcs, which requires an
 * AVX-capable CPU and then loads two native DLLs. The license key is registered and asynchronous
 * validation started only if the DLLs load on the very first attempt. The outcome is kept in
 * static flags, so later calls return at once unless force is set. The validation status is
 * exposed as a task that the validation callback completes.
 */
using HardwareInformation;
using static HardwareInformation.Information.CPU;
using MelraLin.Win32;
using MelraLin.Win32.Interop.Win32;
using KineticCore.Models;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    public static class TorbetroKcs
    {
        // This initialize the KCS library, by loading the dll in the default Windows DLL path
        // Must be done before any other references to KCS types are used.

        #region Settings
        private const string Key = "YOUR-KCS-LICENSE-KEY";
        private const string BackupLicenseFile = @"C:\ProgramData\TelnoRen\license\kcslic.txt";
        #endregion

        #region static methods
        public static bool IsKcsAvailable(bool force = false)
        {
            // Only a success returns early here. After a failure the call continues to
            // InitializeKcs, which itself returns early unless force is set.
            if (_initialized && !force)
            {
                return _initialized;
            }

            // The Torbetro dependency directories must be registered before the native DLLs load, so
            // that their own dependencies resolve.
            _libs = Kernel32.AddDllDirectoriesSafe(DependenciesPath);
            // When force is set, InitializeKcs retries even after an earlier success or failure.
            InitializeKcs(force);

            return _initialized;
        }

        /// <summary>
        /// The task completes only when RegisterLicenseKey finds a valid license or the validation
        /// callback reports a status. If the DLLs never load, nothing in this class completes it.
        /// </summary>
        public static Task WaitForLicenseValidation()
        {
            return LicenseValidationResult.Task;
        }
        #endregion

        #region private static methods

        private static void InitializeKcs(bool force = false)
        {
            // True once any earlier attempt has finished, whether it succeeded or failed.
            var alreadyAttempted = _initialized || _failed;
            if (alreadyAttempted && !force)
            {
                return;
            }

            // Checks the CPU's ECX feature flags for AVX before touching the native DLLs, and
            // marks the attempt as failed if AVX is absent.
            var avxSupport = MachineInformationGatherer.GatherInformation()
                .Cpu.FeatureFlagsTwo
                .HasFlag(FeatureFlagECX.AVX);

            if (!avxSupport)
            {
                Log.Collect.Warn($"Loading of KCS/TorbetroLicenseManager disabled due to CPU not supporting AVX instruction set");
                _initialized = false;
                _failed = true;
                return;
            }

            // The license manager is loaded before BP3D; if either fails to load, the attempt ends
            // as failed.
            if (!LoadTorbetroDll("TorbetroLicenseManager.dll"))
            {
                _initialized = false;
                _failed = true;
                return;
            }
            if (!LoadTorbetroDll("BP3D.dll"))
            {
                _initialized = false;
                _failed = true;
                return;
            }

            // Registration happens only on an attempt made while neither flag was set, so a forced
            // retry never registers the key again.
            if (!alreadyAttempted)
            {
                RegisterLicenseKey();
            }

            _initialized = true;
            _failed = false;
        }

        /// <summary>
        /// Logs the exception and returns false instead of throwing, so the caller can record the
        /// failure.
        /// </summary>
        private static bool LoadTorbetroDll(string filename)
        {
            try
            {
                NativeLibLoader.LoadFromStandardPath($@"TorbetroKCS\{filename}", "dependencies");
            }
            catch (Exception ex)
            {
                Log.Analysis.Error(ex, $"Failed to load native DLL or dependency: [{ex.Message}]");
                return false;
            }
            return true;
        }

        private static void RegisterLicenseKey()
        {
            // The lock and _hasStartedValidation keep validation from being started twice when
            // this is called from several threads.
            lock (SyncRoot)
            {
                if (_hasStartedValidation)
                {
                    return;
                }

                // When a valid license is already present, the task is completed at once.
                // _hasStartedValidation stays false in that case, so a later call checks again.
                if (AnalysisModelFactory.ValidLicensePresent)
                {
                    LicenseValidationResult.TrySetResult(KeyValidationStatus.Success);
                    return;
                }

                // Subscribed before validation is started so that HandleKeyValidationResult
                // receives its status.
                AnalysisModelFactory.OnKeyValidationResult += HandleKeyValidationResult;

                // A key file, when present, is used instead of the built-in key, and each of its
                // lines is passed as a key.
                if (File.Exists(BackupLicenseFile))
                {
                    Log.Analysis.Info("Found KCS license key file. Using it for authentication.");
                    AnalysisModelFactory.AddKeys(File.ReadAllLines(BackupLicenseFile));
                }
                else
                {
                    AnalysisModelFactory.AddKey(Key);
                }

                AnalysisModelFactory.StartLicenseValidation();
                _hasStartedValidation = true;
            }
        }
        #endregion

        #region private static methods
        /// <summary>
        /// TrySetResult keeps only the first status, so later reports leave the task unchanged. A
        /// failure sets _failed but leaves _initialized as it is, so IsKcsAvailable called without
        /// force still gives its earlier answer.
        /// </summary>
        private static void HandleKeyValidationResult(KeyValidationStatus status, string msg)
        {
            LicenseValidationResult.TrySetResult(status);
            if (status == KeyValidationStatus.Success)
            {
                Log.Analysis.Info("Torbetro KCS license successfully validated");
            }
            else
            {
                Log.Analysis.Warn($"Failed to validate license key for Torbetro KCS: {status} - {msg}");
                _failed = true;
            }
        }
        #endregion

        #region static fields
        private static readonly object SyncRoot = new();
        /// <summary>
        /// Shared by every caller of WaitForLicenseValidation; it can be completed only once.
        /// </summary>
        private static readonly TaskCompletionSource<KeyValidationStatus> LicenseValidationResult = new();
        #endregion

        #region Properties
        /// <summary>
        /// This is a "Torbetro" subfolder under each platform-specific "dependencies" path.
        /// </summary>
        private static IEnumerable<DirectoryInfo> DependenciesPath => NativeLibLoader.GetPlatformSpecificRelativeLibPaths("dependencies").Select(v => new DirectoryInfo(Path.Combine(v.FullName, "Torbetro")));
        #endregion
        #region Private fields
        /// <summary>
        /// Set by InitializeKcs and by a failed license validation; while _initialized is false, it
        /// stops unforced retries.
        /// </summary>
        private static bool _failed;
        private static bool _initialized, _hasStartedValidation;
        /// <summary>
        /// Holds the handle returned when the dependency directories are registered.
        /// </summary>
        private static IDisposable? _libs;
        #endregion
    }
}
