using System.Linq;
using DirectX.Capture;
using TelnoRen.Utilities.Audio;

namespace TelnoRen.Collect.ScreenCapture
{
	/// <summary>
	/// The DirectShow side of an audio input device, which the screen capture graph records from.
	/// </summary>
	public static class AudioDeviceExtensions
	{
		/// <summary>
		/// The DirectShow audio capture filter of this device (the one with the device's name); null when DirectShow lists no
		/// such input.
		/// </summary>
		public static Filter GetDirectXCaptureFilter(this AudioDevice device)
		{
			return new Filters().AudioInputDevices.Cast<Filter>().FirstOrDefault(f => f.Name == device.Name);
		}
	}
}
