/*
 * Holds one shared, change-notifying UseSounds preference, true by default, reached through
 * Current.
 */
using ReactiveUI;

namespace MelraLin.WpfFramework.Audio;

public sealed class SoundPreferencesLocator : ReactiveObject
{
    public static SoundPreferencesLocator Current { get; } = new();

    private bool _useSounds = true;

    public bool UseSounds
    {
        get => _useSounds;
        set => this.RaiseAndSetIfChanged(ref _useSounds, value);
    }
}
