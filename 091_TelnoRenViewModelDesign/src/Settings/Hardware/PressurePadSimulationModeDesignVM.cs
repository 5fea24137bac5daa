/*
 * Describes one simulated pressure pad row for a view: its index, name and chosen mode, the list
 * of every mode, the names of every preset, and editable centre-of-pressure, foot, stance and
 * orientation values. The mode given to the constructor alone sets which control groups show. The
 * flags are get-only, so later changes to SelectedMode do not update them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using TelnoRen.Model.Hardware.PressurePad.Simulation;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.Settings.Hardware
{
   public sealed class PressurePadSimulationModeDesignVM : ReactiveObject, IPressurePadSimulationModeVM
   {
      /// <summary>
      /// Parameterless form for the designer; BothFeet is the mode that shows both the foot and
      /// the stance controls.
      /// </summary>
      public PressurePadSimulationModeDesignVM()
         : this(0, "Pad 0", MotionCatalyst.Settings.Hardware.PressurePadSimulationMode.BothFeet)
      {
      }

      public PressurePadSimulationModeDesignVM(int padIndex, string padName, MotionCatalyst.Settings.Hardware.PressurePadSimulationMode mode)
      {
         this.PadIndex = padIndex;
         this.PadName = padName;
         this.SelectedMode = mode;
         // Centre of pressure and orientation start at zero. Stance width starts at 0.18, foot
         // length at 0.25 and foot width at 0.09, all in the metres the property names state.
         this.CopXMeters = 0.0;
         this.CopYMeters = 0.0;
         this.StanceWidthMeters = 0.18;
         this.FootLengthMeters = 0.25;
         this.FootWidthMeters = 0.09;
         this.OrientationDegrees = 0.0;
         // Enum.GetValues yields every mode in order of underlying value, and preset names are
         // copied once from PressurePadSimulationPresets.All, so both lists are fixed at
         // construction. SelectedPreset stays null.
         var allModes = System.Enum.GetValues<MotionCatalyst.Settings.Hardware.PressurePadSimulationMode>();
         this.AvailableModes = new ReadOnlyObservableCollection<MotionCatalyst.Settings.Hardware.PressurePadSimulationMode>(new ObservableCollection<MotionCatalyst.Settings.Hardware.PressurePadSimulationMode>(allModes));
         var presetNames = PressurePadSimulationPresets.All.Select(p => p.PresetName).ToList();
         this.AvailablePresets = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(presetNames));
         // Foot controls show for RightFootOnly, LeftFootOnly and BothFeet; stance controls only for
         // BothFeet.
         this.ShowFootControls = mode == MotionCatalyst.Settings.Hardware.PressurePadSimulationMode.RightFootOnly ||
                                 mode == MotionCatalyst.Settings.Hardware.PressurePadSimulationMode.LeftFootOnly ||
                                 mode == MotionCatalyst.Settings.Hardware.PressurePadSimulationMode.BothFeet;
         // For example, LeftFootOnly shows foot controls but hides stance controls, and any mode
         // outside the three named above hides both.
         this.ShowStanceControls = mode == MotionCatalyst.Settings.Hardware.PressurePadSimulationMode.BothFeet;
      }

      public int PadIndex { get; }
      public string PadName { get; }
      public MotionCatalyst.Settings.Hardware.PressurePadSimulationMode SelectedMode { get; set; }
      public ReadOnlyObservableCollection<MotionCatalyst.Settings.Hardware.PressurePadSimulationMode> AvailableModes { get; }
      public string SelectedPreset { get; set; }
      public ReadOnlyObservableCollection<string> AvailablePresets { get; }
      public double CopXMeters { get; set; }
      public double CopYMeters { get; set; }
      public double StanceWidthMeters { get; set; }
      public double FootLengthMeters { get; set; }
      public double FootWidthMeters { get; set; }
      public double OrientationDegrees { get; set; }
      public bool ShowFootControls { get; }
      public bool ShowStanceControls { get; }
   }
}
