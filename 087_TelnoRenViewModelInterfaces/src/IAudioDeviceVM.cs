/*
 * Wraps an audio device with a display name and compares equal to devices.
 */
using MelraLin.Win32.Audio;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface IAudioDeviceVM : System.IEquatable<AudioDevice>
	{
		string Name { get; }

		AudioDevice Device { get; }
	}
}
