/*
 * A WPF element that wraps exactly one video element as its only visual child and passes layout
 * and frames through to it. The constructor picks the renderer from the general settings and from
 * whether Direct3D can be created, and SetVideoRendererType builds the matching element and adds
 * it as a visual child. NewFrame and ClearFrame forward to that element. GetVideoRendererFramePtr
 * hands the endpoint itself back as the frame sink, but only on the managed path. Dispose releases
 * the element and the DirectShow renderer field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Video.GUI.WPF;
using TelnoRen.Video.Utilities;
using TelnoRen.Video.Imaging.ImageProcessing;
using TelnoRen.Video.Imaging.WPF;
using TelnoRen.Services.Logging;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Video.GUI
{
    /// <summary>
    /// Direct show renderer for WPF
    /// </summary>
    public sealed class VideoEndpointWPF : FrameworkElement, IVideoEndpointDS, IVideoEndpointFramePtr, IVideoEndpoint, IVideoRendererFramePtr, IDisposable
    {
        private IVideoRendererDS _dsVideoRenderer;

        private VideoElementWPF _videoElement;

        private VideoRendererTypeEnum _videoRendererType;

        public VideoEndpointWPF()
            : this(null)
        {
        }

        public VideoEndpointWPF(System.Windows.Controls.Image img = null)
        {
            // With the setting on, the managed GDI path is requested; otherwise the D3D path is
            // requested. SetVideoRendererType still overrides that choice to GDI_Managed when the
            // cached Direct3D probe in VideoElementHelper fails.
            SetVideoRendererType(SettingsModel.Instance.General.Disable3DVideoRendering
                ? VideoRendererTypeEnum.GDI_Managed
                : VideoRendererTypeEnum.GDI_Unmanaged_HwndHost);
        }
        
        /// <summary>
        /// Reports a fixed count of one; it matches the single child that SetVideoRendererType
        /// registers with AddVisualChild.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1;  }
        }

        /// <summary>
        /// Layout is delegated to the child: it is measured with the same available size, and its
        /// desired size becomes this element's size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (_videoElement != null)
            {
                _videoElement.Measure(availableSize);
                return _videoElement.DesiredSize;
            }

            return (Size.Empty);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_videoElement != null)
            {
                _videoElement.Arrange(new Rect(finalSize));
                // The child is arranged over the full final rectangle starting at the origin, but
                // the size returned is the child's desired size, not finalSize.
                return _videoElement.DesiredSize;
            }

            return (Size.Empty);
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index > 0)
                throw new IndexOutOfRangeException();

            return (_videoElement);
        }

        public IVideoRendererFramePtr GetVideoRendererFramePtr(ImageProcessingTransforms imageProcessingTransforms)
        {
            // Only the managed renderer accepts frame pointers, so asking a D3D endpoint for one
            // throws instead of swapping elements.
            if (_videoRendererType != VideoRendererTypeEnum.GDI_Managed)
                throw new Exception("VideoEndpointWPF does not support switching renderer type (yet)");

            SourceImageTransforms = imageProcessingTransforms;

            return (this);
        }

        /// <summary>
        /// Reads and writes go straight to the current video element, so they need an element to
        /// exist.
        /// </summary>
        protected ImageProcessingTransforms SourceImageTransforms
        {
            get { return (VideoElement.SourceImageTransforms); }
            set { VideoElement.SourceImageTransforms = value; }
        }


        public void Dispose()
        {
            DisposeUtils.Dispose(ref _videoElement);
            DisposeUtils.Dispose(ref _dsVideoRenderer);
        }

        public VideoRendererTypeEnum VideoRendererType
        {
            get { return (_videoRendererType); }
        }

        public IVideoElement VideoElement
        {
            get { return (_videoElement); }
        }

        public void NewFrame(IVideoFrame frame)
        {
            // Frames go to the InteropBitmap element through a cast; with no element, the frame is
            // dropped.
            if (_videoElement != null)
                ((VideoElementInteropBitmap) _videoElement).FrameReceived(frame);
        }

        public void ClearFrame()
        {
            if (_videoElement != null)
                ((VideoElementInteropBitmap)_videoElement).ClearFrame();
        }

        private void SetVideoRendererType(VideoRendererTypeEnum videoRendererType)
        {
            // This fallback runs before the switch, so a machine where creating Direct3D fails
            // always ends up with the InteropBitmap element.
            if (!VideoElementHelper.CanUseD3D)
            {
                videoRendererType = VideoRendererTypeEnum.GDI_Managed;
                Log.Video.Info("VideoEndpointWPF.SetVideoRendererType: can not use D3D, using software rendering");
            }

            _videoRendererType = videoRendererType;
            switch (_videoRendererType)
            {
                case VideoRendererTypeEnum.GDI_Managed:
                    if (_videoElement != null && _videoElement.GetType() != typeof (VideoElementInteropBitmap))
                        DisposeUtils.Dispose(ref _videoElement);
                    _videoElement = new VideoElementInteropBitmap(); // Hwnd: New GDI WPF Image Renderer
                    break;

                case VideoRendererTypeEnum.GDI_Unmanaged_HwndHost:
                    if (_videoElement != null && _videoElement.GetType() != typeof (VideoElementD3DImage))
                        DisposeUtils.Dispose(ref _videoElement);
                    // New WPF 3.5sp1 accelerared D3D surface.
                    _videoElement = new VideoElementD3DImage();
                    break;

                default:
                    throw new ArgumentOutOfRangeException("_videoRendererType");
            }

            // Registering the element as a visual child is what lets WPF render it through
            // GetVisualChild.
            AddVisualChild(_videoElement);
        }
    }
}
