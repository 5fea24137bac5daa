/*
 * In DEBUG builds, throws unless called on the thread id passed to ThreadingDiscipline.Initialize.
 * Instance itself throws if Initialize was never called.
 */
using System.Diagnostics;

namespace TelnoRen.Utilities.Threads
{
    public static class ThreadAssert
    {
        [Conditional("DEBUG")]
        public static void MainUiThread()
        {
            var ownership = ThreadingDiscipline.Instance;
            if (!ThreadingDiscipline.Instance.MainUiThread())
            {
                throw new System.InvalidOperationException(
                    $"Expected main UI thread {ownership.MainUiManagedThreadId}, but executing on thread {System.Environment.CurrentManagedThreadId}");
            }
        }
    }
}
