/*
 * Wraps one audio device for display, exposing its name, its identifier and a flag that is true
 * while the device reports a non-blank error. Equality and hashing go by the device identifier, so
 * two wrappers of the same endpoint compare equal.
 */
using System.Reactive.Linq;
using MelraLin.Collect.Core.Audio;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Settings.Screen;

public sealed record AudioDeviceVM : ReactiveRecord, IAudioDeviceVM
{
    private readonly ObservableAsPropertyHelper<bool> _showAudioDeviceError;
    private readonly IAudioDevice _audioDevice;

    public AudioDeviceVM(IAudioDevice audioDevice)
    {
        ArgumentNullException.ThrowIfNull(audioDevice, nameof(audioDevice));
        _audioDevice = audioDevice;

        // Each error emission maps to true unless it is null, empty or whitespace. A stream
        // failure is logged and leaves the flag at its last value.
        _showAudioDeviceError = audioDevice.Error
            .Select(v => !string.IsNullOrWhiteSpace(v))
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether audio device errors are to be shown or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, v => v.ShowAudioDeviceError);
    }

    public IAudioDevice Device => _audioDevice;
    public AudioDeviceIdentifier Identifier => Device.Identifier;

    public string Name => Device.Name;
    public bool ShowAudioDeviceError => _showAudioDeviceError.Value;

    public void Dispose() => _showAudioDeviceError.Dispose();

    public bool Equals(IAudioDevice other)
    {
        if (other == null) return false;
        return Equals(Device, other);
    }

    public bool Equals(AudioDeviceIdentifier other) => Device.Identifier.Equals(other);

    /// <summary>
    /// Replaces the record's generated member-wise equality with an identifier comparison, and
    /// GetHashCode matches it.
    /// </summary>
    public bool Equals(AudioDeviceVM other)
    {
        if (other == null) return false;
        return Device.Identifier.Equals(other.Device.Identifier);
    }

    public override int GetHashCode() => Device.Identifier.GetHashCode();
}
