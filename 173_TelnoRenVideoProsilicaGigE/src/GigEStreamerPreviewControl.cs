/*
 * Presents one GigE camera as a video preview source by building a GigEStreamer for the given
 * camera id and driving it from this delegate queue. Start, Stop, Pause and the constructor's Init
 * call all go through a wrapper object built around the streamer and this queue. WPF video
 * elements hook their UpdateFrame handler straight onto the streamer's NewFrame event. Dispose
 * hands Internal_Dispose to Invoke, which disposes the streamer and then the queue base.
 */
using TelnoRen.Common.Logging;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Utilities.Threads;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Prosilica.GigE
{
    public class GigEStreamerPreviewControl : SuperDelegateQueue, IVideoPreviewSource, IVideoWindow, System.IDisposable
    {
        private readonly ISCLogger _logger;
        private readonly IGigEStreamer _streamer;
        /// <summary>
        /// Null until Streamer is first read, then cached and returned on every later read.
        /// </summary>
        private IGigEStreamer _threadInterface;

        public GigEStreamerPreviewControl(LoggingService service, uint cameraId)
        {
            _logger = service.CreateLogger(this);
            _streamer = new GigEStreamer(20, _logger, this, cameraId);
            // Reading Streamer here builds the wrapper, so it exists before Start, Stop or Pause
            // can be called.
            Streamer.Init();
        }

        public IGigEStreamer Streamer
        {
            get
            {
                if (_threadInterface == null)
                {
                    // Passes the raw streamer and this queue to the wrapper factory; if Create
                    // returns something that is not IGigEStreamer, the as-cast gives null and the
                    // next read tries again.
                    _threadInterface = ThreadSafeWrapper.Wrapper.Create(typeof(IGigEStreamer), _streamer, this) as IGigEStreamer;
                }
                return _threadInterface;
            }
        }

        public void Dispose()
        {
            Invoke(new System.Action(Internal_Dispose), new object[0]);
        }

        private void Internal_Dispose()
        {
            // The streamer goes first, while the queue base is still alive.
            _streamer.Dispose();
            base.Dispose();
        }

        // IVideoPreviewSource ----------------------------------------
        public void AddVideoWindow(IVideoElement element)
        {
            // Elements that are not IVideoElementWPF are skipped, so they never receive frames.
            var avWindow = element as IVideoElementWPF;
            if (avWindow != null)
            {
                // This control invokes a delegate to update the video display
                _streamer.NewFrame += avWindow.UpdateFrame;
                avWindow.Flip = false;
            }
        }

        public void RemoveVideoWindow(IVideoElement element)
        {
            var avWindow = element as IVideoElementWPF;
            if (avWindow != null)
            {
                // un-tie the event
                _streamer.NewFrame -= avWindow.UpdateFrame;
                avWindow.Flip = false;
            }
        }

        public void ResetVideoWindows()
        {
            throw new System.NotImplementedException();
        }

        public void Stop() => Streamer.Stop();

        public void Start() => Streamer.Start();

        public void Pause() => Streamer.Stop();

    }
}
