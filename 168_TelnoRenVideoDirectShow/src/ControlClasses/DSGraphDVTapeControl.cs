/*
 * Drives a DirectShow DV tape graph through a delegate queue. The constructor queues creation of a
 * ControlWrapper, which builds a system reference clock, and callers then work the tape through
 * Worker or the wrapper. SetVideoSource must run before any tape command, because it builds the
 * single DSGraphDVTapeSource that the transport, window and time members forward to. Each
 * transport command starts the source graph if it is not running, sends the DV command and then
 * records a GraphStateEnum on the source. Device lost and found notifications from the source are
 * raised again as this control's events, and teardown stops and disposes the source before the
 * clock is released.
 */
using System;
using DirectShowLib;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Utilities.Interop;
using TelnoRen.Video.Interfaces;

using TelnoRen.Video.DirectShow.GraphClasses;
namespace TelnoRen.Video.DirectShow.ControlClasses
{

    public class DSGraphDVTapeControl : SuperDelegateQueue, IDisposable
    {
        /// <summary>
        /// Holds the clock and the video source; this outer class queues calls to it and exposes
        /// its device events.
        /// </summary>
        readonly ControlWrapper _wrapper;
        private IGraphDVTape _mPxIGraphDVTape;


        /// <summary>
        /// Raised by the handler that SetVideoSource attaches to the source's DeviceLost event,
        /// which passes the source device through; DeviceFoundAgain below is wired the same way.
        /// </summary>
        public event Action<IVideoSource> DeviceLost;
        public event Action<IVideoSource> DeviceFoundAgain;


        public bool Running
        {
            get
            {
                // True only while the wrapper's recorded graph state is Run, so Paused or Stopped
                // reads as false.
                return _wrapper.Running;
            }
        }

        public DSGraphDVTapeControl()
        {
            _wrapper = new ControlWrapper(this);

            // Create is passed to the inherited Invoke from the constructor, before a caller can
            // reach SetVideoSource, which passes the clock on to the new source.
            Invoke(new Action(_wrapper.Create), new object[0]);
        }

        public void Dispose()
        {
            // Returns at once when already disposed; otherwise the teardown goes through Invoke
            // like the other wrapper work.
            if (disposed) return;
            Invoke(new Action(InternalDispose), new object[0]);
        }

        //Destruction
        ~DSGraphDVTapeControl()
        {
            // The finalizer passes false, so it does not go through the queued Dispose path.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                Dispose();
            }
        }

        private void InternalDispose()
        {
            // Checked again inside the queued call, since two Dispose calls can both pass the
            // first check before either InternalDispose runs.
            if (disposed) return;

            // The wrapper's source and clock are torn down first, then the inherited queue is
            // disposed.
            _wrapper.Dispose();
            base.Dispose();

        }

        /// <summary>
        /// Built on first read and cached in _mPxIGraphDVTape; Wrapper.Create gets the IGraphDVTape
        /// type, the ControlWrapper and this control, and its result is cast with as, so a result
        /// of another type leaves the field null and it is rebuilt on the next read.
        /// </summary>
        public IGraphDVTape Worker
        {
            get
            {
                return
                    _mPxIGraphDVTape ??
                    (_mPxIGraphDVTape = Wrapper.Create(typeof(IGraphDVTape), _wrapper, this) as IGraphDVTape);
            }
        }

        /// <summary>
        /// Implements the tape operations against one DSGraphDVTapeSource; the Synchronization
        /// attribute on each member marks it Queued or Immediate.
        /// </summary>
        public class ControlWrapper : IGraphDVTape, IVideoMediaType, IDisposable
        {
            readonly DSGraphDVTapeControl _owner;
            /// <summary>
            /// Set by Create to a new SystemClock and handed to the source in SetVideoSource;
            /// Dispose releases it only after the source has been disposed.
            /// </summary>
            private IReferenceClock _clock = null;
            //Video Objects


            private DSGraphDVTapeSource _videoSource;



            public ControlWrapper(DSGraphDVTapeControl owner)
            {
                _owner = owner;
            }



            #region IVideoControl Implementation

            /// <summary>
            /// Reads and writes the graph state stored on the source, so it needs SetVideoSource to
            /// have run first.
            /// </summary>
            public GraphStateEnum ControlStatus { get { return _videoSource.GraphState; } set { _videoSource.GraphState = value; } }

            public bool Running
            {
                get
                {
                    return ControlStatus == GraphStateEnum.Run;
                }
            }



            public void Dispose()
            {
                // With no source set only the clock is released; otherwise the source is stopped
                // before it is disposed.
                if (_videoSource != null)
                {
                    _videoSource.Stop();
                    _videoSource.Dispose();
                }

                InteropUtils.ReleaseComObject(ref _clock);

            }

            [Synchronization(SynchronizationType.Queued)]
            public void DVPlay()
            {
                // Each transport command does nothing until a source is set, starts the source
                // graph first if it is not running, then records the state it leaves the tape in;
                // play records Run.
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVPlay();
                ControlStatus = GraphStateEnum.Run;
            }

            [Synchronization(SynchronizationType.Queued)]
            public void DVPause()
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVPause();
                // Pause records Paused, so Running reads false afterwards.
                ControlStatus = GraphStateEnum.Paused;
            }



