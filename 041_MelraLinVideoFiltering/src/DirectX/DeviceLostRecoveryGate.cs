namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Throttles device-lost recovery attempts and remembers when to stop. Growing cooldowns keep a
/// steady stream of frames from spinning the host in back-to-back rebuild attempts; the give-up
/// threshold lets callers permanently disable a pair pipeline (e.g. fall back to software paths)
/// after a hardware recovery episode has clearly failed.
/// </summary>
/// <remarks>
/// Single-threaded: owned by a filter instance and intended to be used from the thread that
/// produces frames, like the rest of the pair pipelines. If a pipeline is ever shared across
/// producer threads, synchronize access externally.
/// </remarks>
public sealed class DeviceLostRecoveryGate
{
    /// <summary>
    /// Backoff runs 1 s, 2 s, 4 s, 8 s and then 10 s after each failure within an episode.
    /// </summary>
    public static readonly TimeSpan InitialCooldown = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan MaxCooldown = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan GiveUpAfter = TimeSpan.FromSeconds(30);
    public const int GiveUpAfterAttempts = 5;

    private readonly TimeProvider _clock;
    private DateTimeOffset _episodeStart;
    private DateTimeOffset _nextAttemptAt;
    private TimeSpan _cooldown;

    public DeviceLostRecoveryGate(TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(clock);
        _clock = clock;
    }

    /// <summary>Whether a lost-device episode is in progress (cold-start failures are not episodes).</summary>
    public bool InEpisode { get; private set; }

    /// <summary>Whether the episode crossed the give-up threshold; sticky until <see cref="RecordSuccess"/>.</summary>
    public bool HasGivenUp { get; private set; }

    /// <summary>Failed attempts in the current episode, for diagnostics.</summary>
    public int FailedAttempts { get; private set; }

    /// <summary>Cooldown that will gate the next attempt (zero outside an episode), for diagnostics.</summary>
    public TimeSpan CurrentCooldown => InEpisode ? _cooldown : TimeSpan.Zero;

    /// <summary>Elapsed time of the current episode (zero outside an episode), for diagnostics.</summary>
    public TimeSpan EpisodeDuration => InEpisode ? _clock.GetUtcNow() - _episodeStart : TimeSpan.Zero;

    /// <summary>Whether enough time has passed since the last failure to attempt recovery again.</summary>
    public bool CanAttempt() => !InEpisode || _clock.GetUtcNow() >= _nextAttemptAt;

    /// <summary>Records a failed recovery attempt (start one if needed) and doubles the cooldown.</summary>
    public DeviceLostAttemptOutcome RecordFailure()
    {
        // The first failure of an episode only opens it and returns EpisodeStarted, so giving up
        // needs at least one later failure.
        DateTimeOffset now = _clock.GetUtcNow();
        bool startedEpisode = !InEpisode;
        if (startedEpisode)
        {
            InEpisode = true;
            _episodeStart = now;
            FailedAttempts = 0;
            _cooldown = InitialCooldown;
        }
        else
        {
            // The result is capped at MaxCooldown, so repeated doubling can neither overflow nor
            // produce waits longer than 10 s.
            TimeSpan doubled = _cooldown * 2;
            _cooldown = doubled > MaxCooldown ? MaxCooldown : doubled;
        }

        FailedAttempts++;
        _nextAttemptAt = now + _cooldown;

        // Classify by the transition, not the cumulative state: once HasGivenUp is sticky, later
        // attempts in the same (no-longer-) recovering episode are Continuing, not GaveUp.
        if (startedEpisode) return DeviceLostAttemptOutcome.EpisodeStarted;
        // Give-up comes at the fifth failure, or at the first failure 30 s or more after the
        // episode started, whichever is first. It is reported once only, because HasGivenUp stays
        // set.
        if (!HasGivenUp && (FailedAttempts >= GiveUpAfterAttempts || now - _episodeStart >= GiveUpAfter))
        {
            HasGivenUp = true;
            return DeviceLostAttemptOutcome.GaveUp;
        }

        return DeviceLostAttemptOutcome.Continuing;
    }

    /// <summary>Records a successful recovery and clears the episode. Returns whether one was active.</summary>
    public bool RecordSuccess()
    {
        // Clearing HasGivenUp here is the only way out of the given-up state. A later failure then
        // starts a fresh episode with the initial cooldown.
        bool wasInEpisode = InEpisode;
        InEpisode = false;
        HasGivenUp = false;
        FailedAttempts = 0;
        _cooldown = TimeSpan.Zero;
        return wasInEpisode;
    }

    /// <summary>
    /// Removes any pending cooldown so the next acquisition is attempted immediately, without
    /// disturbing the ongoing episode or its give-up accounting. Intended for out-of-band
    /// recovery signals (e.g. OS resume notifications) that make waiting out the cooldown
    /// pointless; the success/failure bookkeeping of the acquisition still applies.
    /// </summary>
    public void AllowImmediateAttempt() => _nextAttemptAt = _clock.GetUtcNow();
}
