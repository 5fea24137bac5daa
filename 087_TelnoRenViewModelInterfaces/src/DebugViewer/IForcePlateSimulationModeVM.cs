/*
 * Per-plate simulation controls. A plate has an index and a name. A mode and a preset are chosen
 * from read-only lists, and a set of writable numeric parameters follows. The Show booleans are
 * getter-only so the view can hide controls that do not apply. Which flags are true for which mode
 * is not fixed by this interface.
 */
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IForcePlateSimulationModeVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    int PlateIndex { get; }
    string PlateName { get; }
    ForcePlateSimulationMode SelectedMode { get; set; }
    ReadOnlyObservableCollection<ForcePlateSimulationMode> AvailableModes { get; }
    
    string SelectedPreset { get; set; }
    ReadOnlyObservableCollection<string> AvailablePresets { get; }
    
    double MassKg { get; set; }
    double CopXMeters { get; set; }
    double CopYMeters { get; set; }
    double FrequencyHz { get; set; }
    /// <summary>
    /// Amplitude is offered both in newtons and in kgf, and each has its own visibility flag below.
    /// </summary>
    double AmplitudeNewtons { get; set; }
    double AmplitudeKgf { get; set; }
    
    // Computed properties for UI visibility
    bool ShowMassControls { get; }
    bool ShowCopControls { get; }
    bool ShowFrequencyControls { get; }
    bool ShowAmplitudeNewtons { get; }
    bool ShowAmplitudeKgf { get; }
}
