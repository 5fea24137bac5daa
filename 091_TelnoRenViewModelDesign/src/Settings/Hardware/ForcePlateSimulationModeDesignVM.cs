/*
 * Describes one simulated force plate row for a view: its index, name and chosen simulation mode,
 * the list of every mode, the names of every preset, and editable numeric parameters. The
 * constructor fixes the mode and, from that mode alone, which groups of parameter controls are
 * visible. The visibility flags are get-only, so assigning SelectedMode later leaves them as they
 * were.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.Settings.Hardware
{
   public sealed class ForcePlateSimulationModeDesignVM : ReactiveObject, IForcePlateSimulationModeVM
   {
      /// <summary>
      /// Parameterless form for designer instantiation; it uses the StaticStanding mode for plate 0.
      /// </summary>
      public ForcePlateSimulationModeDesignVM()
         : this(0, "Plate 0", MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.StaticStanding)
      {
      }

      public ForcePlateSimulationModeDesignVM(int plateIndex, string plateName, MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode mode)
      {
         this.PlateIndex = plateIndex;
         this.PlateName = plateName;
         this.SelectedMode = mode;
         // CopXMeters and CopYMeters are not set and stay 0.0. SelectedPreset stays null, so no
         // preset starts selected.
         this.MassKg = 80.0;
         this.FrequencyHz = 0.5;
         this.AmplitudeNewtons = 200.0;
         this.AmplitudeKgf = 10.0;
         // Enum.GetValues lists every member of the mode enum in order of its underlying value, so
         // the mode list offers all modes whatever the constructor received.
         var allModes = System.Enum.GetValues<MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode>();
         this.AvailableModes = new ReadOnlyObservableCollection<MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode>(new ObservableCollection<MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode>(allModes));
         // Preset names are copied once into a new collection, so this list is a snapshot taken at
         // construction.
         var presetNames = ForcePlateSimulationPresets.All.Select(p => p.PresetName).ToList();
         this.AvailablePresets = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(presetNames));
         // Mass shows for StaticStanding and SinusoidalZWithMass; every other mode hides it.
         this.ShowMassControls = mode == MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.StaticStanding ||
                                 mode == MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.SinusoidalZWithMass;
         // CoP controls need StaticStanding specifically, so SinusoidalZWithMass shows mass but
         // not CoP.
         this.ShowCopControls = mode == MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.StaticStanding;
         // Frequency is shared by SinusoidalAllChannels and SinusoidalZWithMass, but its amplitude unit differs: newtons
         // for SinusoidalAllChannels, kgf for SinusoidalZWithMass.
         this.ShowFrequencyControls = mode == MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.SinusoidalAllChannels ||
                                      mode == MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.SinusoidalZWithMass;
         // For example, with SinusoidalAllChannels, frequency and newton amplitude show while kgf
         // amplitude, mass and CoP stay hidden. With SinusoidalZWithMass, frequency, kgf amplitude
         // and mass show.
         this.ShowAmplitudeNewtons = mode == MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.SinusoidalAllChannels;
         this.ShowAmplitudeKgf = mode == MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode.SinusoidalZWithMass;
      }

      public int PlateIndex { get; }
      public string PlateName { get; }
      public MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode SelectedMode { get; set; }
      public ReadOnlyObservableCollection<MotionCatalyst.Settings.Hardware.ForcePlateSimulationMode> AvailableModes { get; }
      public string SelectedPreset { get; set; }
      public ReadOnlyObservableCollection<string> AvailablePresets { get; }
      public double MassKg { get; set; }
      public double CopXMeters { get; set; }
      public double CopYMeters { get; set; }
      public double FrequencyHz { get; set; }
      public double AmplitudeNewtons { get; set; }
      public double AmplitudeKgf { get; set; }
      public bool ShowMassControls { get; }
      public bool ShowCopControls { get; }
      public bool ShowFrequencyControls { get; }
      public bool ShowAmplitudeNewtons { get; }
      public bool ShowAmplitudeKgf { get; }
   }
}
