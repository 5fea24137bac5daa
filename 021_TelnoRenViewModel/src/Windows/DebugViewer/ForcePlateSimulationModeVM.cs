/*
 * Lets a debug view edit one simulated force plate's settings. The fields are seeded from the
 * settings object, changed through bindable properties and written back to that same object.
 * Choosing a preset copies the preset's mode and values into the properties. A throttled
 * subscription writes every field to the settings and notifies the connectivity service once edits
 * pause for 100 ms. A second subscription recomputes which control groups show whenever the mode
 * changes, and Dispose ends both subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class ForcePlateSimulationModeVM : ReactiveObject, TelnoRen.ViewModel.Interfaces.DebugViewer.IForcePlateSimulationModeVM, IDisposable
{
    private readonly SimulatedForcePlateSettings _settings;
    private readonly IHardwareSystemSimulatedConnectivityService _connectivityService;
    private ForcePlateSimulationMode _selectedMode;
    private string _selectedPreset;
    private double _massKg;
    private double _copXMeters;
    private double _copYMeters;
    private double _frequencyHz;
    private double _amplitudeNewtons;
    /// <summary>
    /// Kept apart from the newtons amplitude; nothing here converts one into the other.
    /// </summary>
    private double _amplitudeKgf;
    private bool _showMassControls;
    private bool _showCopControls;
    private bool _showFrequencyControls;
    private bool _showAmplitudeNewtons;
    private bool _showAmplitudeKgf;
    private readonly DisposableGroup _subs = new();

    public ForcePlateSimulationModeVM(
        int plateIndex,
        string plateName,
        SimulatedForcePlateSettings settings,
        IHardwareSystemSimulatedConnectivityService connectivityService)
    {
        PlateIndex = plateIndex;
        PlateName = plateName;
        _settings = settings;
        _connectivityService = connectivityService;

        // Backing fields are set directly, so no change notifications fire before the
        // subscriptions below exist.
        _selectedMode = settings.Mode;
        _massKg = settings.MassKg;
        _copXMeters = settings.CopXMeters;
        _copYMeters = settings.CopYMeters;
        _frequencyHz = settings.FrequencyHz;
        _amplitudeNewtons = settings.AmplitudeNewtons;
        _amplitudeKgf = settings.AmplitudeKgf;
        // The stored preset name is restored without calling ApplyPreset, so the values read from
        // settings win even where they differ from that preset.
        _selectedPreset = settings.PresetName;

        // Lists every enum member once; the collection is never changed afterwards.
        var modes = Enum.GetValues<ForcePlateSimulationMode>().ToList();
        AvailableModes = new ReadOnlyObservableCollection<ForcePlateSimulationMode>(new ObservableCollection<ForcePlateSimulationMode>(modes));

        // Preset names appear in the same order as ForcePlateSimulationPresets.All.
        var presetNames = ForcePlateSimulationPresets.All.Select(p => p.PresetName).ToList();
        AvailablePresets = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(presetNames));

        // Sets the initial visibility before any subscription. WhenAnyValue below also emits the
        // current mode when it subscribes, so this logic runs twice during construction.
        UpdateVisibility(_selectedMode);

        // Debounced write-back: skip initial emission, throttle rapid changes
        _subs.Add(
            this.WhenAnyValue(
                    x => x.SelectedMode,
                    x => x.MassKg,
                    x => x.CopXMeters,
                    x => x.CopYMeters,
                    x => x.FrequencyHz,
                    x => x.AmplitudeNewtons,
                    x => x.AmplitudeKgf)
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => WriteToSettings()));

        // Not throttled: visibility updates at once, on the thread that set SelectedMode.
        _subs.Add(
            this.WhenAnyValue(x => x.SelectedMode)
                .Subscribe(UpdateVisibility));
    }

    public int PlateIndex { get; }
    public string PlateName { get; }

    public ForcePlateSimulationMode SelectedMode
    {
        get => _selectedMode;
        set => this.RaiseAndSetIfChanged(ref _selectedMode, value);
    }

    public ReadOnlyObservableCollection<ForcePlateSimulationMode> AvailableModes { get; }

    public string SelectedPreset
    {
        get => _selectedPreset;
        // ApplyPreset runs even when the same name is set again, which re-applies its values over
        // manual edits. Null clears the name but leaves the values alone.
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedPreset, value);
            if (value != null)
            {
                ApplyPreset(value);
            }
        }
    }

    public ReadOnlyObservableCollection<string> AvailablePresets { get; }

    /// <summary>
    /// Hand edits leave SelectedPreset as it is, so the saved preset name may no longer match the
    /// saved values.
    /// </summary>
    public double MassKg
    {
        get => _massKg;
        set => this.RaiseAndSetIfChanged(ref _massKg, value);
    }

    public double CopXMeters
    {
        get => _copXMeters;
        set => this.RaiseAndSetIfChanged(ref _copXMeters, value);
    }

    public double CopYMeters
    {
        get => _copYMeters;
        set => this.RaiseAndSetIfChanged(ref _copYMeters, value);
    }

    public double FrequencyHz
    {
        get => _frequencyHz;
        set => this.RaiseAndSetIfChanged(ref _frequencyHz, value);
    }

    public double AmplitudeNewtons
    {
        get => _amplitudeNewtons;
        set => this.RaiseAndSetIfChanged(ref _amplitudeNewtons, value);
    }

    public double AmplitudeKgf
    {
        get => _amplitudeKgf;
        set => this.RaiseAndSetIfChanged(ref _amplitudeKgf, value);
    }

    public bool ShowMassControls
    {
        get => _showMassControls;
        private set => this.RaiseAndSetIfChanged(ref _showMassControls, value);
    }

    public bool ShowCopControls
    {
        get => _showCopControls;
        private set => this.RaiseAndSetIfChanged(ref _showCopControls, value);
    }

    public bool ShowFrequencyControls
    {
        get => _showFrequencyControls;
        private set => this.RaiseAndSetIfChanged(ref _showFrequencyControls, value);
    }

    public bool ShowAmplitudeNewtons
    {
        get => _showAmplitudeNewtons;
        private set => this.RaiseAndSetIfChanged(ref _showAmplitudeNewtons, value);
    }

    public bool ShowAmplitudeKgf
    {
        get => _showAmplitudeKgf;
        private set => this.RaiseAndSetIfChanged(ref _showAmplitudeKgf, value);
    }

    /// <summary>
    /// Mass shows for StaticOffCenter and Hit, centre of pressure only for StaticOffCenter,
    /// frequency for SinusoidalAllChannels and SinusoidalZWithMass; the amplitude unit is newtons for
    /// SinusoidalAllChannels and kgf for SinusoidalZWithMass. Any other mode hides all of them.
    /// </summary>
    private void UpdateVisibility(ForcePlateSimulationMode mode)
    {
        // Mass shows for StaticStanding and SinusoidalZWithMass, and centre of pressure only for
        // StaticStanding. Frequency shows for both sinusoidal modes, with the amplitude unit
        // chosen per sinusoidal mode.
        ShowMassControls = mode is ForcePlateSimulationMode.StaticStanding or ForcePlateSimulationMode.SinusoidalZWithMass;
        ShowCopControls = mode == ForcePlateSimulationMode.StaticStanding;
        ShowFrequencyControls = mode is ForcePlateSimulationMode.SinusoidalAllChannels or ForcePlateSimulationMode.SinusoidalZWithMass;
        ShowAmplitudeNewtons = mode == ForcePlateSimulationMode.SinusoidalAllChannels;
        ShowAmplitudeKgf = mode == ForcePlateSimulationMode.SinusoidalZWithMass;
    }

    private void ApplyPreset(string presetName)
    {
        // Names are compared with ordinal equality and the first match wins. An unknown name
        // returns without touching anything.
        var preset = ForcePlateSimulationPresets.All.FirstOrDefault(p => p.PresetName == presetName);
        if (preset == null) return;

        // Setting the mode first lets the visibility subscription update before the values change.
        SelectedMode = preset.Mode;
        MassKg = preset.MassKg;
        CopXMeters = preset.CopXMeters;
        CopYMeters = preset.CopYMeters;
        FrequencyHz = preset.FrequencyHz;
        AmplitudeNewtons = preset.AmplitudeNewtons;
        AmplitudeKgf = preset.AmplitudeKgf;
    }

    /// <summary>
    /// Reads the backing fields and writes all eight settings every time, even unchanged ones. It
    /// then notifies the service once, after the writes, so the service sees a complete set.
    /// </summary>
    private void WriteToSettings()
    {
        // Leaves out frequency and amplitudes. Mass is rounded to one decimal and COP to three, so
        // a mass of 72.456 is logged as 72.5kg.
        Log.Collect.Info($"Sim plate [{PlateIndex}] '{PlateName}': mode={_selectedMode}, preset={_selectedPreset ?? "(none)"}, mass={_massKg:F1}kg, cop=({_copXMeters:F3},{_copYMeters:F3})m");
        _settings.Mode = _selectedMode;
        _settings.MassKg = _massKg;
        _settings.CopXMeters = _copXMeters;
        _settings.CopYMeters = _copYMeters;
        _settings.FrequencyHz = _frequencyHz;
        _settings.AmplitudeNewtons = _amplitudeNewtons;
        _settings.AmplitudeKgf = _amplitudeKgf;
        _settings.PresetName = _selectedPreset;

        _connectivityService.NotifySimulationSettingsChanged();
    }

    public void Dispose()
    {
        // A throttled write still pending is dropped, so edits made in the last 100 ms before
        // disposal are never saved.
        _subs.Dispose();
    }
}
