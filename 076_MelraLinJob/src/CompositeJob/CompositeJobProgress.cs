/*
 * Holds the snapshot a composite job reports of its children as completed, running and waiting
 * lists, filled only inside this assembly.
 */
using System.Collections.Generic;

namespace MelraLin.Job.CompositeJob
{
	public interface ICompositeJobProgress
	{
		IReadOnlyList<IJob> Completed { get; }
		IReadOnlyList<IJob> Inprogress { get; }
		IReadOnlyList<IJob> Remaining { get; }
	}

	public class CompositeJobProgress : ICompositeJobProgress
	{
		public IReadOnlyList<IJob> Inprogress { get; internal set; }
		public IReadOnlyList<IJob> Remaining { get; internal set; }
		public IReadOnlyList<IJob> Completed { get; internal set; }
	}
}
