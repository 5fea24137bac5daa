/*
 * Gates lesson capture on audio hardware. When audio screen capture is enabled in the hardware
 * settings, at least one audio device must have an identifier that is a Windows audio endpoint.
 * Check turns a failed IsValid into a LessonRequirementsException.
 */
namespace TelnoRen.Model.LessonCapture
{
  using MelraLin.MotionCatalyst.DomainModel.LessonCapture;
  using MotionCatalyst.Settings.Hardware;
  using TelnoRen.Model.Hardware.Audio;
  using System.Linq;

  public static class LessonRequirements
  {

    public static void Check(HardwareSettings hardwareSettings, IAudioDevicesModel audioDevicesModel)
    {
      if(!IsValid(hardwareSettings, audioDevicesModel))
        throw new LessonRequirementsException("There are no microphones connected to this machine");
    }

    public static bool IsValid(HardwareSettings hardwareSettings, IAudioDevicesModel audioDevicesModel)
    {
      if (hardwareSettings.AudioScreenCaptureDevice.IsEnabled)
      {
        if(audioDevicesModel.Devices.Items.Any(v => v.Identifier?.IsWindowsAudioEndpoint == true) == false)
        {
          return false;
        }
      }

      return true;
    }
  }
}
