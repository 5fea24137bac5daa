using TelnoRen.Model.Interfaces.Analysis.Data;
using Activity = MelraLin.DomainModel.Core.ActivityEnum;
using MelraLin.DomainModel.Core;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Data
{
    /// <summary>
    /// The parameters used when running an analysis.
    /// </summary>
    public sealed class AnalysisParameters : IAnalysisParameters
    {
        /// <summary>
        /// The activity of the analysis.
        /// </summary>
        public Activity Activity { get; }

        /// <summary>
        /// Flag indicating if dual plate setup is being used.
        /// </summary>
        public bool DualPlateSetup { get; }

        /// <summary>
        /// Null when no weight is supplied, which ToString prints as an empty value.
        /// </summary>
        public Mass? UserWeight { get; }

        /// <inheritdoc />
        public AnalysisParameters(
            Activity activity,
            bool dualPlateSetup,
            Mass? userWeight)
        {
            Activity = activity;
            DualPlateSetup = dualPlateSetup;
            UserWeight = userWeight;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Fields are immutable, so this text stays the same for the life of the instance.
            return $"Activity: {Activity}, DualPlateSetup: {DualPlateSetup}, UserWeight: {UserWeight}";
        }
    }
}
