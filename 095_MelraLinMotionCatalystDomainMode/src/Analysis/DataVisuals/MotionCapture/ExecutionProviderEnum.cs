namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Values are explicit, so reordering the members does not change any stored number. CPU is 0
    /// and the default.
    /// </summary>
    public enum ExecutionProviderEnum
    {
        CPU = 0,
        DirectML = 1,
        TensorRT = 2,
        CUDA = 3,
        // The provider is chosen automatically (071 Dialogs/MocapPerformanceBenchmarkDialogVM then
        // benchmarks only the current one). New value.
        AUTO = 4
    }
}
