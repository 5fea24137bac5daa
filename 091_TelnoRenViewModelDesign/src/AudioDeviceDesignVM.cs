using System;
using MelraLin.Win32.Audio;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Design;

namespace TelnoRen.ViewModel.Design
{
	/// <summary>
	/// Design-time audio device view model.
	/// </summary>
	public class AudioDeviceDesignVM : IAudioDeviceVM, IEquatable<AudioDevice>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AudioDeviceDesignVM"/> class.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="name">Name of the audio device.</param>
		public AudioDeviceDesignVM(string id, string name)
	    {
			ID = id;
			Name = name;
			// Device stays null, so Equals below only matches a null argument; no real audio
			// device is ever attached at design time.
			Device = null;
		}
	    /// <summary>
	    /// Name of the audio device.
	    /// </summary>
	    public string Name { get; }

	    /// <summary>
	    /// Device ID.
	    /// </summary>
	    public string ID { get; }

	    /// <summary>
	    /// Reference to its corresponding <see cref="AudioDevice"/> object.
	    /// </summary>
	    public AudioDevice Device { get; }

	    /// <summary>
	    /// Check if the passed value equals this instance.
	    /// </summary>
	    /// <param name="other">Other instance to compare with.</param>
	    /// <returns>True if the parameter is an equal <see cref="AudioDevice"/>. False otherwise.</returns>
	    public bool Equals(AudioDevice other)
	    {
		    // Calls the static object.Equals, which returns true when both sides are null. With
		    // Device always null, this returns true only for a null argument and false for any
		    // real AudioDevice.
		    return Equals(Device, other);
	    }
    }
}
