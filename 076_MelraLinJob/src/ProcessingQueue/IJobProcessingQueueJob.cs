/*
 * Pairs a queued job with a task to await; T is covariant.
 */
using System.Threading.Tasks;

namespace MelraLin.Job.ProcessingQueue
{
	public interface IJobProcessingQueueJob<out T> where T : IJob
	{
		T Job { get; }
		Task WaitTask { get; }
	}
}
