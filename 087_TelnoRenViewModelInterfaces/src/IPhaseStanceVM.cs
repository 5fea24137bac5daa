using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Phase/stance VM
    /// </summary>
    public interface IPhaseStanceVM 
        : IReactiveObject
    {
        /// <summary>
        /// Get the phase and stance data.
        /// </summary>
        PhaseStanceVisualData? Data { get; }
    }
}
