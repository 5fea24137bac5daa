namespace MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight
{
    /// <summary>
    /// Weighing steps in order. NotStarted is 0.
    /// </summary>
    public enum WeighingStageEnum
    {
        NotStarted,
        Initialized,
        InProgress,
        Finished,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Done = Finished,
        // 110 UserWeightModel / AggregatingPersonWeightAnalysis: Idle -> SteadyingEntry -> Weighing -> ExitSuccess.
        Initial = NotStarted,
        Idle = NotStarted,
        Weighing = InProgress,
        ExitSuccess = Finished,
        /// <summary>The person stepped on; waiting for the load to settle before weighing.</summary>
        SteadyingEntry = 4,
        // Names of 071 Dialogs/Analysis/BodyweightDialogVM (aliases): no weighing running, weighing succeeded.
        NoWeighing = NotStarted,
        Success = Finished,
    }
}
