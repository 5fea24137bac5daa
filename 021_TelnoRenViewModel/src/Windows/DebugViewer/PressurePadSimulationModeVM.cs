using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Hardware.PressurePad.Simulation;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Per-pad ViewModel for controlling pressure pad simulation mode.
/// Binds directly to <see cref="SimulatedPressurePadSettings"/> and
/// notifies the simulation device on any change.
/// </summary>
public sealed class PressurePadSimulationModeVM : ReactiveObject, IPressurePadSimulationModeVM
{
   /// <summary>
   /// Told after every write to the settings object so the simulation device picks up the new
   /// values.
   /// </summary>
   private readonly IHardwareSystemSimulatedConnectivityService _connectivityService;
   /// <summary>
   /// The same settings object is read at construction and written back in place; this class does
   /// not copy it.
   /// </summary>
   private readonly SimulatedPressurePadSettings _settings;
   private readonly DisposableGroup _subs = new();
   private PressurePadSimulationMode _selectedMode;
   private string? _selectedPreset;

   // Preset fields
   private double _copXMeters;
   private double _copYMeters;
   private double _stanceWidthMeters;
   private double _footLengthMeters;
   private double _footWidthMeters;
   private double _orientationDegrees;

   // Visibility flags
   private bool _showFootControls;
   private bool _showStanceControls;

   /// <summary>
   /// Creates a new <see cref="PressurePadSimulationModeVM"/>.
   /// </summary>
   /// <param name="padIndex">Zero-based index of this pad.</param>
   /// <param name="padName">Human-readable name for this pad.</param>
   /// <param name="settings">The per-pad settings object to read/write.</param>
   /// <param name="connectivityService">The connectivity service to notify on changes.</param>
   public PressurePadSimulationModeVM(int padIndex, string padName, SimulatedPressurePadSettings settings,
      IHardwareSystemSimulatedConnectivityService connectivityService)
   {
      PadIndex = padIndex;
      PadName = padName;
      _settings = settings;
      _connectivityService = connectivityService;

      // Initialize backing fields directly from settings (no reactive side-effects during init)
      _selectedMode = settings.Mode;
      // Assigning backing fields skips change notifications, so loading settings does not start a
      // write-back.
      _copXMeters = settings.CopXMeters;
      _copYMeters = settings.CopYMeters;
      _stanceWidthMeters = settings.StanceWidthMeters;
      _footLengthMeters = settings.FootLengthMeters;
      _footWidthMeters = settings.FootWidthMeters;
      _orientationDegrees = settings.OrientationDegrees;
      _selectedPreset = settings.PresetName;

      // Build enum list
      PressurePadSimulationMode[] modes = Enum.GetValues<PressurePadSimulationMode>();
      AvailableModes = new ReadOnlyObservableCollection<PressurePadSimulationMode>(
                                                                                   new ObservableCollection<
                                                                                      PressurePadSimulationMode>(modes));

      // Build pre-made combos from shared presets list
      var presetNames = PressurePadSimulationPresets.All.Select(p => p.PresetName).ToList();
      // Preset names come from the shared preset list, so the choices shown always match what
      // ApplyPreset can find.
      AvailablePresets = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(presetNames));

      // Set initial visibility
      UpdateVisibility(_selectedMode);

      // Throttled setter: writes to settings 100ms after last change
      _subs.Add(this.WhenAnyValue(x => x.SelectedMode, x => x.CopXMeters, x => x.CopYMeters, x => x.StanceWidthMeters,
                                  x => x.FootLengthMeters, x => x.FootWidthMeters, x => x.OrientationDegrees)
                    .Skip(1)
                    .Throttle(TimeSpan.FromMilliseconds(100))
                    .Subscribe(_ => WriteToSettings()));

