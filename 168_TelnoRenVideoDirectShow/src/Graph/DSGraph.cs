using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DirectShowLib;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.DirectShow.VideoRenderers;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph
{
    /// <summary>
    /// Base of every DirectShow graph: owns the filter graph manager, the capture graph builder and
    /// the video renderers, and runs the life cycle create, render, (post-render), derender, destroy.
    /// Derived graphs fill in each step through the Custom* methods; each step runs at most once until
    /// its opposite step has run. All calls are meant to come from the COM owner's thread.
    /// </summary>
    public abstract class DSGraph : IGraphVideo, IVideoViewEndpoint
    {
        /// <summary>
        /// Window message the graph posts its events with; the handler drains the event queue.
        /// </summary>
        private const int GraphEventMessage = 0x8000 + 0x0BEF;

        /// <summary>
        /// GetState result of a live source that cannot deliver data while paused.
        /// </summary>
        private const int VFW_S_CANT_CUE = 0x00040268;

        private const int S_OK = 0;

        private bool _graphCreated;

        /// <summary>
        /// True between RenderGraph and DerenderGraph.
        /// </summary>
        protected bool _graphRendered;

        private IReferenceClock _ownClock;

        /// <summary>
        /// Serialises the reading and writing of device settings across all graphs.
        /// </summary>
        protected static readonly object _syncRoot = new object();

        private readonly Dictionary<IVideoEndpoint, IVideoRendererDS> _renderersByEndpoint = new Dictionary<IVideoEndpoint, IVideoRendererDS>();

        protected DSGraph(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler)
        {
            ComOwner = comOwner;
            WindowMessageHandler = windowMessageHandler;
            // The owners the graphs are given (custom dispatchers) also run the timers.
            TimerService = windowMessageHandler as ITimerService ?? comOwner as ITimerService;
            VideoRenderers = new List<IVideoRendererDS>();
        }

        #region Properties

        /// <summary>The thread COM calls of this graph and its renderers are marshalled to.</summary>
        protected ISynchronizeInvoke ComOwner { get; private set; }

        protected IWindowMessageHandler WindowMessageHandler { get; private set; }

        protected ITimerService TimerService { get; private set; }

        /// <summary>The filter graph manager; null while no graph is created.</summary>
        protected IGraphBuilder CGraphBuilder { get; private set; }

        protected ICaptureGraphBuilder2 CCaptureGraphBuilder2 { get; private set; }

        protected IMediaControl CMediaControl { get; private set; }

        protected IMediaEventEx CMediaEventEx { get; private set; }

        /// <summary>
        /// The renderers the graph renders into; lock the list while using it.
        /// </summary>
        protected List<IVideoRendererDS> VideoRenderers { get; private set; }

        /// <summary>
        /// The clock the graph runs on; set before the graph is created. Without one the graph keeps
        /// the clock the filter graph manager picks, unless CreateOwnClockIfNoClock is set.
        /// </summary>
        public IDirectshowClock Clock { get; set; }

        /// <summary>
        /// When no Clock is given, the graph makes its own system clock instead of leaving the choice
        /// to the filter graph manager.
        /// </summary>
        protected bool CreateOwnClockIfNoClock { get; set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The stream time origin of the last Run or RunAt, on the graph's clock.
        /// </summary>
        public TimeSpan StartTime { get; private set; }

        public GraphStateEnum GraphState
        {
            get
            {
                if (CMediaControl == null)
                    return GraphStateEnum.Null;
                FilterState state;
                var hr = CMediaControl.GetState(100, out state);
                if (hr < 0)
                    return GraphStateEnum.Null;
                switch (state)
                {
                    case FilterState.Running:
                        return GraphStateEnum.Running;
                    case FilterState.Paused:
                        return GraphStateEnum.Paused;
                    default:
                        return GraphStateEnum.Stopped;
                }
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

        #endregion

        #region Events

        public event Action<IGraph> GraphStarted = delegate { };
        public event Action<IGraph> GraphPaused = delegate { };
        public event Action<IGraph> GraphStopped = delegate { };
        public event Action<IGraph> GraphCreated = delegate { };
        public event Action<IGraph> GraphDestroying = delegate { };
        public event Action<IGraph> GraphComplete = delegate { };

        /// <summary>
        /// Raised after the graph has been rendered (and post-rendered).
        /// </summary>
        public event Action<IGraph> GraphRendered = delegate { };

        #endregion

        #region Graph control

        /// <summary>
        /// Renders the graph if needed and runs it; false when rendering failed or the graph refused.
        /// </summary>
        public virtual bool Run()
        {
            if (Running)
                return true;
            if (!RenderGraph())
                return false;
            var hr = CMediaControl.Run();
            DsError.ThrowExceptionForHR(hr);
            StartTime = GetClockTime();
            GraphStarted(this);
            return true;
        }

        /// <summary>
        /// Runs the graph with its stream time starting at the given reference time (100 ns ticks of
        /// the graph's clock). The graph is paused first, so the first frame is ready at that time.
        /// </summary>
        public virtual bool RunAt(long time)
        {
            if (Running)
                return true;
            if (!RenderGraph())
                return false;
            var mediaFilter = CGraphBuilder as IMediaFilter;
            if (mediaFilter == null)
                return Run();
            var hr = mediaFilter.Pause();
            if (hr < 0)
                return false;
            FilterState state;
            var tries = 0;
            do
            {
                hr = mediaFilter.GetState(100, out state);
            } while (hr != S_OK && hr != VFW_S_CANT_CUE && ++tries < 10);
            hr = mediaFilter.Run(time);
            if (hr < 0)
                return false;
            StartTime = TimeSpan.FromTicks(time);
            GraphStarted(this);
            return true;
        }

        public virtual bool Pause()
        {
            if (!RenderGraph())
                return false;
            var hr = CMediaControl.Pause();
            if (hr < 0)
                return false;
            GraphPaused(this);
            return true;
        }

        public virtual bool Stop()
        {
            if (CMediaControl == null)
                return false;
            var hr = CMediaControl.Stop();
            if (hr < 0)
                return false;
            GraphStopped(this);
            return true;
        }

        /// <summary>
        /// Drains the graph's event queue and hands each event to CustomHandleGraphEvent.
        /// </summary>
        public void HandleGraphEvents()
        {
            var mediaEvent = CMediaEventEx;
            if (mediaEvent == null)
                return;
            var events = new Queue<Tuple<EventCode, IntPtr, IntPtr>>();
            EventCode code;
            IntPtr param1, param2;
            while (mediaEvent.GetEvent(out code, out param1, out param2, 0) == S_OK)
            {
                events.Enqueue(Tuple.Create(code, param1, param2));
            }
            while (events.Count > 0)
            {
                var ev = events.Dequeue();
                try
                {
                    CustomHandleGraphEvent(ev.Item1, ev.Item2, ev.Item3);
                }
                finally
                {
                    mediaEvent.FreeEventParams(ev.Item1, ev.Item2, ev.Item3);
                }
            }
        }

        private void HandleGraphEventMessage(Message message)
        {
            HandleGraphEvents();
        }

        private TimeSpan GetClockTime()
        {
            var mediaFilter = CGraphBuilder as IMediaFilter;
            IReferenceClock clock;
            if (mediaFilter == null || mediaFilter.GetSyncSource(out clock) != S_OK || clock == null)
                return TimeSpan.Zero;
            long time;
            return clock.GetTime(out time) >= 0 ? TimeSpan.FromTicks(time) : TimeSpan.Zero;
        }

        #endregion

        #region Graph life cycle

        /// <summary>
        /// Creates the filter graph manager and the capture graph builder, sets the clock, hooks up
        /// graph events and lets the derived graph create its filters.
        /// </summary>
        protected void CreateGraph()
        {
            if (_graphCreated)
                return;
            CGraphBuilder = (IGraphBuilder)new FilterGraph();
            CCaptureGraphBuilder2 = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            var hr = CCaptureGraphBuilder2.SetFiltergraph(CGraphBuilder);
            DsError.ThrowExceptionForHR(hr);
            CMediaControl = CGraphBuilder as IMediaControl;
            CMediaEventEx = CGraphBuilder as IMediaEventEx;
            if (CMediaEventEx != null && WindowMessageHandler != null)
            {
                hr = CMediaEventEx.SetNotifyWindow(WindowMessageHandler.WindowHandle, GraphEventMessage, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);
                WindowMessageHandler.AddWindowMessageFilterCallback(GraphEventMessage, HandleGraphEventMessage);
            }
            SetGraphClock();
            _graphCreated = true;
            CustomGraphCreation();
            GraphCreated(this);
        }

        private void SetGraphClock()
        {
            var mediaFilter = CGraphBuilder as IMediaFilter;
            if (mediaFilter == null)
                return;
            IReferenceClock clock = null;
            if (Clock != null)
            {
                clock = Clock.GetClock();
            }
            else if (CreateOwnClockIfNoClock)
            {
                _ownClock = (IReferenceClock)new SystemClock();
                clock = _ownClock;
            }
            if (clock != null)
            {
                var hr = mediaFilter.SetSyncSource(clock);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Creates the graph if needed and renders it once; false (logged) when rendering failed, in
        /// which case whatever was rendered is taken down again.
        /// </summary>
        protected bool RenderGraph()
        {
            CreateGraph();
            if (_graphRendered)
                return true;
            try
            {
                CustomGraphRendering();
                _graphRendered = true;
                CustomGraphPostRendering();
            }
            catch (Exception ex)
            {
                Log.Video.Error("DSGraph.RenderGraph failed: " + ex);
                _graphRendered = true;
                DerenderGraph();
                return false;
            }
            GraphRendered(this);
            return true;
        }

        /// <summary>
        /// Stops the graph and takes every filter out of it; the filters stay created, so the graph
        /// can be rendered again.
        /// </summary>
        protected void DerenderGraph()
        {
            if (!_graphRendered)
                return;
            Stop();
            try
            {
                CustomGraphDerendering();
            }
            finally
            {
                lock (VideoRenderers)
                {
                    foreach (var renderer in VideoRenderers)
                    {
                        renderer.Disconnect();
                        renderer.Remove(CGraphBuilder);
                    }
                }
                RemoveAllFilters();
                _graphRendered = false;
            }
        }

        private void RemoveAllFilters()
        {
            IEnumFilters enumFilters;
            if (CGraphBuilder == null || CGraphBuilder.EnumFilters(out enumFilters) != S_OK || enumFilters == null)
                return;
            var filters = new List<IBaseFilter>();
            var fetched = new IBaseFilter[1];
            while (enumFilters.Next(1, fetched, IntPtr.Zero) == S_OK)
            {
                filters.Add(fetched[0]);
            }
            ComUtils.ReleaseComObject(ref enumFilters);
            foreach (var filter in filters)
            {
                CGraphBuilder.RemoveFilter(filter);
            }
        }

        /// <summary>
        /// Derenders the graph, lets the derived graph release its filters and releases the graph
        /// objects; a later Run builds everything again.
        /// </summary>
        protected void DestroyGraph()
        {
            if (!_graphCreated)
                return;
            GraphDestroying(this);
            try
            {
                DerenderGraph();
            }
            finally
            {
                CustomGraphDestruction();
                if (CMediaEventEx != null && WindowMessageHandler != null)
                {
                    CMediaEventEx.SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);
                    WindowMessageHandler.RemoveWindowMessageFilterCallback(GraphEventMessage, HandleGraphEventMessage);
                }
                CMediaEventEx = null;
                CMediaControl = null;
                var captureGraphBuilder = CCaptureGraphBuilder2;
                ComUtils.ReleaseComObject(ref captureGraphBuilder);
                CCaptureGraphBuilder2 = null;
                var graphBuilder = CGraphBuilder;
                ComUtils.ReleaseComObject(ref graphBuilder);
                CGraphBuilder = null;
                ComUtils.ReleaseComObject(ref _ownClock);
                _graphCreated = false;
            }
        }

        #endregion

        #region Steps for derived graphs

        /// <summary>Creates the graph's filters (not yet added to the graph).</summary>
        protected virtual void CustomGraphCreation()
        {
        }

        /// <summary>Adds the filters to the graph and connects them.</summary>
        protected virtual void CustomGraphRendering()
        {
        }

        /// <summary>Reads what rendering produced (connected media types, ...).</summary>
        protected virtual void CustomGraphPostRendering()
        {
        }

        /// <summary>Undoes what rendering set up besides the filters in the graph.</summary>
        protected virtual void CustomGraphDerendering()
        {
        }

        /// <summary>Releases the filters CustomGraphCreation created.</summary>
        protected virtual void CustomGraphDestruction()
        {
        }

        /// <summary>
        /// Handles one graph event; the base raises GraphComplete on EC_COMPLETE.
        /// </summary>
        protected virtual void CustomHandleGraphEvent(EventCode ec, IntPtr param1, IntPtr param2)
        {
            if (ec == EventCode.Complete)
                GraphComplete(this);
        }

        /// <summary>Releases what the derived graph holds beyond the graph's own life cycle.</summary>
        protected virtual void CustomDispose()
        {
        }

        #endregion

        #region Video windows

        /// <summary>
        /// Adds a renderer for the endpoint's element; the graph is taken down, so the next Run or
        /// Pause renders it with the new renderer. An endpoint that is already shown is ignored.
        /// </summary>
        public void AddVideoWindow(IVideoEndpoint videoEndpoint, ImageProcessingTransforms imageSettingsTransforms)
        {
            if (videoEndpoint == null)
                throw new ArgumentNullException("videoEndpoint");
            lock (VideoRenderers)
            {
                if (_renderersByEndpoint.ContainsKey(videoEndpoint))
                    return;
            }
            var wasRunning = Running;
            DestroyGraph();
            var renderer = CreateVideoRenderer(videoEndpoint.VideoElement, imageSettingsTransforms);
            lock (VideoRenderers)
            {
                VideoRenderers.Add(renderer);
                _renderersByEndpoint.Add(videoEndpoint, renderer);
            }
            if (wasRunning)
                Run();
        }

        /// <summary>
        /// Picks the renderer that draws into the kind of element given.
        /// </summary>
        private IVideoRendererDS CreateVideoRenderer(IVideoElement element, ImageProcessingTransforms imageSettingsTransforms)
        {
            if (element is IVideoElementD3D)
                return new DSVideoRendererD3DSurface(ComOwner, (IVideoElementD3D)element, this);
            if (element is IVideoElementHwnd)
                return new DSVideoRendererHwndVMR9(ComOwner, (IVideoElementHwnd)element, this);
            if (element is IVideoElementRawBitmapPtr)
                return new DSVideoRendererSampleGrabberCustom(ComOwner, (IVideoElementRawBitmapPtr)element, this, imageSettingsTransforms);
            throw new ArgumentException("DSGraph: no DirectShow renderer for video element " + (element == null ? "null" : element.GetType().Name));
        }

        /// <summary>
        /// Takes the endpoint's renderer out and renders the graph again without it; the graph keeps
        /// running if it was.
        /// </summary>
        public void RemoveVideoWindow(IVideoEndpoint videoEndpoint)
        {
            IVideoRendererDS renderer;
            lock (VideoRenderers)
            {
                if (videoEndpoint == null || !_renderersByEndpoint.TryGetValue(videoEndpoint, out renderer))
                    return;
            }
            var wasRunning = Running;
            DestroyGraph();
            lock (VideoRenderers)
            {
                VideoRenderers.Remove(renderer);
                _renderersByEndpoint.Remove(videoEndpoint);
            }
            renderer.Dispose();
            if (wasRunning)
                Run();
        }

        public void RemoveAllVideoWindows()
        {
            List<IVideoEndpoint> endpoints;
            lock (VideoRenderers)
            {
                endpoints = _renderersByEndpoint.Keys.ToList();
            }
            foreach (var endpoint in endpoints)
            {
                RemoveVideoWindow(endpoint);
            }
        }

        /// <summary>Clears what every renderer shows, without taking it out of the graph.</summary>
        public void ResetAllVideoWindows()
        {
            lock (VideoRenderers)
            {
                foreach (var renderer in VideoRenderers)
                {
                    renderer.Reset();
                }
            }
        }

        public VideoEndpointStatistics GetVideoEndpointStatistics(IVideoEndpoint element)
        {
            IVideoRendererDS renderer;
            lock (VideoRenderers)
            {
                if (element == null || !_renderersByEndpoint.TryGetValue(element, out renderer))
                    return new VideoEndpointStatistics();
            }
            return renderer.GetRenderingStats();
        }

        /// <summary>
        /// Rendering statistics of the i-th renderer (in the order added); empty when there is none.
        /// </summary>
        public VideoEndpointStatistics GetVideoEndpointStatistics(int i)
        {
            lock (VideoRenderers)
            {
                if (i < 0 || i >= VideoRenderers.Count)
                    return new VideoEndpointStatistics();
                return VideoRenderers[i].GetRenderingStats();
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (IsDisposed)
                return;
            try
            {
                DestroyGraph();
            }
            catch (Exception ex)
            {
                Log.Video.Error("DSGraph.Dispose: failed to destroy the graph: " + ex);
            }
            lock (VideoRenderers)
            {
                foreach (var renderer in VideoRenderers)
                {
                    renderer.Dispose();
                }
                VideoRenderers.Clear();
                _renderersByEndpoint.Clear();
            }
            CustomDispose();
            IsDisposed = true;
        }

        #endregion
    }
}
