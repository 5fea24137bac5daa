/*
 * Creates a named single-thread scheduler wrapped in a reference holder.
 */
namespace TelnoRen.Utilities.Threads
{
    public interface ISingleThreadSchedulerFactory
    {
        Ref.Ref<DisposableSchedulerWrapper> CreateSingleThreadScheduler(string threadName);
    }
}
