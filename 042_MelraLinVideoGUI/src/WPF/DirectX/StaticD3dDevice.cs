/*
 * Keeps one lazily created Direct3D 9Ex device, wrapped in DeviceWrapper, behind a lock on
 * SyncRoot. Create wraps the device with Own on first use and returns a Share of it to each
 * caller. ResetIfLost marks the wrapper lost and releases the held reference, so the next Create
 * builds a new device. UseDeviceWrapperFactory replaces the constructor that Create uses, and
 * disposing its returned scope restores the default; both steps release the current device.
 */
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using Vanara.PInvoke;
using MotionCatalyst.Logging;

namespace MelraLin.Video.GUI.WPF.DirectX;

/// <summary>
/// Creates a single D3D device and shares it across the application.
/// </summary>
static class StaticD3dDevice
{
  /// <summary>
  /// Fixed object to prevent initialization locks using a private object
  /// </summary>
  private static readonly object SyncRoot = new();

  /// <summary>
  /// The device protected by a lock on SyncRoot
  /// </summary>
  private static Ref<DeviceWrapper>? _device;
  /// <summary>
  /// Factory used by Create; UseDeviceWrapperFactory replaces it and FactoryScope resets it.
  /// </summary>
  private static Func<DeviceWrapper> _createDeviceWrapper = () => new();

  public static Ref<DeviceWrapper> Create()
  {
    Ref<DeviceWrapper> result;

    lock (SyncRoot)
    {
      // A device is built only on the first call or after a release; later calls reuse it.
      if (_device == null)
        _device = _createDeviceWrapper().Own();

      result = _device.Value!;
      result = result.Share();
    }

    return result;
  }

  public static void ResetIfLost()
  {
    lock (SyncRoot)
    {
      if (_device == null)
        return;
      
      // Flags the wrapper as lost before releasing it, so holders of shared references can check
      // IsLost.
      _device.Value.Value.SetLost();
      ReleaseDevice();
    }
  }

  internal static IDisposable UseDeviceWrapperFactory(
    Func<DeviceWrapper> factory)
  {
    ArgumentNullException.ThrowIfNull(factory);

    lock (SyncRoot)
    {
      _createDeviceWrapper = factory;
      // Releasing here makes the next Create use the new factory instead of reusing a device built
      // by the old one.
      ReleaseDevice();
    }

    return new FactoryScope();
  }

  private static void ReleaseDevice()
  {
    // Clears the field before disposing; when nothing is held, the method returns, so repeated
    // calls do nothing.
    if (_device is not { } deviceRef)
      return;

    _device = null;
    deviceRef.Dispose();
  }

  private sealed class FactoryScope : IDisposable
  {
    public void Dispose()
    {
      lock (SyncRoot)
      {
        _createDeviceWrapper = () => new DeviceWrapper();
        ReleaseDevice();
      }
    }
  }

  public sealed class DeviceWrapper : IDisposable
  {
    private readonly Direct3DEx _d3DContext;
    private bool _isDisposed;

    public DeviceEx Device { get; }

    /// <summary>
    /// Wraps an existing device without creating a Direct3DEx context, so _d3DContext stays null
    /// and Dispose skips it.
    /// </summary>
    internal DeviceWrapper(DeviceEx device)
    {
      Device = device;
    }

    public DeviceWrapper()
    {
      _d3DContext = new Direct3DEx();

      // A windowed 1x1 back buffer on the desktop window keeps the device's own swap chain
      // minimal.
      var presentParameters = new PresentParameters
      {
        Windowed = true,
        SwapEffect = SwapEffect.Discard,
        DeviceWindowHandle = User32.GetDesktopWindow().DangerousGetHandle(),
        PresentationInterval = PresentInterval.Immediate,
        MultiSampleType = MultisampleType.None,
        MultiSampleQuality = 0,
        BackBufferHeight = 1,
        BackBufferWidth = 1,
        BackBufferFormat = Format.Unknown,
      };
      
      try
      {
        try
        {
          Device = new DeviceEx(
            _d3DContext,
            0,
            DeviceType.Hardware,
            IntPtr.Zero,
            CreateFlags.Multithreaded | CreateFlags.FpuPreserve | CreateFlags.HardwareVertexProcessing,
            presentParameters);
        }
        catch (Exception ex)
        {
          // Retries with software vertex processing; the device type is still Hardware.
          Log.Video.Info(ex, "Failed to create HW device, trying SW");
          Device = new DeviceEx(_d3DContext,
            0,
            DeviceType.Hardware,
            IntPtr.Zero,
            CreateFlags.Multithreaded | CreateFlags.FpuPreserve | CreateFlags.SoftwareVertexProcessing,
            presentParameters);
        }
      }
      catch
      {
        // If both attempts fail, the context is disposed before the exception propagates.
        _d3DContext.Dispose();
        throw;
      }
    }

    public void Dispose()
    {
      if (_isDisposed)
        return;

      try
      {
        // Always should be disposed if we have created the device
        Device?.Dispose();
        _d3DContext?.Dispose();
      }
      finally
      {
        // Set in finally so a dispose that throws is still not attempted a second time.
        _isDisposed = true;
      }
    }

    public void SetLost()
    {
      IsLost = true;
    }

    public bool IsLost { get; private set; }
  }
}
