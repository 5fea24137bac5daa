using ReactiveUI;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Pressure visual VM
    /// </summary>
    public interface IPressureMapVM
        : IReactiveObject, IPlateLayoutEntryVM
    {
        /// <summary>
        /// Playback position slider
        /// </summary>
        TimeSpan PlaybackPosition { get; }

        /// <summary>
        /// Pressure data
        /// </summary>
        PressureVisualHostData PressureData { get; }

        /// <summary>
        /// Inter frame pressure data
        /// </summary>
        PressureDataVisualInterframeData InterFrameData { get; }
        
        /// <summary>
        /// Number of color levels to snap map to.
        /// This will be clamped to a [1,16] range.
        /// A value of 1 or less means to return no snapping
        /// and instead return the color exactly from the gradient.
        /// </summary>
        int SnapColorLevels { get; }

        /// <summary>
        /// Use color snapping value from 0 to 1
        /// where 0 is no snapping at all and 1 is max snapping
        /// </summary>
        float UseColorSnapping { get; }

    }
}
