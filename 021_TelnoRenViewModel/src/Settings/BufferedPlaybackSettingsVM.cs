/*
 * Exposes the buffered video playback settings as bindable properties that read and write straight
 * through to the object held by the settings model. Each setter stores the value, saves the whole
 * video settings section, then raises change notification, so every edit is persisted at once and
 * there is no separate apply step. Setters neither compare with the old value nor range-check, so
 * assigning an unchanged value still saves and notifies.
 */
using MelraLin.Collect.Core.Video;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings;

public class BufferedPlaybackSettingsVM : ReactiveObject, IBufferedPlaybackSettingsVM
{
    private readonly BufferedPlaybackSettings _settings;
    private readonly ISettingsModel _settingsModel;

    public BufferedPlaybackSettingsVM(ISettingsModel settingsModel)
    {
        _settingsModel = settingsModel;
        // Setters mutate this object and then save through _settingsModel.Video, so it must be the
        // instance that section saves.
        _settings = settingsModel.Video.BufferedPlayback;
    }

    public bool Enabled
    {
        get => _settings.Enabled;
        set
        {
            _settings.Enabled = value;
            // Saving comes before notifying, so if Save throws, listeners hear nothing even though
            // the in-memory value has already changed.
            _settingsModel.Video.Save();
            this.RaisePropertyChanged(nameof(Enabled));
        }
    }

    public long MaxMemoryPerVideoMB
    {
        get => _settings.MaxMemoryPerVideoMB;
        set
        {
            _settings.MaxMemoryPerVideoMB = value;
            _settingsModel.Video.Save();
            this.RaisePropertyChanged(nameof(MaxMemoryPerVideoMB));
        }
    }

    public long GlobalMaxMemoryMB
    {
        get => _settings.GlobalMaxMemoryMB;
        set
        {
            _settings.GlobalMaxMemoryMB = value;
            _settingsModel.Video.Save();
            this.RaisePropertyChanged(nameof(GlobalMaxMemoryMB));
        }
    }

    public int LookaheadMs
    {
        get => _settings.LookaheadMs;
        set
        {
            _settings.LookaheadMs = value;
            _settingsModel.Video.Save();
            this.RaisePropertyChanged(nameof(LookaheadMs));
        }
    }

    public int LookbehindMs
    {
        get => _settings.LookbehindMs;
        set
        {
            _settings.LookbehindMs = value;
            _settingsModel.Video.Save();
            this.RaisePropertyChanged(nameof(LookbehindMs));
        }
    }
}