      // Visibility watcher
      _subs.Add(this.WhenAnyValue(x => x.SelectedMode)
                    .Subscribe(UpdateVisibility));
   }

   /// <summary>Zero-based index of this pad.</summary>
   public int PadIndex { get; }

   /// <summary>Human-readable name for this pad.</summary>
   public string PadName { get; }

   /// <summary>The simulation mode for this pad.</summary>
   public PressurePadSimulationMode SelectedMode
   {
      get => _selectedMode;
      set => this.RaiseAndSetIfChanged(ref _selectedMode, value);
   }

   /// <summary>A read-only collection of all <see cref="PressurePadSimulationMode"/> enum values.</summary>
   public ReadOnlyObservableCollection<PressurePadSimulationMode> AvailableModes { get; }

   /// <summary>The currently selected preset name (nullable).</summary>
   public string? SelectedPreset
   {
      get => _selectedPreset;
      set
      {
         // Setting null clears the selection without changing any field; an unknown name also
         // leaves fields unchanged because ApplyPreset finds no match.
         this.RaiseAndSetIfChanged(ref _selectedPreset, value);
         if (value is not null)
         {
            ApplyPreset(value);
         }
      }
   }

   /// <summary>A read-only collection of pre-made combo preset names.</summary>
   public ReadOnlyObservableCollection<string> AvailablePresets { get; }

   /// <summary>Center of pressure X offset in meters from pad center.</summary>
   public double CopXMeters
   {
      get => _copXMeters;
      set => this.RaiseAndSetIfChanged(ref _copXMeters, value);
   }

   /// <summary>Center of pressure Y offset in meters from pad center.</summary>
   public double CopYMeters
   {
      get => _copYMeters;
      set => this.RaiseAndSetIfChanged(ref _copYMeters, value);
   }

   /// <summary>Stance width in meters (distance between feet).</summary>
   public double StanceWidthMeters
   {
      get => _stanceWidthMeters;
      set => this.RaiseAndSetIfChanged(ref _stanceWidthMeters, value);
   }

   /// <summary>Foot length in meters.</summary>
   public double FootLengthMeters
   {
      get => _footLengthMeters;
      set => this.RaiseAndSetIfChanged(ref _footLengthMeters, value);
   }

   /// <summary>Foot width in meters.</summary>
   public double FootWidthMeters
   {
      get => _footWidthMeters;
      set => this.RaiseAndSetIfChanged(ref _footWidthMeters, value);
   }

   /// <summary>Foot orientation in degrees (clockwise from +X axis).</summary>
   public double OrientationDegrees
   {
      get => _orientationDegrees;
      set => this.RaiseAndSetIfChanged(ref _orientationDegrees, value);
   }

   /// <summary>Whether foot/CoP control group should be visible.</summary>
   public bool ShowFootControls
   {
      get => _showFootControls;
      private set => this.RaiseAndSetIfChanged(ref _showFootControls, value);
   }

   /// <summary>Whether stance control group should be visible.</summary>
   public bool ShowStanceControls
   {
      get => _showStanceControls;
      private set => this.RaiseAndSetIfChanged(ref _showStanceControls, value);
   }

   /// <summary>
   /// Updates UI visibility flags based on the selected simulation mode.
   /// </summary>
   private void UpdateVisibility(PressurePadSimulationMode mode)
   {
      // Foot and CoP controls show in the one-foot and both-feet modes; stance width controls
      // show only with both feet.
      ShowFootControls = mode is PressurePadSimulationMode.LeftFootOnly
                                 or PressurePadSimulationMode.RightFootOnly
                                 or PressurePadSimulationMode.BothFeet;
      ShowStanceControls = mode == PressurePadSimulationMode.BothFeet;
   }

   /// <summary>
   /// Applies a pre-made preset by name, setting all fields to the preset values.
   /// </summary>
   private void ApplyPreset(string presetName)
   {
      SimulatedPressurePadSettings? preset =
         PressurePadSimulationPresets.All.FirstOrDefault(p => p.PresetName == presetName);
      if (preset is null)
      {
         return;
      }

      // Each assignment raises a change that also queues the throttled write, so a preset is
      // written once now and once more 100 ms later with the same values.
      SelectedMode = preset.Mode;
      CopXMeters = preset.CopXMeters;
      CopYMeters = preset.CopYMeters;
      StanceWidthMeters = preset.StanceWidthMeters;
      FootLengthMeters = preset.FootLengthMeters;
      FootWidthMeters = preset.FootWidthMeters;
      OrientationDegrees = preset.OrientationDegrees;

      // Writes immediately so the device sees the preset without waiting for the throttle.
      WriteToSettings();
   }

   /// <summary>
   /// Writes all VM properties back to the underlying <see cref="SimulatedPressurePadSettings"/>
   /// and notifies the connectivity service of the change.
   /// </summary>
   private void WriteToSettings()
   {
      _settings.Mode = _selectedMode;
      _settings.CopXMeters = _copXMeters;
      _settings.CopYMeters = _copYMeters;
      _settings.StanceWidthMeters = _stanceWidthMeters;
      _settings.FootLengthMeters = _footLengthMeters;
      _settings.FootWidthMeters = _footWidthMeters;
      _settings.OrientationDegrees = _orientationDegrees;
      // The preset name is saved with the values even after later manual edits leave them
      // different from that preset.
      _settings.PresetName = _selectedPreset;

      _connectivityService.NotifySimulationSettingsChanged();
   }

   /// <summary>
   /// Disposes the reactive subscription group.
   /// </summary>
   public void Dispose()
   {
      // Stops the throttled writer; an edit still waiting on the throttle at this point is not
      // written.
      _subs.Dispose();
   }
}
