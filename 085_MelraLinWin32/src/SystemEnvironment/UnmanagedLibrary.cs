using System;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.SystemEnvironment;

/// <summary>
/// A native library loaded for as long as this object lives; disposing unloads it.
/// </summary>
public sealed class UnmanagedLibrary : IDisposable
{
  private IntPtr _handle;

  /// <summary>
  /// Throws DllNotFoundException when the library cannot be loaded.
  /// </summary>
  public UnmanagedLibrary(string fileName)
  {
    _handle = NativeLibrary.Load(fileName);
  }

  /// <summary>
  /// Returns a delegate for the exported function, or null when the library has no such export.
  /// </summary>
  public TDelegate GetUnmanagedFunction<TDelegate>(string functionName) where TDelegate : class
  {
    if (_handle == IntPtr.Zero)
      throw new ObjectDisposedException(nameof(UnmanagedLibrary));

    if (!NativeLibrary.TryGetExport(_handle, functionName, out var address))
      return null;

    return Marshal.GetDelegateForFunctionPointer(address, typeof(TDelegate)) as TDelegate;
  }

  public void Dispose()
  {
    if (_handle == IntPtr.Zero)
      return;

    NativeLibrary.Free(_handle);
    _handle = IntPtr.Zero;
  }
}
