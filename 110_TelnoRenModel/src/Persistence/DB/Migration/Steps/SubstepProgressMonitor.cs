/*
 * Ties substep progress reporting on a MigrationStepBase to an object's lifetime. Construction
 * starts notification for the given item count, each ItemProcessed reports one item, and Dispose
 * stops it, so a using block stops reporting even when an exception occurs.
 */
using System;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class SubstepProgressMonitor : IDisposable
    {
        private readonly MigrationStepBase _step;

        public SubstepProgressMonitor(MigrationStepBase step, int itemsToProcess)
        {
            _step = step;
            _step.StartSubstepProgressNotification(itemsToProcess);
        }

        public void Dispose()
        {
            _step.StopSubstepProgressNotification();
        }

        public void ItemProcessed()
        {
            _step.NotifyProgressedOneItem();
        }
    }
}
