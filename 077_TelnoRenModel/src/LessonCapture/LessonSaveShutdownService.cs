using System;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.LessonCapture
{
    /// <summary>
    /// Lets the application delay exit until an in-flight lesson save finishes.
    /// </summary>
    public sealed class LessonSaveShutdownService
    {
        /// <summary>
        /// Read and written with Volatile so a Track from one thread is seen by a shutdown wait on
        /// another.
        /// </summary>
        private LessonScreenCaptureModel _model;

        internal void Track(LessonScreenCaptureModel model)
        {
            // The last model tracked wins.
            Volatile.Write(ref _model, model);
        }

        /// <summary>
        /// With nothing tracked this completes at once with true, so exit proceeds without waiting.
        /// </summary>
        public Task<bool> WaitForSaveAsync(TimeSpan limit) =>
            Volatile.Read(ref _model)?.WaitForSaveAsync(limit) ?? Task.FromResult(true);
    }
}
