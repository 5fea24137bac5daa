using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Represents a preset nameplate governing the simulated Torbetro FP plate dimensions.
/// </summary>
public sealed class SimulatedTorbetroNameplateVM : ReactiveObject
{
   /// <summary>
   /// Private so the only instances are those built by Presets().
   /// </summary>
   private SimulatedTorbetroNameplateVM(string displayName, Length2d dimensions, bool isEmpty, bool isCustom)
   {
      DisplayName = displayName;
      Dimensions = dimensions;
      IsEmpty = isEmpty;
      IsCustom = isCustom;
   }

   /// <summary>
   /// The user-visible label of this preset.
   /// </summary>
   public string DisplayName { get; }

   /// <summary>
   /// The actual dimension to apply.
   /// </summary>
   public Length2d Dimensions { get; }

   /// <summary>
   /// Whether this represents an empty (unknown plate) state.
   /// </summary>
   public bool IsEmpty { get; }

   /// <summary>
   /// Whether this represents the custom dimensions option.
   /// </summary>
   public bool IsCustom { get; }

   /// <summary>
   /// Returns the full list of available preset nameplates.
   /// </summary>
   public static IReadOnlyList<SimulatedTorbetroNameplateVM> Presets()
   {
      // Builds new instances on each call, so references from separate calls are never equal. Both
      // the empty and custom entries carry zero dimensions and are told apart only by IsEmpty and
      // IsCustom.
      return
      [
         new SimulatedTorbetroNameplateVM("Empty (unknown plate)", Length2d.Zero, true, false),
         new SimulatedTorbetroNameplateVM("FP4060 (400×600)", Length2d.FromMillimeters(400.0, 600.0), false, false),
         new SimulatedTorbetroNameplateVM("FP4550 (508×464)", Length2d.FromMillimeters(508.0, 464.0), false, false),
         new SimulatedTorbetroNameplateVM("FP5060 (500×600)", Length2d.FromMillimeters(500.0, 600.0), false, false),
         new SimulatedTorbetroNameplateVM("FP5098 (980×500)", Length2d.FromMillimeters(980.0, 500.0), false, false),
         new SimulatedTorbetroNameplateVM("FP6012 (1200×600)", Length2d.FromMillimeters(1200.0, 600.0), false, false),
         new SimulatedTorbetroNameplateVM("FP6090 (600×900)", Length2d.FromMillimeters(600.0, 900.0), false, false),
         new SimulatedTorbetroNameplateVM("FP9090 (900×900)", Length2d.FromMillimeters(900.0, 900.0), false, false),
         new SimulatedTorbetroNameplateVM("Custom...", Length2d.Zero, false, true)
      ];
   }
}
