using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.X86;
using MelraLin.Win32;
using MelraLin.Win32.Interop.Win32;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Spinnaker
{
    /// <summary>
    /// Resolves the Spinnaker SDK native libraries and the GenTL producer once per process.
    /// </summary>
    public static class SpinnakerNativeLibLoader
    {
        /// <summary>
        /// Guards the one-time initialization shared by the module initializer and explicit
        /// callers.
        /// </summary>
        private static readonly System.Threading.Lock _syncRoot = new();

        internal const string GenTlProducerFileName = "FLIR_GenTL_v140.cti";

        private static bool _initialized;
        private static bool _producerFound;
        private static IDisposable? _libsPath;

        /// <summary>
        /// Runs when the assembly loads; any failure is swallowed so loading never aborts, and a
        /// later explicit Initialize call retries only if _initialized was never set.
        /// </summary>
        [ModuleInitializer]
        internal static void InitializeModule()
        {
            try { Initialize(); }
            catch { }
        }

        /// <returns>whether a GenTL producer is present in this installation</returns>
        public static bool Initialize()
        {
            // Set inside the lock but acted on in finally, so the error is logged after the lock
            // is released.
            bool missingProducerReported = false;
            try
            {
                using (_syncRoot.EnterScope())
                {
                    // Later calls return the cached result, including a cached false when the
                    // producer was missing.
                    if (_initialized)
                    {
                        return _producerFound;
                    }

                    // An existing KMP_AFFINITY value is left untouched.
                    if (IsAmdCpu() && Environment.GetEnvironmentVariable("KMP_AFFINITY") is null)
                    {
                        // Spinnaker's bundled Intel MKL can throw a capacity overflow from
                        // otherwise-valid affinity masks on some AMD/Zen CPUs. Let MKL default
                        // to its OS scheduler on AMD instead of asking it to pin threads.
                        Environment.SetEnvironmentVariable("KMP_AFFINITY", "none");
                    }

                    var searchDirectories = NativeLibLoader
                        .GetPlatformSpecificRelativeLibPaths("dependencies")
                        .Select(v => new DirectoryInfo(Path.Combine(v.FullName, "Spinnaker")))
                        .ToList();

                    // Keeps the directory registration alive for the process by holding the
                    // returned handle.
                    _libsPath = Kernel32.AddDllDirectoriesSafe(searchDirectories);

                    // earlier Spinnaker releases were put on the machine path by their installers and have no directory of their own.
                    EnvironmentVariableHelper.RemoveEntriesFromEnvironmentPathListVariable("PATH", "Spinnaker");
                    // Stripped before the producer directory is added below, so only this
                    // installation's entry remains in each list.
                    EnvironmentVariableHelper.RemoveEntriesFromEnvironmentPathListVariable("GENICAM_GENTL64_PATH", "Spinnaker");

                    // Directory order from GetPlatformSpecificRelativeLibPaths decides which
                    // producer wins when several exist.
                    var producerDirectory = FindGenTlProducerDirectory(searchDirectories);
                    if (producerDirectory is null)
                    {
                        // A missing producer is still marked initialized, so the search is not
                        // repeated and the native library is never loaded.
                        _initialized = true;
                        _producerFound = false;

                        missingProducerReported = true;
                        return false;
                    }

                    var producerPath = Path.Combine(producerDirectory.FullName, GenTlProducerFileName);

                    // Environment and search paths must be set before the native library loads so
                    // the SDK finds this producer.
                    Environment.SetEnvironmentVariable("FLIR_GENTL64_CTI_VS140", producerPath);
                    EnvironmentVariableHelper.AddToEnvironmentPathListVariable("PATH", producerDirectory.FullName);
                    EnvironmentVariableHelper.AddToEnvironmentPathListVariable("GENICAM_GENTL64_PATH", producerDirectory.FullName);

                    NativeLibLoader.LoadFromStandardPath(@"Spinnaker\Spinnaker_v140.dll", "dependencies");

                    _initialized = true;
                    _producerFound = true;
                    return true;
                }
            }
            finally
            {
                // Reported outside the lock: a log sink must never stall whoever is loading the library.
                if (missingProducerReported)
                {
                    ReportMissingProducer();
                }
            }
        }

        /// <summary>
        /// Logging failures are swallowed so a broken sink cannot turn a missing producer into an
        /// exception.
        /// </summary>
        private static void ReportMissingProducer()
        {
            try
            {
                Log.Video.Error($"{GenTlProducerFileName} is not in this installation, so the Spinnaker SDK cannot reach a camera. Disabling Spinnaker cameras.");
            }
            catch (Exception) { }
        }

        /// <returns>the first candidate holding the producer, in the caller's preference order, or null</returns>
        internal static DirectoryInfo? FindGenTlProducerDirectory(IEnumerable<DirectoryInfo> candidates)
        {
            ArgumentNullException.ThrowIfNull(candidates);

            foreach (var candidate in candidates)
            {
                // Non-existent directories are skipped; an empty sequence returns null.
                if (candidate.Exists && File.Exists(Path.Combine(candidate.FullName, GenTlProducerFileName)))
                {
                    return candidate;
                }
            }
            return null;
        }

        private static bool IsAmdCpu()
        {
            try
            {
                // CPUID is only read when X86Base is available; on other platforms or on any
                // failure the CPU counts as not AMD.
                return X86Base.IsSupported &&
                    GetCpuVendorId().Contains("AMD", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private static string GetCpuVendorId()
        {
            // CPUID leaf 0 returns the 12-byte vendor string in EBX, EDX, ECX order, so bytes are
            // written b, d, c.
            var (_, b, c, d) = X86Base.CpuId(0, 0);
            Span<byte> vendorId = stackalloc byte[12];
            BitConverter.TryWriteBytes(vendorId[..4], b);
            BitConverter.TryWriteBytes(vendorId.Slice(4, 4), d);
            BitConverter.TryWriteBytes(vendorId[8..], c);
            return System.Text.Encoding.ASCII.GetString(vendorId);
        }
    }
}
