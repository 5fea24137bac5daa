/*
 * Keeps the sound-on flag in step across the general settings, the sound player service and the
 * shared sound preferences. At construction the saved setting is copied into both. After that,
 * each change to the shared preference's UseSounds updates the player, saves the setting if needed
 * and shows a localized toast. Dispose ends that subscription.
 */
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Reactive.Linq;
using MelraLin.WpfFramework.Audio;

namespace TelnoRen.ViewModel.Audio;

/// <summary>
/// Initializes sound preferences from settings and persists UseSounds changes.
/// </summary>
internal sealed class SoundPreferencesCoordinator : IDisposable
{
    private readonly ISoundPlayerService _soundPlayerService;
    private readonly ISettingsModel _settings;
    private readonly IToastVM _toastVM;
    private readonly DisposableGroup _cd = new();
    private bool _isDisposed;

    public SoundPreferencesCoordinator(ISoundPlayerService soundPlayerService, ISettingsModel settings, IToastVM toastVM)
    {
        _soundPlayerService = soundPlayerService;
        _settings = settings;
        _toastVM = toastVM;

        // Both targets get the saved value before watching starts, so they already agree with
        // settings when changes begin to arrive.
        var initialUseSounds = _settings.General.UseSounds;
        _soundPlayerService.UseSounds = initialUseSounds;
        MelraLin.WpfFramework.Audio.SoundPreferencesLocator.Current.UseSounds = initialUseSounds;

        // Skip the first emission so we don't overwrite settings with the initial value.
        SoundPreferencesLocator.Current
            .WhenAnyValue(x => x.UseSounds)
            .Skip(1)
            .Subscribe(OnUseSoundsChanged)
            .AddTo(_cd);
    }

    private void OnUseSoundsChanged(bool useSounds)
    {
        _soundPlayerService.UseSounds = useSounds;
        _settings.General.UpdateAndSaveIfNeeded(v => v.UseSounds, useSounds);

        // The toast text is looked up by key, one for sounds on and one for muted.
        var key = useSounds ? "Toast.SoundAlertsOn" : "Toast.SoundAlertsMuted";
        _toastVM.ShowToast(Loc.Service.GetString(key));
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _cd.Dispose();
        // The flag makes repeated Dispose calls return early.
        _isDisposed = true;
    }
}
