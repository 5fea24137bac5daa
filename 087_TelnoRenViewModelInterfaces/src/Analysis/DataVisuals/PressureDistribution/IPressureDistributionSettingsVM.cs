/*
 * Declares two reactive, disposable view models for the pressure distribution overlay. The first
 * holds the user's settings: visibility, a transparency entry, color, color toggle state and arrow
 * size. The second exposes the ModelVisual3D to draw and a read-only visibility flag, and also
 * takes on IModelVisualUpdateService.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;

public interface IPressureDistributionSettingsVM : IReactiveObject, IDisposable
{
    bool ShowPressureDistribution { get; set; }
    /// <summary>
    /// Get-only, and typed as the camera settings' integer entry view model.
    /// </summary>
    TelnoRen.ViewModel.Interfaces.Settings.Camera.SettingsEntryIntVM Transparency { get; }
    Color Color { get; set; }
    bool IsColorToggleButtonChecked { get; set; }
    DataVisualsArrowSizeEnum ArrowSize { get; set; }
}



public interface IVideoPressureDistributionVM: IReactiveObject, IModelVisualUpdateService, IDisposable
{
    ModelVisual3D PressureDistributionVisual { get; }
    bool ShowPressureDistribution { get; }
}
