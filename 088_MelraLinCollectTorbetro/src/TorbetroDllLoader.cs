using System.Threading;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.Collect.Torbetro
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using Win32;

    /// <summary>
    /// The loader for the Torbetro DLL, as well as any necessary resources.
    /// </summary>
    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Resources will be automatically reclaimed.")]
    public sealed class TorbetroDllLoader
    {
        /// <summary>
        /// Singleton entry point; the first access runs Initialize through the private constructor,
        /// so the native and managed loads happen once per process.
        /// </summary>
        public static TorbetroDllLoader Instance => Lazy.Value;

        private readonly Lock _syncRoot = new Lock();

        private TorbetroDllLoader()
        {
            Initialize();
        }

        private static readonly Lazy<TorbetroDllLoader> Lazy = new Lazy<TorbetroDllLoader>(() => new TorbetroDllLoader());

        private bool _initialized;

        private bool _failed;

        /// <summary>
        /// Only the first call does any work; after a success or a failure the cached outcome is
        /// returned, so a failed load is never retried. Returns true only when both native DLLs and
        /// the managed SDK were loaded.
        /// </summary>
        public bool Initialize()
        {
            using var context = _syncRoot.EnterScope();

            if (_initialized || _failed)
                return _initialized;

            // The SDK is never loaded on a CPU without AVX2; this is recorded as a permanent
            // failure rather than an exception.
            if (!System.Runtime.Intrinsics.X86.Avx2.IsSupported)
            {
                Log.Collect.Warn(
                    "Loading of Torbetro SDK disabled due to the CPU not supporting the AVX2 instruction set");
                _initialized = false;
                _failed = true;
                return false;
            }

            try
            {
                // The driver dependency is loaded before TorbetroDevice.dll; the second load comes
                // after it and is only attempted when this one succeeded.
                NativeLibLoader.LoadFromStandardPath(GetRelativePlatformSpecificFile("ftd2xx.dll", "ftd2xx.dll"),
                    "dependencies");
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to load native DLL or dependency: [{e.Message}]");
                _initialized = false;
                _failed = true;
                return false;
            }

            try
            {
                NativeLibLoader.LoadFromStandardPath(
                    GetRelativePlatformSpecificFile("TorbetroDevice.dll", "TorbetroDevice.dll"), "dependencies");
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to load native DLL or dependency: [{e.Message}]");
                _initialized = false;
                _failed = true;
                return false;
            }

            // The resolver must be registered before the managed assembly is loaded, so that later
            // references to TelroDex can be resolved.
            ManagedLibLoader.Instance.RegisterLoader(CustomResolve, true);
            var assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "dependencies", NativeLibLoader.Is64 ? "x64" : "x86", "Torbetro", "TelroDex.dll");
            // A load failure here is not caught and propagates to the caller; _initialized stays
            // false and _failed is left unchanged.
            Assembly.LoadFile(new FileInfo(assemblyPath).FullName);
            _initialized = true;
            _failed = false;

            return true;
        }

        /// <summary>
        /// Returns a path relative to the Torbetro folder, for example "Torbetro\TelroDex.dll",
        /// or null for any assembly other than TelroDex so other resolvers can handle it.
        /// </summary>
        private string CustomResolve(PlatformTypeEnum platform, ResolveEventArgs args)
        {
            if (!args.Name.Contains(nameof(TelroDex)))
            {
                return null;
            }

            string libraryName;

            switch (platform)
            {
                case PlatformTypeEnum.X64:
                    libraryName = "TelroDex.dll";
                    break;
                case PlatformTypeEnum.X86:
                    libraryName = "TelroDex.dll";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(platform));
            }

            return $"{nameof(Torbetro)}\\{libraryName}";
        }

        private string GetRelativePlatformSpecificFile(string fileName64Bit, string fileName32Bit)
        {
            return Path.Combine($"{nameof(Torbetro)}", NativeLibLoader.Is64 ? fileName64Bit : fileName32Bit);
        }
    }
}
