/*
 * Per-pad simulation controls laid out like IForcePlateSimulationModeVM. A pad has an index and a
 * name. A mode and a preset are picked from read-only lists, and writable geometry is given in
 * meters and degrees. ShowFootControls and ShowStanceControls are getter-only so the view can hide
 * the foot and stance fields. Their mapping to modes is not fixed by this interface.
 */
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IPressurePadSimulationModeVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    int PadIndex { get; }
    string PadName { get; }
    PressurePadSimulationMode SelectedMode { get; set; }
    ReadOnlyObservableCollection<PressurePadSimulationMode> AvailableModes { get; }
    
    string SelectedPreset { get; set; }
    ReadOnlyObservableCollection<string> AvailablePresets { get; }
    
    double CopXMeters { get; set; }
    double CopYMeters { get; set; }
    double StanceWidthMeters { get; set; }
    double FootLengthMeters { get; set; }
    double FootWidthMeters { get; set; }
    double OrientationDegrees { get; set; }
    
    // Computed properties for UI visibility
    bool ShowFootControls { get; }
    bool ShowStanceControls { get; }
}
