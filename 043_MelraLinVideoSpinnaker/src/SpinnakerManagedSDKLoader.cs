/*
 * Loads the SpinnakerNET_v140 assembly from a dependencies folder chosen by process bitness, then
 * registers a resolver that maps later requests for that assembly to the same path.
 */
using System;
using System.IO;
using MelraLin.Win32;
using TelnoRen.Services.Logging;

namespace MelraLin.Video.Spinnaker
{
    public class SpinnakerManagedSdkLoader
    {
        internal void Initialize()
        {
            // LoadFile needs an absolute path, so FileInfo.FullName resolves the relative
            // dependencies path against the current directory.
            System.Reflection.Assembly.LoadFile(
                new FileInfo(
                        Path.Combine(
                            "dependencies\\",
                            NativeLibLoader.Is64
                                ? "x64"
                                : "x86",
                            "Spinnaker",
                            "SpinnakerNET_v140.dll"))
                    .FullName);

            Log.Collect.Debug("Hooking on to AssemblyResolve event.");
            ManagedLibLoader.Instance.RegisterLoader(CustomResolve, true);
        }
        
        private string CustomResolve(PlatformTypeEnum platform, ResolveEventArgs args)
        {
            // Only names containing SpinnakerNET_v140 are answered; any other name gets null.
            if (!args.Name.Contains("SpinnakerNET_v140"))
                return null;

            return Path.Combine(
                "dependencies\\",
                NativeLibLoader.Is64
                    ? "x64"
                    : "x86",
                "Spinnaker",
                "SpinnakerNET_v140.dll");
        }
    }
}
