/*
 * Builds a DirectShow video renderer that sends decoded video into Direct3D surfaces for a D3D
 * video element, not into a window. Create adds a VMR-9 filter in renderless mode with a custom
 * surface allocator. Connect renders the source's video stream into that filter and remembers the
 * source filter. The allocator's surface and frame events pass through the CustomAllocator
 * handlers, which re-read the media type from the source and then give the element a new back
 * buffer or a frame update. A single allocator field is held: registering another, Destroy and
 * Dispose release the previous one, and graph-changing calls lock on the graph object.
 */
using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    using System.ComponentModel;
    using TelnoRen.Video.Interfaces;
    using DirectShowLib;
    using WPFMediaKit.DirectShow.MediaPlayers;
    using TelnoRen.Video.DirectShow.VideoAllocators;
    using TelnoRen.Video.DirectShow.VideoAllocators.VMR;
    using TelnoRen.Utilities;
    using TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter;
    using EnhancedVideoRenderer = WPFMediaKit.DirectShow.MediaPlayers.EnhancedVideoRenderer;
    using ICustomAllocator = TelnoRen.Video.DirectShow.VideoAllocators.ICustomAllocator;
    using MediaType = DirectShowLib.MediaType;
    using MediaFoundation;
    using MediaFoundation.EVR;

    public sealed class DSVideoRendererD3DSurface : DSVideoRendererBase, IVideoRendererDS, IVideoRendererDeinterlace
    {
        #region Private Data

        /// <summary>
        /// Typed as object because it may hold either of two unrelated ICustomAllocator interfaces;
        /// FreeCustomAllocator tests the runtime type to unhook the matching events.
        /// </summary>
        private object _customAllocator;
        /// <summary>
        /// Set by Connect and cleared by Disconnect; the allocator handlers pass it to
        /// GetMediaType, so a surface or frame event after Disconnect passes null.
        /// </summary>
        private IBaseFilter _sourceFilter;
        /// <summary>
        /// Cookie given to AdviseSurfaceAllocator; the unchecked cast is needed because the hex
        /// literal exceeds int.MaxValue.
        /// </summary>
        private readonly IntPtr _userId = new IntPtr(unchecked((int)0xDEADBEEF)); // for VMR-9 surface allocator

        #endregion

        #region Interop methods
        /// <summary>
        /// Returns the desktop window handle, which the EVR creation methods hand to
        /// SetVideoWindow.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetDesktopWindow();

        #endregion

        public DSVideoRendererD3DSurface(ISynchronizeInvoke owner, IVideoElementD3D element, IGraphVideo dsGraph)
            : base(owner, element, dsGraph)
        {
            // Every newly built graph raises DoUpdateInfo so video info is read again.
            Graph.GraphCreated += sender => DoUpdateInfo = true;
        }

        private IVideoElementD3D VideoElement
        {
            get { return (IVideoElementD3D)base.VideoElement; }
        }

        /// <summary>
        /// The allocator is freed first so its events are unhooked, then the base tears down, and
        /// last the element's back buffer is cleared so it keeps no pointer to a released surface.
        /// </summary>
        public sealed override void Destroy()
        {
            FreeCustomAllocator();

            base.Destroy();

            VideoElement.SetBackBuffer(IntPtr.Zero, null);
        }

        /// <summary>
        /// The base disposes first, then Dispose(true) frees the allocator; the IsDisposed guard
        /// makes repeated calls do nothing more.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    FreeResources();
                }

                IsDisposed = true;
            }
        }

        void FreeResources()
        {
            FreeCustomAllocator();
        }

        public sealed override void Disconnect()
        {
            // Runs under the graph lock, like Add and Create. The back buffer is cleared before
            // the base disconnects. The allocator is kept, so a later Connect reuses the same
            // filter and allocator.
            lock (Graph)
            {
                VideoElement.SetBackBuffer(IntPtr.Zero, null);
                base.Disconnect();
                _sourceFilter = null;
            }
        }

        public VideoInterlacedMode InterlacedMode { get; set; }

        /// <summary>
        /// Always reports true and ignores assignment; CanDeinterlace likewise always returns true.
        /// </summary>
        public bool Deinterlace { get { return true; } set { } }

        public bool CanDeinterlace { get { return true; } }

        #region Custom allocator

        /// <summary>
        /// Frees any previous allocator even when the argument is null, so passing null just clears
        /// registration. The surface event here uses Action&lt;object, IntPtr, object&gt;, bound to
        /// the three-argument handler that forwards a lock object.
        /// </summary>
        private void RegisterCustomAllocator(ICustomAllocator allocator)
        {
            FreeCustomAllocator();

            if (allocator == null)
                return;

            _customAllocator = allocator;
            allocator.NewAllocatorFrame += CustomAllocatorNewAllocatorFrame;
            allocator.NewAllocatorSurface += new Action<object, IntPtr, object>(CustomAllocatorNewAllocatorSurface);
        }

        /// <summary>
        /// Overload for the WPFMediaKit allocator interface; its surface event uses
        /// NewAllocatorSurfaceDelegate, and the compiler picks the handler overload matching that
        /// delegate's signature.
        /// </summary>
        private void RegisterCustomAllocator(WPFMediaKit.DirectShow.MediaPlayers.ICustomAllocator allocator)
        {
            FreeCustomAllocator();

            if (allocator == null)
                return;

            _customAllocator = allocator;
            allocator.NewAllocatorFrame += CustomAllocatorNewAllocatorFrame;
            allocator.NewAllocatorSurface += new NewAllocatorSurfaceDelegate(CustomAllocatorNewAllocatorSurface);

        }

        /// <summary>
        /// A non-zero pointer means a new surface, so the media type is read again before it is
        /// handed on; a zero pointer skips that and reaches the element as an empty back buffer.
        /// The lock object is forwarded unchanged.
        /// </summary>
        void CustomAllocatorNewAllocatorSurface(object sender, IntPtr pSurface, object lockObj)
        {
            if (pSurface != IntPtr.Zero)
                GetMediaType(_sourceFilter);

            InvokeNewAllocatorSurface(pSurface, lockObj);
        }

        void CustomAllocatorNewAllocatorSurface(object sender, IntPtr pSurface)
        {
            if (pSurface != IntPtr.Zero)
                GetMediaType(_sourceFilter);

            InvokeNewAllocatorSurface(pSurface);
        }

        /// <summary>
        /// Each frame re-reads the media type before asking the element to redraw.
        /// </summary>
        void CustomAllocatorNewAllocatorFrame()
        {
            GetMediaType(_sourceFilter);
            InvokeNewAllocatorFrame();
        }

        void InvokeNewAllocatorFrame()
        {
            VideoElement.UpdateFrame();
        }

        /// <summary>
        /// Raising DoUpdateInfo makes the new surface's size and format get read again.
        /// </summary>
        void InvokeNewAllocatorSurface(IntPtr pSurface, object lockObj)
        {
            DoUpdateInfo = true;
            VideoElement.SetBackBuffer(pSurface, lockObj);
        }

        void InvokeNewAllocatorSurface(IntPtr pSurface)
        {
            DoUpdateInfo = true;
            VideoElement.SetBackBuffer(pSurface, null);
        }

        /// <summary>
        /// Returns at once when nothing is registered, so repeated calls are harmless. Each branch
        /// disposes the allocator and then unsubscribes; removing via a new delegate instance works
        /// because delegate equality compares target and method.
        /// </summary>
        void FreeCustomAllocator()
        {
            if (_customAllocator == null)
                return;

            if (_customAllocator is WPFMediaKit.DirectShow.MediaPlayers.ICustomAllocator)
            {
                var allocator = (WPFMediaKit.DirectShow.MediaPlayers.ICustomAllocator)_customAllocator;
                allocator.Dispose();
                allocator.NewAllocatorFrame -= CustomAllocatorNewAllocatorFrame;
                allocator.NewAllocatorSurface -= new NewAllocatorSurfaceDelegate(CustomAllocatorNewAllocatorSurface);
            }
            else
            if (_customAllocator is ICustomAllocator)
            {
                var allocator = (ICustomAllocator)_customAllocator;
                allocator.Dispose();
                allocator.NewAllocatorFrame -= CustomAllocatorNewAllocatorFrame;
                allocator.NewAllocatorSurface -= new Action<object, IntPtr, object>(CustomAllocatorNewAllocatorSurface);
            }

            // Only a runtime-callable wrapper is released here; a purely managed allocator skips
            // this step.
            if (Marshal.IsComObject(_customAllocator))
            {
                Marshal.ReleaseComObject(_customAllocator);
            }

            // Clearing the field makes the next call a no-op.
            _customAllocator = null;
        }

        #endregion

        public override void Add(IGraphBuilder graphBuilder)
        {
            lock (Graph)
            {
                base.Add(graphBuilder);
            }
        }
        /// <summary>
        /// Idempotent through Created. A VMR-9 filter with one stream is built only when the
        /// renderer is neither in the graph nor holding a filter; Created is set in either case.
        /// </summary>
        public override void Create(IGraphBuilder graphBuilder)
        {
            lock (Graph)
            {
                if (Created)
                    return;

                if (!InGraph && VideoFilter == null)
                {
                    VideoFilter = CreateVideoRenderer(WPFMediaKit.DirectShow.MediaPlayers.VideoRendererType.VideoMixingRenderer9, graphBuilder, 1);
                }

                Created = true;
            }
        }

        #region Video renderer creation

        /// <summary>
        /// Chooses the construction path; any renderer type other than VMR-9 or EVR throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        IBaseFilter CreateVideoRenderer(VideoRendererType rendererType, IGraphBuilder graph, int streamCount)
        {
            IBaseFilter filter;
            switch (rendererType)
            {
                case VideoRendererType.VideoMixingRenderer9:
                    filter = CreateVideoMixingRenderer9(graph, streamCount);
                    break;
                case VideoRendererType.EnhancedVideoRenderer:
                    filter = CreateEnhancedVideoRenderer(graph, streamCount);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("rendererType");
            }

            return filter;
        }

        #endregion

        #region EVR

        /// <summary>
        /// Adds an EVR filter to the graph, initialises it with an EVRCustomPresenter, asks for
        /// three buffers when the presenter supports the settings interface, points it at the
        /// desktop window, sets the stream count and then registers the presenter as the allocator.
        /// </summary>
        IBaseFilter CreateEnhancedVideoRenderer(IGraphBuilder graph, int streamCount)
        {
            EVRCustomPresenter presenter;
            IBaseFilter baseFilter;

            // The lock is static, so EVR setup is serialised across all instances of this
            // renderer.
            lock (m_videoRendererInitLock)
            {
                var rendererFilter = new EnhancedVideoRenderer();
                baseFilter = rendererFilter as IBaseFilter;

                int hr = graph.AddFilter(baseFilter, string.Format("Renderer: {0}", VideoRendererType.EnhancedVideoRenderer));
                DsError.ThrowExceptionForHR(hr);

                IMFVideoRenderer mfVidRend = baseFilter as IMFVideoRenderer;
                if (mfVidRend == null) throw new Exception("Could not QueryInterface for the IMFVideoRenderer");

                presenter = new EVRCustomPresenter();
                mfVidRend.InitializeRenderer(null, (IMFVideoPresenter)presenter);

                WPFMediaKit.MediaFoundation.IEVRPresenterSettings evrPresenterSettings = presenter as WPFMediaKit.MediaFoundation.IEVRPresenterSettings;
                if (evrPresenterSettings != null)
                {
                    evrPresenterSettings.SetBufferCount(3);
                }

                // Use the current desktop window
                var desktopWindow = GetDesktopWindow();

                // Set the video window
                var videoDisplayControl = presenter as IMFVideoDisplayControl;
                if (videoDisplayControl == null) throw new Exception("Could not QueryInterface the IMFVideoDisplayControl");

                videoDisplayControl.SetVideoWindow(desktopWindow);

                // We can specify the number of input streams here
                IEVRFilterConfig evrFilterConfig = baseFilter as IEVRFilterConfig;
                if (evrFilterConfig != null)
                {
                    evrFilterConfig.SetNumberOfStreams(streamCount);
                }
            }

            // Done outside the lock; the cast throws InvalidCastException if the presenter lacks
            // ICustomAllocator.
            RegisterCustomAllocator((ICustomAllocator)presenter);

            return baseFilter;
        }

        /// <summary>
        /// Same steps as CreateEnhancedVideoRenderer but with the WPFMediaKit native presenter.
        /// Here each HRESULT is checked, and a missing settings interface throws instead of being
        /// skipped.
        /// </summary>
        IBaseFilter CreateWPFMediaKitEnhancedVideoRenderer(IGraphBuilder graph, int streamCount)
        {
            WPFMediaKit.MediaFoundation.EvrPresenter presenter;
            IBaseFilter baseFilter;

            lock (m_videoRendererInitLock)
            {
                // Create the EVR IBaseFilter & add it to the graph
                var rendererFilter = new EnhancedVideoRenderer();
                baseFilter = rendererFilter as IBaseFilter;

                int hr = graph.AddFilter(baseFilter, string.Format("Renderer: {0}", VideoRendererType.EnhancedVideoRenderer));
                DsError.ThrowExceptionForHR(hr);

                IMFVideoRenderer mfVidRend = baseFilter as IMFVideoRenderer;
                if (mfVidRend == null) throw new Exception("Could not QueryInterface for the IMFVideoRenderer");

                // Loads the presenter DLL matching the process bitness; this must happen before
                // EvrPresenter.CreateNew.
                NativeLibLoader.LoadFromStandardPath(NativeLibLoader.Is64 ? "EVRPresenter64.dll" : "EVRPresenter32.dll");

                presenter = WPFMediaKit.MediaFoundation.EvrPresenter.CreateNew();

                hr = mfVidRend.InitializeRenderer(null, presenter.VideoPresenter);
                DsError.ThrowExceptionForHR(hr);

                WPFMediaKit.MediaFoundation.IEVRPresenterSettings evrPresenterSettings = presenter.VideoPresenter as WPFMediaKit.MediaFoundation.IEVRPresenterSettings;
                if (evrPresenterSettings == null) throw new Exception("Could not QueryInterface for the IEVRPresenterSettings");
                
                evrPresenterSettings.SetBufferCount(3);
                
                // Use the current desktop window
                var desktopWindow = GetDesktopWindow();

                // Set the video window
                var videoDisplayControl = presenter.VideoPresenter as IMFVideoDisplayControl;
                if (videoDisplayControl == null) throw new Exception("Could not QueryInterface the IMFVideoDisplayControl");

                hr = videoDisplayControl.SetVideoWindow(desktopWindow);
                DsError.ThrowExceptionForHR(hr);

                // We can specify the number of input streams here
                IEVRFilterConfig evrFilterConfig = baseFilter as IEVRFilterConfig;
                if (evrFilterConfig != null)
                {
                    evrFilterConfig.SetNumberOfStreams(streamCount);
                }
            }

            RegisterCustomAllocator((WPFMediaKit.DirectShow.MediaPlayers.ICustomAllocator)presenter);

            return baseFilter;
        }

        /// <summary>
        /// Follows the same sequence as CreateEnhancedVideoRenderer with an EVRCustomPresenter,
        /// registering it under the project's ICustomAllocator interface.
        /// </summary>
        IBaseFilter CreateCustomEnhancedVideoRenderer(IGraphBuilder graph, int streamCount)
        {
            EVRCustomPresenter presenter;
            IBaseFilter baseFilter;

            lock (m_videoRendererInitLock)
            {
                var rendererFilter = new EnhancedVideoRenderer();
                baseFilter = rendererFilter as IBaseFilter;

                int hr = graph.AddFilter(baseFilter, string.Format("Renderer: {0}", VideoRendererType.EnhancedVideoRenderer));
                DsError.ThrowExceptionForHR(hr);

                IMFVideoRenderer mfVidRend = baseFilter as IMFVideoRenderer;
                if (mfVidRend == null) throw new Exception("Could not QueryInterface for the IMFVideoRenderer");

                presenter = new EVRCustomPresenter();
                mfVidRend.InitializeRenderer(null, (IMFVideoPresenter)presenter);

                WPFMediaKit.MediaFoundation.IEVRPresenterSettings evrPresenterSettings = presenter as WPFMediaKit.MediaFoundation.IEVRPresenterSettings;
                if (evrPresenterSettings != null)
                {
                    evrPresenterSettings.SetBufferCount(3);
                }

                // Use the current desktop window
                var desktopWindow = GetDesktopWindow();

                // Set the video window
                var videoDisplayControl = presenter as IMFVideoDisplayControl;
                if (videoDisplayControl == null) throw new Exception("Could not QueryInterface the IMFVideoDisplayControl");

                videoDisplayControl.SetVideoWindow(desktopWindow);

                // We can specify the number of input streams here
                IEVRFilterConfig evrFilterConfig = baseFilter as IEVRFilterConfig;
                if (evrFilterConfig != null)
                {
                    evrFilterConfig.SetNumberOfStreams(streamCount);
                }
            }

            RegisterCustomAllocator((ICustomAllocator)presenter);

            return baseFilter;
        }

        #endregion

        #region VMR-9

        /// <summary>
        /// Configures VMR-9 before it joins the graph. It sets the stream count, then renderless
        /// mode, then links the filter and a Vmr9Allocator both ways, registers the allocator for
        /// its events, and adds the filter last. Any failing HRESULT throws.
        /// </summary>
        IBaseFilter CreateVideoMixingRenderer9(IGraphBuilder graph, int streamCount)
        {
            IBaseFilter filter = (IBaseFilter)new VideoMixingRenderer9();

            IVMRFilterConfig9 config9 = filter as IVMRFilterConfig9;

            if (config9 == null)
                throw new Exception("Could not query filter configuration.");

            int hr = config9.SetNumberOfStreams(streamCount);
            DsError.ThrowExceptionForHR(hr);

            // renderless mode required for custom allocators
            hr = config9.SetRenderingMode(VMR9Mode.Renderless);
            DsError.ThrowExceptionForHR(hr);

            IVMRSurfaceAllocatorNotify9 notify = filter as IVMRSurfaceAllocatorNotify9;

            if (notify == null)
                throw new Exception("Could not query the VMR surface allocator.");

            Vmr9Allocator allocator = new Vmr9Allocator();

            // The filter learns of the allocator here, and the next call gives the allocator the
            // filter's notify interface; both links are needed before surfaces can be allocated.
            hr = notify.AdviseSurfaceAllocator(_userId, allocator);
            DsError.ThrowExceptionForHR(hr);

            hr = allocator.AdviseNotify(notify);
            DsError.ThrowExceptionForHR(hr);

            RegisterCustomAllocator(allocator);

            hr = graph.AddFilter(filter, string.Format("Renderer: {0}", VideoRendererType.VideoMixingRenderer9));
            DsError.ThrowExceptionForHR(hr);

            return filter;
        }

        #endregion

        #region IVideoRendererDS Members

        /// <summary>
        /// Does nothing once connected. The source is stored before RenderStream so allocator
        /// events raised while connecting can read its media type; RenderStream inserts any
        /// intermediate filters between source and renderer.
        /// </summary>
        public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, int i)
        {
            if (Connected)
                return;

            _sourceFilter = filter;
            int hr = captureGraphBuilder2.RenderStream(null, MediaType.Video, filter, null, VideoFilter);
            DsError.ThrowExceptionForHR(hr);

            Connected = true;

            DoUpdateInfo = true;
        }

        /// <summary>
        /// This renderer needs no reset work.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Shared by every instance, so EVR initialisation never runs concurrently.
        /// </summary>
        private static readonly object m_videoRendererInitLock = new object();

        #endregion

    }
}
