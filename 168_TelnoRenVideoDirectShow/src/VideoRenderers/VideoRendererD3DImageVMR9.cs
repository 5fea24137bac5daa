/*
 * Renders video into a WPF D3DImage element through a VMR-9 filter in renderless mode. Create
 * builds the VMR once, configured for a single stream, and pairs it with a Vmr9Allocator made for
 * the element's window handle. The allocator's new-surface and new-frame events are forwarded to
 * the element. Connect renders from the given upstream filter into the VMR and subscribes to the
 * element's change events. Release and Dispose unhook and dispose the allocator, and Release also
 * hands the element a zero surface pointer.
 */
using System;
using System.Windows.Interop;
using DirectShowLib;
using TelnoRen.Video.DirectShow.GraphClasses;
using System.ComponentModel;
using WPFMediaKit.DirectShow.Controls;
namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    using Interfaces;
    using WPFMediaKit.DirectShow.Interop;
    using WPFMediaKit.DirectShow.MediaPlayers;

    public class VideoRendererD3DImageVMR9 : VideoRendererBase
    {
        public IVMRWindowlessControl9 _videoWindow;
        protected DSGraph _dsGraph = null;
        /// <summary>
        /// Fixed cookie passed to AdviseSurfaceAllocator to identify this allocator to the VMR.
        /// </summary>
        readonly IntPtr _userId = new IntPtr(unchecked((int)0xDEADBEEF));
        private readonly IntPtr _parentHwnd;
        private bool _disposed;
        private ICustomAllocator _customAllocator;

        /// <summary>
        /// Hides the base property with the D3DImage element type; the getter returns null if the
        /// stored element is of another type.
        /// </summary>
        public new GUI.WPF.VideoElementD3DImage VideoElement
        {
            get { return base.VideoElement as GUI.WPF.VideoElementD3DImage; }
            set
            {
                // Stores the element in the base renderer.
                base.VideoElement = value;
            }
        }

        public VideoRendererD3DImageVMR9(ISynchronizeInvoke owner, IVideoElementD3D element, 
                                          IGraph dsGraph)
            : base(owner, element) 
        {
            // Null when the graph passed in is not a DSGraph.
            _dsGraph = dsGraph as DSGraph;
            // The allocator built in createVideoMixingRenderer9 is created for this window handle.
            _parentHwnd = element.WindowHandle;

        }

        public override void Release()
        {
            base.Release();
            // After the base releases the filter, the element is handed IntPtr.Zero as its
            // surface, and then the allocator is unhooked and disposed.
            VideoElement.NewSurface(IntPtr.Zero);
            FreeCustomAllocator();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path frees anything and marks the object disposed, so a call with
        /// false changes nothing; repeated calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                FreeResources();

                _disposed = true;
            }
        }

        protected virtual void FreeResources()
        {
            FreeCustomAllocator();
        }

        private IBaseFilter createVideoMixingRenderer9()
        {
            IBaseFilter videoMixingRenderer9 = new VideoMixingRenderer9() as IBaseFilter;

            IVMRFilterConfig9 filterConfig = videoMixingRenderer9 as IVMRFilterConfig9;

            if (filterConfig == null)
            {
                throw new Exception("Could not query filter configuration.");
            }

            // Renderless mode leaves presentation to the custom allocator advised below; each
            // configuration call throws on a failing HRESULT.
            int hr = filterConfig.SetRenderingMode(VMR9Mode.Renderless);
            DsError.ThrowExceptionForHR(hr);

            hr = filterConfig.SetNumberOfStreams(1);
            DsError.ThrowExceptionForHR(hr);

            IVMRSurfaceAllocatorNotify9 vmrSurfAllocNotify = videoMixingRenderer9 as IVMRSurfaceAllocatorNotify9;

            if (vmrSurfAllocNotify == null)
            {
                throw new Exception("Could not query the VMR _surface allocator.");
            }

            var customAllocator = new Vmr9Allocator(_parentHwnd);

            // The advise is two-way: the VMR learns of the allocator under _userId, and the
            // allocator gets the VMR's notify interface. Both links are needed before the VMR can
            // obtain surfaces from it.
            hr = vmrSurfAllocNotify.AdviseSurfaceAllocator(_userId, customAllocator);
            DsError.ThrowExceptionForHR(hr);

            hr = customAllocator.AdviseNotify(vmrSurfAllocNotify);
            DsError.ThrowExceptionForHR(hr);

            // The allocator is registered only after both advises succeed, so a failure throws
            // before any event handlers are attached.
            RegisterCustomAllocator(customAllocator);

            return videoMixingRenderer9;
        }

        protected void RegisterCustomAllocator(WPFMediaKit.DirectShow.MediaPlayers.ICustomAllocator allocator)
        {
            // Any previous allocator is unhooked and disposed first, so at most one allocator's
            // events reach the element; a null argument leaves none registered.
            FreeCustomAllocator();

            if (allocator == null)
            {
                return;
            }

            _customAllocator = allocator;
            _customAllocator.NewAllocatorFrame += customAllocator_NewAllocatorFrame;
            _customAllocator.NewAllocatorSurface += customAllocator_NewAllocatorSurface;
        }

        void customAllocator_NewAllocatorFrame()
        {
            InvokeNewAllocatorFrame();
        }

        protected void InvokeNewAllocatorFrame()
        {
            VideoElement.NewFrame();
        }

        void customAllocator_NewAllocatorSurface(object sender, IntPtr pSurface)
        {
            InvokeNewAllocatorSurface(pSurface);
        }

        protected void InvokeNewAllocatorSurface(IntPtr pSurface)
        {
            VideoElement.NewSurface(pSurface);
        }

        protected void FreeCustomAllocator()
        {
            if (_customAllocator == null)
            {
                return;
            }

            // The handlers are removed before Dispose, so the disposed allocator no longer calls
            // into this renderer.
            _customAllocator.NewAllocatorFrame -= customAllocator_NewAllocatorFrame;
            _customAllocator.NewAllocatorSurface -= customAllocator_NewAllocatorSurface;

            _customAllocator.Dispose();
            _customAllocator = null;
        }

        public override void Create()
        {
            // The VMR is built only once; later calls keep the existing filter until Release
            // clears it.
            if (_videoFilter == null)
            {
                _videoFilter = createVideoMixingRenderer9();
            }
        }

        public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter)
        {
            // Connected guards against rendering twice. After connecting, the element's change
            // events are routed to hWindow_event, and one SetSizePosition event is sent straight
            // away.
            if (Connected == false)
            {
                int hr = captureGraphBuilder2.RenderStream(null, null, filter, null, _videoFilter);
                DsError.ThrowExceptionForHR(hr);
                Connected = true;
                VideoElement.VideoElementChange += hWindow_event;
                hWindow_event(VideoRendererEvent.SetSizePosition, null);
            }
        }

        public override void Reset()
        {
        }
    }
}