            [Synchronization(SynchronizationType.Queued)]
            public void DVStop()
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVStop();
                ControlStatus = GraphStateEnum.Stopped;
            }

            [Synchronization(SynchronizationType.Queued)]
            public void DVSeek(TimeSpan span)
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVSeek(span);
                // A seek records Stopped, the same state DVStop records.
                ControlStatus = GraphStateEnum.Stopped;
            }


            [Synchronization(SynchronizationType.Queued)]
            public void DVPlayFastForward()
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVPlayFastForward();
                // The fast play, fast rewind and fast forward variants all record Run, so Running
                // reads true while the tape moves.
                ControlStatus = GraphStateEnum.Run;
            }

            [Synchronization(SynchronizationType.Queued)]
            public void DVPlayFastRewind()
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVPlayFastRewind();
                ControlStatus = GraphStateEnum.Run;
            }

            [Synchronization(SynchronizationType.Queued)]
            public void DVFastForward()
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVFastForward();
                ControlStatus = GraphStateEnum.Run;
            }

            [Synchronization(SynchronizationType.Queued)]
            public void DVFastRewind()
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                _videoSource.DVFastRewind();
                ControlStatus = GraphStateEnum.Run;
            }



            [Synchronization(SynchronizationType.Queued)]
            public void GoToPosition(TimeSpan pos)
            {
                if (_videoSource == null) return;
                if (!_videoSource.Running)
                {
                    _videoSource.Run();
                }

                DVGetTime();
            }

            [Synchronization(SynchronizationType.Immediate)]
            public TimeSpan DVGetTime()
            {
                // Without a source the time is zero, and DVGetMode below gives
                // DVStateEnum.Unknown.
                if (_videoSource == null) return new TimeSpan(0);
                return _videoSource.DVGetTime();
            }

            [Synchronization(SynchronizationType.Immediate)]
            public DVStateEnum DVGetMode()
            {
                if (_videoSource == null) return DVStateEnum.Unknown;
                return _videoSource.DVMode;
            }


            public TimeSpan TapePosition
            {
                [Synchronization(SynchronizationType.Immediate)]
                get { return _videoSource.DVGetTime(); }
                [Synchronization(SynchronizationType.Queued)]
                set
                {
                    var position = TapePosition;
                }
            }

            public TimeSpan TapeDuration
            {
                get { return _videoSource.TapeDuration; }
            }

            [Synchronization(SynchronizationType.Queued)]
            public void SetVideoWindow(IVideoSource videoSource, IVideoElement element)
            {
                // The videoSource argument is not consulted; the element goes to the one source
                // held here, and with no source yet nothing happens, so SetVideoSource must come
                // first.
                if (_videoSource != null)
                {
                    _videoSource.AddVideoWindow(element);
                }
            }

            [Synchronization(SynchronizationType.Queued)]
            public void SetVideoSource(IVideoSource videoSource)
            {
                // Passing the current source again does nothing; any other source once one is set
                // throws, so a wrapper serves one source for its lifetime.
                if (_videoSource == videoSource) return;
                if (_videoSource != null)
                {
                    throw new Exception();
                }

                // The owner fills both of the first two constructor parameters, and the clock from
                // Create is shared with the new source.
                _videoSource = new DSGraphDVTapeSource(_owner, _owner, videoSource, _clock);

                // Each handler reads the owner's event when it is raised and skips the call when
                // nobody has subscribed.
                _videoSource.DeviceFoundAgain += sourceDevice =>
                {
                    if (_owner.DeviceFoundAgain != null)
                    {
                        _owner.DeviceFoundAgain(sourceDevice);
                    }
                };
                _videoSource.DeviceLost += sourceDevice =>
                {
                    if (_owner.DeviceLost != null)
                    {
                        _owner.DeviceLost(sourceDevice);
                    }
                };
            }

            #endregion

            #region IVideoMediaType Members

            public AMMediaType VideoSourceAMMediaType
            {
                get
                {
                    // Media type access is not supported on the tape graph; the getter and the
                    // setter both throw NotSupportedException.
                    throw new NotSupportedException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            #endregion

            private void HandleVideoEvent(object source, PlaybackUpdateType type, object value)
            {


            }


            [Synchronization(SynchronizationType.Immediate)]
            public void Stop()
            {
                // Stop is marked Immediate, unlike the Queued transport commands, and records
                // Stopped after the source stops.
                _videoSource.Stop();
                ControlStatus = GraphStateEnum.Stopped;
            }

            #region Interface



            [Synchronization(SynchronizationType.Queued)]
            public void RemoveVideoWindow(IVideoSource videoSource, IVideoElement element)
            {
                // As with SetVideoWindow, the videoSource argument is not consulted, and nothing
                // happens when no source is set.
                if (_videoSource != null)
                {
                    _videoSource.RemoveVideoWindow(element);
                }
            }

            [Synchronization(SynchronizationType.Queued)]
            public void ResetVideoWindows(IVideoSource videoSource)
            {
                _videoSource.ResetVideoWindows();
            }

            #endregion



            #region Fundamental
            //Creates all of the worker objects
            public void Create()
            {

                // Reached through Invoke from the owner's constructor; the clock is the
                // DirectShowLib SystemClock COM object cast to IReferenceClock.
                _clock = new SystemClock() as IReferenceClock;
            }



            #endregion

        }




    }
}
