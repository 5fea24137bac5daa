using System;


namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	/// <summary>
	/// Progress monitor for an inner loop (substep) of the migration steps, instantiated with a using statement.
	/// </summary>
	class SubstepProgressMonitor : IDisposable
	{
		/// <summary>
		/// Used inside a using block so the substep always ends, even when the loop throws.
		/// </summary>
		private readonly MigrationStepBase _step;

		/// <summary>
		/// Instantiates the substep monitor.
		/// </summary>
		/// <param name="step"></param>
		/// <param name="itemsToProcess">The number of items to be processed in the inner loop.</param>
		public SubstepProgressMonitor(MigrationStepBase step, int itemsToProcess)
		{
			_step = step;
			// The substep starts at construction, so itemsToProcess must be known before the loop
			// begins.
			_step.StartSubstepProgressNotification(itemsToProcess);
		}

		/// <summary>
		/// Called whenever an item is completed.
		/// </summary>
		public void ItemProcessed()
		{
			_step.NotifyProgressedOneItem();
		}


		#region Implementation of IDisposable

		/// <summary>
		/// Completes the substep, called when the using statement closes.
		/// </summary>
		public void Dispose()
		{
			_step.StopSubstepProgressNotification();
		}

		#endregion
	}
}
