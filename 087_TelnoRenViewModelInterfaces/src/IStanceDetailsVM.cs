using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Stance details VM
    /// </summary>
    public interface IStanceDetailsVM
        : IReactiveObject
    {
        /// <summary>
        /// Stance width, already formatted as a string.
        /// </summary>
        string StanceWidth { get; }

        /// <summary>
        /// Weight distribution left foot fraction
        /// </summary>
        double WeightDistributionLeftFootFraction { get; }

        /// <summary>
        /// Weight distribution right foot fraction
        /// </summary>
        double WeightDistributionRightFootFraction { get; }

        /// <summary>
        /// Weight distribution left foot percentage
        /// </summary>
        double? WeightPercentageLeftFoot { get; }

        /// <summary>
        /// Weight distribution right foot percentage
        /// </summary>
        double? WeightPercentageRightFoot { get; }

        /// <summary>
        /// Display text for the stance width. It is kept apart from StanceWidth.
        /// </summary>
        string StanceWidthText { get; }
    }
}
