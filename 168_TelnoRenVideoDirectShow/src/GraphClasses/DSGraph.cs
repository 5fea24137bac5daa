/*
 * Owns the life cycle of a DirectShow filter graph and the video renderers attached to it, with
 * virtual custom* hooks that subclasses fill in with their source filters. The graph is built
 * lazily and in stages: createGraph makes the graph, capture builder, clock and event routing;
 * renderGraph calls customGraphRendering once; derenderGraph stops the graph and removes all
 * filters; destroyGraph releases the COM objects. Run and RunAt render on demand. Adding or
 * removing a video window destroys the graph so that it is rebuilt with the new set of renderers.
 * Graph events arrive as window message GRAPH_EVENT_CONST through the IWindowMessageHandler and
 * are drained by HandleGraphEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using TelnoRen.Common;
using DirectShowLib;
using DirectShowLib.Utils;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.DirectShow.VideoRenderers;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.GraphClasses
{
    // Description of IGraphBuilder: https://msdn.microsoft.com/en-us/library/windows/desktop/dd390889.aspx
    // Available Gets: FilterCollection, RegFilterCollection
    // Available Sets (Addsssss, Removal): Filter, FilterByGaph, FilterByName, FileName, SyncUsingStreamTime
    // Available Functions: AddSourceFilter, AddSourceFilterForMoniker, FindInterface, NukeDownstream, ReconnectEx, Reconnect,
    //  Connect, ConnectDirect, Remove, Disconnect, SetDefaultSyncSource

    public class DSGraph : IGraphVideo, IGraph, IDisposable, IVideoMediaType, IVideoWindow
    {
        /// <summary>
        /// Starting hr in Run, RunAt, Pause and Stop, so a path that makes no DirectShow call
        /// reports failure.
        /// </summary>
        protected const int E_FAIL = -1;

        protected const int E_NOINTERFACE = -2147483644;

        private const int E_ABORT = -2147467260;

        protected const int S_OK = 0;

        /// <summary>
        /// Success code GetState returns when a paused live source cannot cue data; GraphState
        /// reports it as Unitialized, and RunAt stops waiting on it.
        /// </summary>
        protected const int VFW_S_CANT_CUE = 262760;

        /// <summary>
        /// Message id given to SetNotifyWindow and used to register and unregister
        /// HandleGraphEventMessage; both uses must match.
        /// </summary>
        private const int GRAPH_EVENT_CONST = 31337;

        protected readonly ISynchronizeInvoke _comOwner;

        private readonly IWindowMessageHandler _windowMessageHandler;

        protected ICaptureGraphBuilder2 _cCaptureGraphBuilder2;

        protected IGraphBuilder _cGraphBuilder; // aka IFilterGraph2, IFilterGraph

        protected IReferenceClock _cGraphClock;

        protected IMediaControl _cMediaControl;

        protected IMediaEventEx _cMediaEventEx;

        /// <summary>
        /// Set only when createGraph made its own SystemClock; destroyGraph then releases it, and a
        /// clock set through GraphClock is left to its owner.
        /// </summary>
        protected bool _createdOwnClock;

        protected bool _disposed;

        protected int _rotCookie;

        private DsROTEntry _rotEntry;

        private GraphEventHandler eventGraphCreated;

        private GraphEventHandler eventGraphDestroying;

        private GraphEventHandler eventGraphComplete;

        /// <summary>
        /// Set at the end of createGraph and cleared at the end of destroyGraph; it guards both
        /// against repeated calls and gates HandleGraphEvent.
        /// </summary>
        public bool graphCreated;

        /// <summary>
        /// Set after customGraphRendering succeeds and cleared by derenderGraph; renderGraph calls
        /// the hook only while it is false.
        /// </summary>
        public bool graphRendered;

        /// <summary>
        /// Renderers for the attached video windows; their list is locked while teardown loops over
        /// it.
        /// </summary>
        protected readonly DSVideoRenderers _videoRenderers;


        #region Events

        public event GraphEventHandler GraphCreated
        {
            add { eventGraphCreated += value; }
            remove { eventGraphCreated -= value; }
        }

        public event GraphEventHandler GraphDestroying
        {
            add { eventGraphDestroying += value; }
            remove { eventGraphDestroying -= value; }
        }

        public event GraphEventHandler GraphComplete
        {
            add { eventGraphComplete += value; }
            remove { eventGraphComplete -= value; }
        }

        #endregion

        #region Video Windows

        /// <summary>
        /// An element that already has a renderer is left alone. Otherwise the graph is stopped and
        /// destroyed before the renderer is created, so the next renderGraph builds a graph that
        /// includes it; nothing restarts playback here.
        /// </summary>
        public void AddVideoWindow(IVideoElement element)
        {
            if (!_videoRenderers.Contains(element))
            {
                if (element is IVideoElementWPF)
                {
                    ((IVideoElementWPF) element).Flip = true;
                }

                Stop();

                destroyGraph();

                IVideoRenderer v = VideoRendererHelper.CreateVideoRenderer(_comOwner, element, this);
                if(v != null)
                    _videoRenderers.Add(v);
            }
        }

        /// <summary>
        /// Tears the graph down, disposes the element's renderer if it has one, then calls
        /// renderGraph, which calls createGraph, so the graph is built again. It is paused, and run
        /// again if it was running before. If rendering fails, the graph stays stopped.
        /// </summary>
        public void RemoveVideoWindow(IVideoElement element)
        {
            //we want to restart playing the video if it was playing when the size was changed.
            bool _isrunning = Running;
            Stop();

            destroyGraph();

            IVideoRenderer v = _videoRenderers.Get(element);
            if (v != null)
            {
                _videoRenderers.Remove(v);
                v.Disconnect();
                v.Remove(_cGraphBuilder);
                v.Release();
                v.Cleanup();
            }

            // Graph does not need to be recreated w/o Renderers, just renderer the graph
            if (renderGraph())
            {
                Pause();

                // Restart - if we were already running
                if (_isrunning)
                    Run();
            }
        }

        /// <summary>
        /// Keeps the graph and only resets the renderers while stopped, then restarts playback if
        /// the graph had been running.
        /// </summary>
        public void ResetVideoWindows()
        {
            bool _isrunning = Running;
            Stop();

            _videoRenderers.ResetAll();

            if (_isrunning)
                Run();
        }

        #endregion

        #region Playback

        /// <summary>
        /// If the graph was paused before StopWhenReady, Pause is called again afterwards.
        /// </summary>
        public void StopWhenReady()
        {
            bool _was_paused = Paused;

            if (_cMediaControl != null)
            {
                _cMediaControl.StopWhenReady();
            }

            if (_was_paused)
                Pause();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Serializes the GetState calls in GraphState.
        /// </summary>
        protected object comLock = new object();

        public DSGraph(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler)
        {
            _comOwner = comOwner;
            _windowMessageHandler = windowMessageHandler;

            _videoRenderers = new DSVideoRenderers();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DSGraph()
        {
            Dispose();
        }

        /// <summary>
        /// _disposed makes repeated calls return at once. Teardown errors are logged, not thrown,
        /// so customDispose still runs.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            try
            {
                destroyGraph();
            }
            catch (Exception e)
            {
                Log.Debug("Failed to dispose graph: {0}", e.ToString());
            }

            customDispose();
            GC.Collect();

            _disposed = true;
        }

        protected virtual bool customDispose()
        {
            return true;
        }

        #endregion

        #region Graph Control

        /// <summary>
        /// Drains all pending events without waiting (timeout 0). Each event's parameters are freed
        /// at once and only the codes are queued, then the codes are handled in arrival order and
        /// each is passed to customHandleGraphEvent. Before createGraph it does nothing. Any
        /// exception, including a failed FreeEventParams, is logged, and any events still queued
        /// are dropped.
        /// </summary>
        public void HandleGraphEvent()
        {
            if (graphCreated)
            {
                int hr = 0;
                EventCode evCode;
                IntPtr evParam1, evParam2;
                Queue<EventCode> eq = new Queue<EventCode>();

                try
                {
                    _cMediaEventEx = _cGraphBuilder as IMediaEventEx;
                    if (_cMediaEventEx != null)
                    {
                        while (_cMediaEventEx.GetEvent(out evCode, out evParam1, out evParam2, 0) == 0)
                        {
                            hr = _cMediaEventEx.FreeEventParams(evCode, evParam1, evParam2);
                            DsError.ThrowExceptionForHR(hr);

                            eq.Enqueue(evCode);
                        }
                    }

                    while (eq.Count > 0)
                    {
                        evCode = eq.Dequeue();

                        switch ((int)evCode)
                        {
                            case (int)EventCode.Complete:           // graph completed
                                break;
                            case (int)EventCode.Paused:
                                GraphState = GraphStateEnum.Paused;
                                break;
                        }

                        customHandleGraphEvent(evCode);
                    }

                    if (hr != 0 && hr != E_ABORT)
                    {
                        DsError.ThrowExceptionForHR(hr);
                    }

                }
                catch (Exception e)
                {
                    Log.Debug("Failed to read graph events due to. " + e);
                }
            }
        }

        public void HandleGraphEventMessage(System.Windows.Forms.Message obj)
        {
            HandleGraphEvent();
        }

        /// <summary>
        /// Raises GraphComplete with null arguments on EventCode.Complete; overrides must call this
        /// to keep that event.
        /// </summary>
        protected virtual void customHandleGraphEvent(EventCode ec)
        {
            if (ec == EventCode.Complete)
            {
                if (eventGraphComplete != null)
                    eventGraphComplete(this, null);
            }
        }

        /// <summary>
        /// Setting a clock while running throws; otherwise an existing graph is destroyed so that
        /// the next createGraph installs the new clock. A null value makes createGraph create a
        /// SystemClock.
        /// </summary>
        public IReferenceClock GraphClock
        {
            get
            {
                return _cGraphClock;
            }
            set
            {
                assertStopped();

                if (graphCreated)
                    destroyGraph();

                _cGraphClock = value;
            }
        }

        public bool Running
        {
            get { return GraphState == GraphStateEnum.Running; }
        }

        public bool Paused
        {
            get { return GraphState == GraphStateEnum.Paused; }
        }

        /// <summary>
        /// Polls GetState with a 100 ms timeout, up to 10 times, while the state is intermediate or
        /// the call fails. VFW_S_CANT_CUE, ten tries or a missing graph give Unitialized. Otherwise
        /// FilterState is shifted by one: Stopped 0, Paused 1 and Running 2 become 1, 2 and 3.
        /// </summary>
        public GraphStateEnum GraphState
        {
            get
            {
                IMediaFilter poMF = _cGraphBuilder as IMediaFilter;

                if (poMF == null)
                {
                    return GraphStateEnum.Unitialized;
                }

                FilterState state;
                int hr;
                int cntr = 0;
                
                do
                {
                    lock (comLock)
                        hr = poMF.GetState(100, out state);

                    cntr++;
                } while (hr != S_OK && hr != VFW_S_CANT_CUE && cntr < 10);

                if (hr == VFW_S_CANT_CUE || cntr>=10)
                {
                    return GraphStateEnum.Unitialized;
                }

                return (GraphStateEnum)((int)state + 1);
            }
            set
            {

            }
        }

        /// <summary>
        /// A failing HRESULT from Run throws instead of returning false, and a positive code such
        /// as S_FALSE (transition still in progress) counts as success. False comes only from a
        /// failed renderGraph, which leaves hr at E_FAIL.
        /// </summary>
        public bool Run()
        {
            int hr = E_FAIL;

            if (Running)
            {
                Log.Debug("Graph is already running");
                return true;
            }

            if (renderGraph())
            {
                hr = _cMediaControl.Run();
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
                if (hr >= 0)
                {
                    GraphState = GraphStateEnum.Running;
                }
            }

            if (hr < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts at the given reference time through IMediaFilter.Run(time). The wait after Pause
        /// gives up after ten 100 ms polls and runs anyway. Every exception is swallowed and
        /// reported as false, as is a graph without IMediaFilter.
        /// </summary>
        public bool RunAt(long time)
        {
            int hr = E_FAIL;
            try
            {                
                if (Running)
                {
                    Log.Debug("Graph is already running");
                    return true;
                }

                if (!renderGraph())
                {
                    return false;
                }

                IMediaFilter poMF = _cGraphBuilder as IMediaFilter;

                if (poMF != null)
                {
                    // We pause it first, to ensure frame accurate start. Starting a graph while running
                    // will cause it to run until it renders the frame immediately.
                    poMF.Pause();

                    FilterState state;
                    int j = 0;
                    do
                    {
                        hr = poMF.GetState(100, out state);
                        if (hr == S_OK || hr == VFW_S_CANT_CUE)
                            break;
                    } while (++j < 10);

                    hr = poMF.Run(time);

                    if (hr >= 0)
                    {
                        GraphState = GraphStateEnum.Running;
                    }
                }
            }
            catch { }

            if (hr < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only for exactly S_OK. S_FALSE (still transitioning), a swallowed failure or a
        /// missing IMediaControl gives false.
        /// </summary>
        public bool Pause()
        {
            int hr = E_FAIL;
            try
            {
                if (_cMediaControl != null)
                {
                    hr = _cMediaControl.Pause();
                    if (hr != 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }

                    if (hr == 0)
                    {
                        GraphState = GraphStateEnum.Paused;
                    }
                }
            }
            catch { }

            if (hr != 0)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Gets IMediaControl from the current graph builder again, so a cleared _cMediaControl
        /// does not matter; with no graph it returns false.
        /// </summary>
        public bool Stop()
        {
            int hr = E_FAIL;
            try
            {
                _cMediaControl = _cGraphBuilder as IMediaControl;

                if (_cMediaControl != null)
                {
                    hr = _cMediaControl.Stop();
                    if (hr != 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }
                }

                if (hr == 0)
                {
                    GraphState = GraphStateEnum.Stopped;
                }
            }
            catch
            {

            }

            if (hr != 0)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Graph Construction

        /// <summary>
        /// Runs only while graphCreated is false. customGraphCreation runs after the capture
        /// builder is bound to the graph, so overrides see both. Event routing and the sync clock
        /// are set before GraphCreated is raised. A false hook result or a failing DirectShow call
        /// throws.
        /// </summary>
        protected void createGraph()
        {
            if (!graphCreated)
            {
                GC.Collect();

                _cGraphBuilder = new FilterGraph() as IFilterGraph2;

                _cCaptureGraphBuilder2 = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;

                int hr = _cCaptureGraphBuilder2.SetFiltergraph(_cGraphBuilder);
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                if (!customGraphCreation())
                {
                    throw new Exception("Failed customGraphCreation");
                }

                _cMediaControl = _cGraphBuilder as IMediaControl;
                _cMediaEventEx = _cGraphBuilder as IMediaEventEx;

                // Have the graph signal event via window callbacks
                hr = _cMediaEventEx.SetNotifyWindow(_windowMessageHandler.WindowHandle, GRAPH_EVENT_CONST, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);

                _windowMessageHandler.AddWindowMessageFilterCallback(GRAPH_EVENT_CONST, HandleGraphEventMessage);


                // Without a clock from GraphClock, a SystemClock is created and marked as owned.
                if (_cGraphClock == null)
                {
                    _cGraphClock = new SystemClock() as IReferenceClock;

                    if (_cGraphClock == null)
                    {                        
                        throw new SystemException("SystemClock not available");
                    }
                    _createdOwnClock = true;
                }

                if (_cGraphClock != null)
                {
                    IMediaFilter poMediaFilter = _cGraphBuilder as IMediaFilter;
                    IReferenceClock clock = _cGraphClock;

                    if (clock != null && poMediaFilter != null)
                    {
                        poMediaFilter.SetSyncSource(clock);
                    }
                }

                graphCreated = true;
                if (eventGraphCreated != null)
                    eventGraphCreated(this, null);
            }
        }

        protected virtual bool customGraphCreation()
        {
            bool success = true;
            return success;
        }

        /// <summary>
        /// Returns true at once while running. Otherwise it makes sure the graph exists and calls
        /// customGraphRendering once per derender cycle; an exception from the hook is logged and
        /// leaves graphRendered false.
        /// </summary>
        protected bool renderGraph()
        {
            if (Running)
            {
                return true;
            }

            createGraph();

            if (!graphRendered)
            {
                try
                {
                    if (customGraphRendering())
                    {
                        graphRendered = true;
                    }
                }
                catch (Exception e)
                {
                    Log.Debug("Failed to render graph: {0}",e.ToString());
                }
            }

            return graphRendered;
        }

        protected virtual bool customGraphRendering()
        {
            bool success = true;
            return success;
        }

        /// <summary>
        /// Stops the graph, then disconnects the renderers, disconnects all pins, and removes the
        /// renderers and all filters, in that order, before customGraphDerendering runs. Errors
        /// while doing this are ignored, but a false hook result throws and leaves graphRendered
        /// true.
        /// </summary>
        protected void derenderGraph()
        {
            Stop();

            if (graphCreated && graphRendered)
            {
                try
                {
                    lock(_videoRenderers.renderers)
                    {
                        foreach (IVideoRenderer v in _videoRenderers.renderers)
                        {
                            v.Disconnect();
                            v.Connected = false;
                        }
                    }
                    FilterGraphTools.DisconnectAllPins(_cGraphBuilder);

                    lock(_videoRenderers.renderers)
                    {
                        foreach (IVideoRenderer v in _videoRenderers.renderers)
                        {
                            v.Remove(_cGraphBuilder);
                            v.InGraph = false;
                        }
                    }
                    FilterGraphTools.RemoveAllFilters(_cGraphBuilder);
                }
                catch (Exception)
                {
                }

                if (!customGraphDerendering())
                {
                    throw new Exception("Failed customGraphDerendering");
                }

                graphRendered = false;
            }
        }

        protected virtual bool customGraphDerendering()
        {
            bool success = true;
            return success;
        }

        /// <summary>
        /// Raises GraphDestroying while the graph is still intact, stops event callbacks, derenders
        /// and releases every renderer, then runs customGraphDestruction. After that it releases
        /// the owned clock and both builders. The cached interfaces are nulled because they were
        /// taken from the released graph builder.
        /// </summary>
        protected void destroyGraph()
        {
            if (graphCreated)
            {
                if (eventGraphDestroying != null)
                    eventGraphDestroying(this, null);

                _windowMessageHandler.RemoveWindowMessageFilterCallback(GRAPH_EVENT_CONST, HandleGraphEventMessage);
                
                derenderGraph();

                if (_cGraphBuilder != null)
                {
                    lock(_videoRenderers.renderers)
                    {
                        foreach (IVideoRenderer v in _videoRenderers.renderers)
                        {
                            v.Disconnect();
                            v.Remove(_cGraphBuilder);
                            v.Release();
                        }
                    }
                }

                _videoRenderers.Cleanup();

                if (!customGraphDestruction())
                {
                    throw new Exception("Failed customGraphDestruction");
                }

                if (_createdOwnClock)
                {
                    ReleaseComObject(ref _cGraphClock);
                    _createdOwnClock = false;
                }

                ReleaseComObject(ref _cGraphBuilder);
                ReleaseComObject(ref _cCaptureGraphBuilder2);

                _cMediaControl = null;
                _cMediaEventEx = null;

                GC.Collect();
                graphCreated = false;
            }
        }

        protected virtual bool customGraphDestruction()
        {
            bool success = true;
            return success;
        }

        protected void assertStopped()
        {
            if (Running)
                throw new InvalidOperationException("This operation not allowed while Running. Please Stop the graph.");
        }

        protected void assertPlaying()
        {
            if (!Running)
                throw new InvalidOperationException("This operation not allowed while not Running. Please Run the graph.");
        }

        #endregion

        #region DirectShow Stuff

        /// <summary>
        /// Releases only a non-default reference and always resets the variable, so calling it
        /// again on the same field does nothing.
        /// </summary>
        protected static void ReleaseComObject<T>(ref T comObject)
        {
            if (!Equals(comObject, default(T)))
            {
                Marshal.ReleaseComObject(comObject);
            }
            comObject = default(T);
        }

        protected void RemoveFilter(ref IBaseFilter filter)
        {
            if (filter != null)
            {
                _cGraphBuilder.RemoveFilter(filter);
            }
        }

        #endregion
        #region IVideoMediaType accessor

        public AMMediaType VideoSourceAMMediaType { get; set; }

        #endregion
    }
}
