/*
 * Exposes one shared SoundSettings, built on first read and reused afterward.
 */
using System;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.Settings;

public static class GlobalGuiSoundSettings
{
    #region  GUI Sound Settings ................................... 

    // GUI Sound Settings
    public static SoundSettings SoundSettings => _soundSettings.Value;
    /// <summary>
    /// Lazy's default thread-safe mode ensures concurrent first reads create only one instance.
    /// </summary>
    private static readonly Lazy<SoundSettings> _soundSettings = new(() => new SoundSettings());
    #endregion
}
