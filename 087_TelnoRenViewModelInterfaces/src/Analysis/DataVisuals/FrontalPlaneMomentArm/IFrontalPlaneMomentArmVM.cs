using System.Windows.Media.Media3D;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;

/// <summary>
/// Moment arm visuals in the frontal plane, held in their own container.
/// </summary>
public interface IFrontalPlaneMomentArmVM : IReactiveObject, IDisposable
{
    ModelVisual3D MomentArmContainer { get; }
    /// <summary>
    /// Typed as object so that the view can bind any kind of visual content.
    /// </summary>
    object MomentArmVisuals { get; }
    bool IsVisible { get; }

    /// <summary>
    ///     Event that is thrown when the visibility of a ModelVisual3D object needs to be updated.
    /// </summary>
    event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;
}
