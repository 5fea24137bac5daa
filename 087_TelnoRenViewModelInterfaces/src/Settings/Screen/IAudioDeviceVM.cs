/*
 * An audio device entry with a name, identifier, underlying device and error flag, equatable to an
 * IAudioDevice or an AudioDeviceIdentifier.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Screen;

using ReactiveUI;
using MelraLin.Collect.Core.Audio;

public interface IAudioDeviceVM : IReactiveObject, IEquatable<IAudioDevice>, IEquatable<AudioDeviceIdentifier>
{
    string Name { get; }
    AudioDeviceIdentifier Identifier { get; }
    IAudioDevice Device { get; }
    bool ShowAudioDeviceError { get; }
}
