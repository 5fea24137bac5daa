/*
 * Loads the Direct3D shader compiler library at most once per process, behind a lock. During the
 * load, Windows critical-error dialogs are switched off for the calling thread. The first outcome
 * is cached, so later calls return it without loading again. A load failure is logged and reported
 * as false rather than thrown.
 */
using System.Runtime.InteropServices;
using System.Threading;
using TelnoRen.Utilities;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using NativeLibLoader = MelraLin.Win32.NativeLibLoader;

namespace MelraLin.Video.Filtering;

/// <summary>
/// Windows-only shim that adapts the cross-platform <see cref="NativeLibLoader"/>
/// to Direct3D's dependency-on-disk lifecycle. Delegates preloading of
/// <c>D3DCompiler_47.dll</c> to the shared helper.
/// </summary>
public static class D3DNativeLibloader
{
  private const uint SEM_FAILCRITICALERRORS = 0x1;

  [DllImport("kernel32.dll", SetLastError = true)]
  private static extern bool SetThreadErrorMode(uint dwNewMode, out uint lpOldMode);

  private static readonly Lock SyncRoot = new();
  private static bool _initialized;
  private static bool _failed;

  public static string Error { get; private set; }
  public static string Warning { get; private set; }

  public static bool Initialize()
  {
    lock (SyncRoot)
    {
      if (_initialized || _failed)
        return _initialized;

      try
      {
        var previousMode = 0U;
        SetThreadErrorMode(SEM_FAILCRITICALERRORS, out previousMode);
        try
        {
          NativeLibLoader.LoadFromStandardPath("D3DCompiler_47.dll", "dependencies");
        }
        finally
        {
          // Restoring the mode in finally leaves the thread's error mode as it was, even when
          // loading throws.
          SetThreadErrorMode(previousMode, out _);
        }
        _initialized = true;
      }
      catch (Exception e)
      {
        // Recording the failure makes every later call return false without attempting the load
        // again.
        _failed = true;
        Log.Video.Warn(e,"Failed to initialize");
      }
    }

    return _initialized;
  }
}
