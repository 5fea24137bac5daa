/*
 * Builds and runs a frame-encoding graph on the control's own MTA dispatcher. The constructor runs
 * Create through Invoke to make a DSGraphEncodeFrames from the supplied frames, and Destroy
 * disposes it. Running and Prioritized forward to that wrapper, and Graph hands out an
 * IGraphEncodeFrames made by ThreadSafeWrapper around the wrapper and this dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph.Encoding
{
    public class VideoEncodeFramesControl : CustomDispatcher, IDisposable
    {
        private readonly IEnumerable<IVideoFrame> _videoFrames;
        private readonly LoggingService _loggingService;
        private DSGraphEncodeFrames _wrapper;
        private IGraphEncodeFrames _encoder;


        public bool Running
        {
            get { return _wrapper.Running; }
        }

        public VideoEncodeFramesControl(
            IEnumerable<IVideoFrame> videoFrames,
            LoggingService loggingService = null) : base(apartmentState: ApartmentState.MTA)
        {
            _videoFrames = videoFrames;
            _loggingService = loggingService;
            // Until Create has run, _wrapper is null, so Running, Prioritized and Graph would
            // throw a NullReferenceException.
            Invoke(new Action(Create));
        }

        protected override void Create()
        {
            // The control is passed as both of the first two arguments.
            _wrapper = new DSGraphEncodeFrames(this, this, _videoFrames);
        }

        protected override void Destroy()
        {
            _wrapper.Dispose();
        }

        public bool Prioritized
        {
            get { return _wrapper.Prioritized; }
            set { _wrapper.Prioritized = value; }
        }

        /// <summary>
        /// Made on first read and cached in _encoder, so every later read returns the same object.
        /// </summary>
        public IGraphEncodeFrames Graph => _encoder ?? (_encoder =
                                               ThreadSafeWrapper.Wrapper.Create<IGraphEncodeFrames>(_wrapper, this));

    }
}
