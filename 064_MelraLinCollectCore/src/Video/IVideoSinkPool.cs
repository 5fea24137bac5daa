using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Utils.Utils;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.Core.Video
{
    public interface IVideoSinkPool : IVideoSink
    {
        /// <summary>
        /// Returns the time between latest frame in the buffer and the oldest frame in the buffer
        /// </summary>
        TimeInterval GetRingBufferTimeInterval();

        /// <summary>
        /// Completes with the buffered frame references once the buffer covers the requested
        /// interval; the token cancels the wait.
        /// </summary>
        Task<IRef<IVideoFrame>[]> StopWhenHasInterval(TimeInterval intervalToCapture, CancellationToken ct = default(CancellationToken));
    }
}
