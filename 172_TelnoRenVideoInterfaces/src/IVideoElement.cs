/*
 * Defines the family of surfaces video is drawn on. The base element carries rotation, read-only
 * flip and mirror flags, source transforms, ClearFrame and disposal. Derived contracts add what
 * each drawing path needs: a Direct3D back buffer with its lock object, a window handle with its
 * client rectangle and change callback, a Windows Forms control, or direct receipt of IVideoFrame
 * objects with an optional raw copy map.
 */
using System;
using System.Windows;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// The callback carries a VideoRendererEvent kind and an untyped argument whose meaning depends
    /// on that kind.
    /// </summary>
    public delegate void VideoElementEvent(VideoRendererEvent eventType, object arg);

    public interface IVideoElement
        : IDisposable
    {
        double ImageRotationAngle { get; set; }
        bool Flip { get; }
        bool Mirror { get; } 
        ImageProcessingTransforms SourceImageTransforms { get; set;  }

        void ClearFrame();
    }

    public interface IVideoElementD3D
        : IVideoElement
    {
        void UpdateFrame();
        /// <summary>
        /// The back buffer pointer comes with a lock object for callers to synchronize on.
        /// </summary>
        void SetBackBuffer(IntPtr backBuffer, object lockObj);
    }

    public interface IVideoElementForms
        : IVideoElementHwnd
    {
        System.Windows.Forms.Control FormsControl { get; }

        void Reset();
    }

    public interface IVideoElementHwnd
        : IVideoElement
    {
        IntPtr Hwnd { get; }

        System.Drawing.Rectangle ClientRectangle { get; }

        /// <summary>
        /// This is a delegate-typed property, not an event, so assigning it replaces any earlier
        /// handler rather than adding another.
        /// </summary>
        VideoElementEvent VideoElementChange { get; set; }
    }

    public interface IVideoElementRawBitmapPtr
        : IVideoElement
    {
        void FrameReceived(IVideoFrame videoFrame);

        VideoPixelFormat InternalPixelFormat { get; }

    }

    /// <summary>
    /// This variant also exposes the address and size of a memory map for direct frame copies.
    /// </summary>
    public interface IVideoElementRawBitmapPtrDirect : IVideoElementRawBitmapPtr
    {
        IntPtr GetDirectCopyMapPtr();

        UInt32 GetDirectCopyMapSize();
    }

}
