/*
 * Initializes the uEye hardware system by handing off to the native library loader and returning
 * its success flag.
 */
namespace MelraLin.Video.IDS;

using Collect.Core;

public sealed class HardwareSystemInitializerVideoUEye : HardwareSystemInitializerBase
{
  public HardwareSystemInitializerVideoUEye() { }

  protected override bool InitializeInternal()
  {
    return UEyeNativeLibLoader.Initialize();
  }
}
