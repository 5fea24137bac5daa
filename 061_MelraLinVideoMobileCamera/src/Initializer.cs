/*
 * Initialization only logs a success message and returns true; if that throws, the catch stores
 * the exception message in Error, logs it with the exception, and returns false.
 */
using MelraLin.Collect.Core;

using MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Mobile Camera hardware system initializer.
/// </summary>
public sealed class Initializer : HardwareSystemInitializerBase
{
  /// <inheritdoc />
  protected override bool InitializeInternal()
  {
    try
    {
      Log.Video.Info("Mobile Camera initialized");
      return true;
    }
    catch (Exception ex)
    {
      Error = $"Failed to initialize Mobile Camera: {ex.Message}";
      Log.Video.Error(ex, Error);
      return false;
    }
  }
}
