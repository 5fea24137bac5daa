using System;
using static Vanara.PInvoke.Kernel32;

namespace MelraLin.Win32.SystemEnvironment;

/// <summary>
/// Implements a checker for dynamically determining if a given PInvoke method is available on the current platform at run-time.
/// The checker does so by trying to get the address of the function from the Dll and checking this address is non-zero.
/// </summary>
public sealed class NativeMethodsAvailabilityChecker
{
  private readonly Lazy<bool> _loadLibraryExSupportsLoadLibrarySearchFlagsLazy;

  public NativeMethodsAvailabilityChecker()
  {
    _loadLibraryExSupportsLoadLibrarySearchFlagsLazy = new Lazy<bool>(CheckIfLoadLibraryExSupportsLoadLibrarySearchFlags);
  }

  /// <summary>
  /// (Supported on Windows 7+)
  /// Checks if it is supported to use the LOAD_LIBRARY_SEARCH* LoadLibraryEx flags to control
  /// where Windows looks for DLLs to load.
  /// </summary>
  /// <remarks>
  /// Returns true when running on Windows 7+ only.
  /// Returns false in Server core installations and in Windows 2008 R2 when the KB2533623 update is not installed.
  /// </remarks>
  public bool LoadLibraryExSupportsLoadLibrarySearchFlags
  {
    get
    {
      // Lazy already defaults to thread-safe initialization. The lock additionally serializes
      // every read of the value.
      lock(_loadLibraryExSupportsLoadLibrarySearchFlagsLazy)
      {
        return _loadLibraryExSupportsLoadLibrarySearchFlagsLazy.Value;
      }
    }
  }

  private static bool CheckIfLoadLibraryExSupportsLoadLibrarySearchFlags()
  {
    // The library handle is released as soon as the lookup finishes. Only the presence of the
    // export matters.
    using(var kernel32 = new UnmanagedLibrary(Dlls.Kernel32))
    {
      // Unfortunately IsApiSetImplemented might fail in some cases of an ApiSet module not being backed by any redirection, 
      // so we verify Win32 support by querying for a function pointer
      return null != kernel32.GetUnmanagedFunction<SetDefaultDllDirectories>("SetDefaultDllDirectories");
    }
  }

  private static class Dlls
  {
    internal const string Kernel32 = "kernel32.dll";
  }

  private delegate bool SetDefaultDllDirectories(LoadLibraryExFlags directoryFlags);
    
}
