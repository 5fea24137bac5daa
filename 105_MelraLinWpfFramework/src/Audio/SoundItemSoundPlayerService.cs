/*
 * Plays a cached per-type sound, but only when SoundPlayerService.UseSounds is on. Its cache is
 * separate from SoundPlayerService's, so one type can hold two SoundPlayer instances. Failures are
 * logged rather than thrown.
 */
using System.Collections.Concurrent;
using System.Media;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace MelraLin.WpfFramework.Audio;

public static class SoundItemSoundPlayerService
{
    private static readonly ConcurrentDictionary<SoundType, SoundPlayer> PlayerCache = new();

    public static void PlaySampleSound(SoundType type, CancellationToken token = default)
    {
        if (!SoundPlayerService.UseSounds)
            return;

        try
        {
            var player = PlayerCache.GetOrAdd(
                type,
                t => new SoundPlayer(SoundPlayerService.GetStreamForSoundType(t)));

            // The player is fetched or created first, so a cancelled token skips playback but the
            // player stays cached for later calls.
            if (token != default && token.IsCancellationRequested)
                return;

            player.Play();
        }
        catch (Exception ex)
        {
            Log.Present.Error(ex, "Unable to play sound");
        }
    }
}
