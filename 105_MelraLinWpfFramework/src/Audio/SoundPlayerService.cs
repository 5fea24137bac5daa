/*
 * Plays embedded WAV sounds by type while the static UseSounds flag is on; the flag is a plain
 * bool, so it starts false and nothing plays until it is set. PlaySound keeps one SoundPlayer per
 * SoundType, created on first use from the stream that GetStreamForSoundType picks for that type.
 * GetStreamForSoundType is internal so SoundItemSoundPlayerService can build its own players the
 * same way. Every failure, including an unmapped type, is logged and swallowed, so callers never
 * see an exception.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Media;
using System.Reflection;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace MelraLin.WpfFramework.Audio;

public static class SoundPlayerService
{
    public static bool UseSounds { get; set; }

    private static readonly ConcurrentDictionary<SoundType, SoundPlayer> _playerCache = new();

    public static void PlaySound(SoundType type)
    {
        try
        {
            if (!UseSounds)
                return;

            // If the factory throws, for example on an unmapped type, GetOrAdd stores nothing, so
            // the next call for that type tries again.
            var player = _playerCache.GetOrAdd(
                type,
                t => new SoundPlayer(GetStreamForSoundType(t)));

            player.Play();
        }
        catch (Exception ex)
        {
            Log.Present.Error(ex, "Unable to play sound");
        }
    }

    /// <summary>
    /// Returns null for a null or empty name; otherwise the name goes unchanged to
    /// GetResourceStream on this assembly.
    /// </summary>
    private static Stream GetStreamByName(string name)
    {
        Stream stream = null;
        if (!string.IsNullOrEmpty(name))
        {
            stream = EmbeddedResourceUtils.GetResourceStream(Assembly.GetExecutingAssembly(), name);
        }

        return stream;
    }

    /// <summary>
    /// Each case maps a type to a fixed resource name, and none of these names is empty. The
    /// default case throws; in both callers this happens inside the try block, so an unmapped type
    /// only writes a log entry.
    /// </summary>
    internal static Stream GetStreamForSoundType(SoundType type)
    {
        switch (type)
        {
            case SoundType.Warning:
                return GetStreamByName(@"Audio.Resources.Warning.wav");
            case SoundType.Error:
                return GetStreamByName(@"Audio.Resources.Error.wav");
            case SoundType.Success:
                return GetStreamByName(@"Audio.Resources.Success.wav");
            case SoundType.CaptureReady:
                return GetStreamByName(@"Audio.Resources.Ready.wav");
            case SoundType.Busy:
                return GetStreamByName(@"Audio.Resources.Busy.wav");
            case SoundType.Info:
                return GetStreamByName(@"Audio.Resources.Info.wav");
            case SoundType.Question:
                return GetStreamByName(@"Audio.Resources.Question.wav");
            case SoundType.CaptureCountdownTimer:
                return GetStreamByName(@"countdown-beep-when-counting.wav");
            case SoundType.CaptureCountdownTimerDone:
                return GetStreamByName(@"countdown-beep-when-done(final beep).wav");
            case SoundType.CaptureCountdownTimerBell:
                return GetStreamByName(@"bell_countdown_counting.wav");
            case SoundType.CaptureCountdownTimerBellDone:
                return GetStreamByName(@"bell_countdown_finished.wav");
            case SoundType.CaptureCountdownTimerXylo:
                return GetStreamByName(@"xylo_countdown_counting.wav");
            case SoundType.CaptureCountdownTimerXyloDone:
                return GetStreamByName(@"xylo_countdown_finished.wav");
            default:
                throw new ArgumentOutOfRangeException(nameof(type));
        }
    }
}
