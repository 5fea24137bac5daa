/*
 * Builds the editable open settings of a frame grabber as two observable lists, specific and
 * generic. Each setting is created from the grabber's definitions, with saved values laid over
 * them. Freeze locks every setting and returns a snapshot of those whose override flag is on.
 * Disposing the returned handle, calling Unfreeze or calling Freeze again unlocks them. Dispose
 * releases any active freeze before the lists.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using DynamicData;
using MelraLin.Utils;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon;

/// <summary>
///     Interfaces for the "open settings"
/// </summary>
public sealed class HalconOpenConfigurator : IDisposable
{
    private readonly SourceList<HSettingOpenBase> _settings = new();
    private readonly SourceList<HSettingOpenBase> _settingsGeneric = new();
    private ValuedCompositeDisposable<FrozenSettings>? _frozen;
    private bool _isDisposed;

    public HalconOpenConfigurator(HalconFrameGrabberBase frameGrabber,
        IReadOnlyList<SerializedOpenSetting> deserializeOpenSettings)
    {
        ArgumentNullException.ThrowIfNull(frameGrabber, nameof(frameGrabber));

        //non-default for this device!
        var settingsPrepared =
            deserializeOpenSettings.ToDictionary(v => v.Key, StringComparer.OrdinalIgnoreCase);
        // Saved entries are matched to definitions by key, ignoring case, and ToDictionary above
        // throws if two saved keys differ only in case. Saved keys without a definition are
        // ignored, and definitions without a saved entry keep their defaults.
        foreach (var def in frameGrabber.DefinedOpenSettings)
        {
            //Override defaults     
            var hSetting = HSettingOpenBase.Create(def); //Default init
            if (settingsPrepared.TryGetValue(def.Key, out var val))
            {
                // Both the value and the override flag are taken from the saved entry.
                hSetting.Value.Value = val.Value;
                hSetting.DoOverride.Value = val.DoOverride;
            }

            _settings.Add(hSetting);
        }

        // The same saved dictionary feeds the generic list, so a key defined in both lists gets
        // the saved value in both.
        foreach (var def in frameGrabber.DefinedOpenSettingsGeneric)
        {
            //Override defaults     
            var val = HSettingOpenBase.Create(def); //Default init
            if (settingsPrepared.TryGetValue(def.Key, out var hSetting))
            {
                val.Value.Value = hSetting.Value;
                val.DoOverride.Value = hSetting.DoOverride;
            }

            _settingsGeneric.Add(val);
        }
    }

    /// <summary>
    ///     Serialize me!
    /// </summary>
    public IObservableList<HSettingOpenBase> Settings => _settings;

    public IObservableList<HSettingOpenBase> SettingsGeneric => _settingsGeneric;

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _frozen?.Dispose();
            _settings.Dispose();
            _settingsGeneric.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public ValuedCompositeDisposable<FrozenSettings> Freeze()
    {
        // Disposing an earlier freeze first unlocks every setting, then FreezeInternal locks them
        // again, so repeated calls leave one active freeze.
        _frozen?.Dispose();
        var frozenSetting = FreezeInternal();

        // The one disposable attached here unlocks the settings when the handle is disposed.
        _frozen = new ValuedCompositeDisposable<FrozenSettings>(frozenSetting,
            [Disposable.Create(UnfreezeInternal)]);

        return _frozen;
    }

    public void Unfreeze()
    {
        // Has the same effect as disposing the handle from Freeze; with nothing frozen it does
        // nothing.
        _frozen?.Dispose();
        _frozen = null;
    }

    private FrozenSettings FreezeInternal()
    {
        foreach (var hSetting in Settings.Items)
            hSetting.Lock();

        foreach (var hSetting in SettingsGeneric.Items)
            hSetting.Lock();

        // The snapshot is taken after locking. Example: with three settings of which one has
        // DoOverride on, OpenSettings holds that one setting. ToList fixes the membership at
        // freeze time.
        return new FrozenSettings(
            Settings.Items.Where(v => v.DoOverride.Value).ToList(),
            SettingsGeneric.Items.Where(v => v.DoOverride.Value).ToList()
        );
    }

    private void UnfreezeInternal()
    {
        foreach (var hSetting in Settings.Items)
            hSetting.Unlock();

        foreach (var hSetting in SettingsGeneric.Items)
            hSetting.Unlock();
    }

    /// <summary>
    /// Open settings whose override was enabled at the moment of freezing, split into specific and
    /// generic.
    /// </summary>
    public struct FrozenSettings
    {
        public FrozenSettings(IReadOnlyList<HSettingOpenBase> openSettings,
            IReadOnlyList<HSettingOpenBase> openSettingsGeneric) : this()
        {
            OpenSettings = openSettings;
            OpenSettingsGeneric = openSettingsGeneric;
        }

        public IReadOnlyList<HSettingOpenBase> OpenSettings { get; }
        public IReadOnlyList<HSettingOpenBase> OpenSettingsGeneric { get; }
    }
}
