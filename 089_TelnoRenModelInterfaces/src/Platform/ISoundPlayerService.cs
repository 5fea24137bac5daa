using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Service for playing sounds with built-in caching and thread safety.
/// Abstracts sound playback functionality for dependency injection.
/// </summary>
public interface ISoundPlayerService
{
    /// <summary>
    /// Gets or sets whether sounds should be played.
    /// </summary>
    bool UseSounds { get; set; }

    /// <summary>
    /// Plays a specific sound type (non-blocking).
    /// </summary>
    /// <param name="type">The sound type to play</param>
    void PlaySound(SoundType type);

    /// <summary>
    /// Plays a specific sound type for testing purposes (blocking with cancellation support).
    /// </summary>
    /// <param name="type">The sound type to play</param>
    /// <param name="token">Cancellation token to stop playback</param>
    void PlaySampleSound(SoundType type, CancellationToken token = default);
}
