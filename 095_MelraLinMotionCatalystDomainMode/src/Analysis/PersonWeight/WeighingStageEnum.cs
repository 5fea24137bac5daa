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
        Finished
    }
}
