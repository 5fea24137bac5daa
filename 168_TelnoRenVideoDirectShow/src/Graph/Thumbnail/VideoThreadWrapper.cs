/*
 * Hosts a TClassType object behind a CustomDispatcher running in the MTA apartment. Callers reach
 * that object either directly through Direct or through a TInterfaceType proxy from Wrapper. The
 * constructor stores the factory arguments and then invokes Create through the dispatcher. Create
 * passes this wrapper to the factory as both the ISynchronizeInvoke and the IWindowMessageHandler.
 * Destroy disposes the object and clears Direct. Exceptions reaching HandleException are logged
 * and raised through Error.
 */
using System;
using System.ComponentModel;
using System.Threading;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;

namespace TelnoRen.Video.DirectShow.Graph.Thumbnail
{
    public class VideoThreadWrapper<TClassType, TInterfaceType> : CustomDispatcher, IDisposable
        where TClassType : class, IDisposable
        where TInterfaceType : class
    {
        private readonly Func<ISynchronizeInvoke, IWindowMessageHandler, int, IPrecisionClock, TClassType> _createFunc;
        private readonly int _id;
        private readonly IPrecisionClock _clock;

        public event Action<VideoError> Error;

        public VideoThreadWrapper(Func<ISynchronizeInvoke, IWindowMessageHandler, int, IPrecisionClock, TClassType> createFunc, int id, IPrecisionClock clock) : base(null, ApartmentState.MTA)
        {
            _createFunc = createFunc;
            _id = id;
            _clock = clock;

            // The fields must be assigned before this call, because Create reads all three of
            // them.
            Invoke(new Action(Create));
        }

        protected override void Create()
        {
            Direct = _createFunc(this, this, _id, _clock);
        }

        protected override void Destroy()
        {
            Direct.Dispose();
            Direct = null;
        }

        protected override bool HandleException(Exception e)
        {
            Log.Video.Error("VideoPlaybackFileControl.HandleException:\n" + e);

            // With no subscribers the exception is only logged.
            if (Error != null)
            {
                Error(new VideoError(e));
            }

            return true;
        }

        #region Wrapper
        private TInterfaceType _graphWrapper = null;

        public TInterfaceType Wrapper
        {
            get
            {
                // Built on the first read from the current Direct and this dispatcher, then cached
                // for later reads.
                return _graphWrapper ?? (_graphWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper.Wrapper.Create<TInterfaceType>(Direct, this));
            }
        }
        #endregion

        /// <summary>
        /// Set by Create and set back to null by Destroy.
        /// </summary>
        public TClassType Direct { get; private set; }
    }
}
