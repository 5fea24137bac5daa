/*
 * Implements the model's sound player interface by forwarding to static framework services:
 * UseSounds and PlaySound go to one service, while sample playback, with its optional cancellation
 * token, goes to another.
 */
using MotionCatalyst.Settings.Program;
using MelraLin.WpfFramework.Audio;
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.ViewModel.Audio;

/// <summary>
/// WPF-backed implementation of ISoundPlayerService.
/// </summary>
internal sealed class WpfSoundPlayerService : ISoundPlayerService
{
    public bool UseSounds
    {
        get => SoundPlayerService.UseSounds;
        set => SoundPlayerService.UseSounds = value;
    }

    public void PlaySound(SoundType type)
    {
        SoundPlayerService.PlaySound(type);
    }

    public void PlaySampleSound(SoundType type, System.Threading.CancellationToken token = default)
    {
        SoundItemSoundPlayerService.PlaySampleSound(type, token);
    }
}
