/*
 * Wraps a name and a CoreAudio identifier in the audio device interface with no underlying device.
 * Device-based equality therefore never matches, and identifier equality compares only the
 * identifier.
 */
using System.Reactive;
using MelraLin.Collect.Core.Audio;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Design.Settings.Screen;

public sealed class AudioDeviceDesignVM : ReactiveObject, IAudioDeviceVM
{
    public AudioDeviceDesignVM(string id, string name)
    {
        Identifier = new AudioDeviceIdentifier(id, AudioDeviceTypeEnum.CoreAudio);
        Name = name;
        Device = null;
    }

    public string Name { get; }
    public AudioDeviceIdentifier Identifier { get; set; }
    public IAudioDevice? Device { get; }
    public bool ShowAudioDeviceError { get; set; }

    public bool Equals(IAudioDevice? other)
    {
        // Device is set to null in the constructor and has no setter, so this returns false for
        // every argument, including null.
        return Device is not null && Device.Equals(other);
    }

    public bool Equals(AudioDeviceIdentifier other)
    {
        // Delegates to AudioDeviceIdentifier.Equals; the device type is always CoreAudio here.
        return Identifier.Equals(other);
    }
}
