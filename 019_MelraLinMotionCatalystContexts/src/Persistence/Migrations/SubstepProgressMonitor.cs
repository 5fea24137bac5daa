namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Implements a substep progress monitor using IDisposable.
/// Automatically calls StartSubstepProgressNotification on construction
/// and StopSubstepProgressNotification on disposal.
/// </summary>
internal sealed class SubstepProgressMonitor : IDisposable
{
    /// <summary>
    /// The step that receives the progress calls. This monitor does not own it.
    /// </summary>
    private readonly MigrationStepBase _step;

    /// <summary>
    /// Starting progress in the constructor means a using block always pairs one Start with one
    /// Stop.
    /// </summary>
    public SubstepProgressMonitor(MigrationStepBase step, int itemsToProcess)
    {
        _step = step;
        _step.StartSubstepProgressNotification(itemsToProcess);
    }

    public void Dispose()
    {
        // Dispose runs even when the block throws, so progress reporting is stopped on failure
        // too. Calling Dispose twice would call Stop twice.
        _step.StopSubstepProgressNotification();
    }

    /// <summary>
    /// Call this once for each item so the count can reach itemsToProcess.
    /// </summary>
    public void ItemProcessed() => _step.NotifyProgressedOneItem();
}
