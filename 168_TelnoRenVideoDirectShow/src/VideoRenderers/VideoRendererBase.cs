/*
 * Abstract base for renderer wrappers that each own one DirectShow renderer filter and track
 * whether it is in a graph and connected. Subclasses build the filter in Create and connect it in
 * Connect. Add inserts the filter into a graph only once, Disconnect breaks its pins, Remove takes
 * it out and clears InGraph, and Release frees the COM object. Cleanup only drops the window
 * reference and the connected flag, without releasing the filter.
 */
using System.Runtime.InteropServices;

using DirectShowLib;
using DirectShowLib.Utils;

using System.ComponentModel;
using WPFMediaKit.DirectShow.Controls;
namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    using Interfaces;
    public abstract class VideoRendererBase : IVideoRenderer
    {
        protected IBaseFilter _videoFilter = null;

        // Teh real window
        protected IVideoWindow r = null;

        protected ISynchronizeInvoke comOwner = null;

        protected bool isFullScreen = false;

        public IVideoElement VideoElement { get; protected set; }
        public IBaseFilter VideoFilter { get; private set; }

        protected VideoRendererBase(ISynchronizeInvoke owner, IVideoElement element)
                                                                                    
        {
            this.comOwner = owner;
            this.VideoElement = element;

            this.isFullScreen = false;

            this.r = null;

            this._videoFilter = null;

        }
        /// <summary>
        /// Does nothing here; subclasses override it to react to renderer events, and Repaint
        /// routes through it with RepaintRequest.
        /// </summary>
        public virtual void hWindow_event(VideoRendererEvent eventType, object arg)
        {
            // Override
        }

        public virtual void Repaint()
        {
            hWindow_event(VideoRendererEvent.RepaintRequest, null);
        }

        public virtual void Cleanup()
        {
            if (r != null)
            {
                     r = null;
            }

            if (_videoFilter != null)
            {
                Connected = false;
            }
        }

        public virtual void Add(IGraphBuilder graphBuilder)
        {
            // InGraph keeps the filter from being added twice; Remove resets it.
            if (!InGraph)
            {
                // The filter is named after the renderer's runtime type; a failing HRESULT throws
                // before InGraph is set, so a later Add tries again.
                int hr = graphBuilder.AddFilter(_videoFilter, GetType().ToString());
                DsError.ThrowExceptionForHR(hr);
                InGraph = true;
            }
        }

        public virtual void Disconnect()
        {
            if (_videoFilter != null)
            {
                FilterGraphTools.DisconnectPins(_videoFilter);
                Connected = false;
            }
        }

        public virtual void Release()
        {
            ReleaseComObject(ref _videoFilter);
            r = null;
        }

        public virtual void Remove(IGraphBuilder graphBuilder)
        {
            RemoveFilter(graphBuilder, ref _videoFilter);
            InGraph = false;
        }

        /// <summary>
        /// Releases only when the reference is not the default (null for interfaces), and always
        /// resets the caller's variable to default.
        /// </summary>
        protected static void ReleaseComObject<T>(ref T comObject)
        {
            if (!Equals(comObject, default(T)))
            {
                Marshal.ReleaseComObject(comObject);
            }
            comObject = default(T);
        }

        /// <summary>
        /// The caller's reference is left set, so Release can still free the filter after Remove.
        /// </summary>
        protected void RemoveFilter(IGraphBuilder graphBuilder, ref IBaseFilter filter)
        {
            if (filter != null)
            {
                graphBuilder.RemoveFilter(filter);
            }
        }

        public abstract void Create();
        public abstract void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter);
        public abstract void Reset();
        public bool InGraph { get; set; }
        public bool Connected { get; set; }
    }
}
