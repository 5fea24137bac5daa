using System;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm
{
    /// <summary>
    /// Moment arm overlay for one view port.
    /// </summary>
    public interface IFrontalPlaneMomentArmVM : ReactiveUI.IReactiveObject, System.IDisposable
    {
        ModelVisual3D MomentArmContainer { get; }

        // This property will be used with the decorator visual
        // Converting the property to a more specific type could cause
        // additional rendering issues
        object MomentArmVisuals { get; }

        /// <summary>
        /// Drives UpdateModelVisual3DVisibility for MomentArmContainer.
        /// </summary>
        bool IsVisible { get; }

        public event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;
    }
}
