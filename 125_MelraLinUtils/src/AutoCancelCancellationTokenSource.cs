using System.Threading;

namespace MelraLin.Utils
{
    /// <summary>
    /// A <see cref="CancellationTokenSource"/> that cancels the token automatically when disposing
    /// this instance.
    /// </summary>
    public class AutoCancelCancellationTokenSource : CancellationTokenSource
    {
        protected override void Dispose(bool disposing)
        {
            // Skipping Cancel when cancellation was already requested avoids a second Cancel call;
            // callbacks registered on the token run inside Cancel before the source is disposed.
            if (disposing && !IsCancellationRequested)
            {
                Cancel();
            }

            base.Dispose(disposing);
        }
    }
}
