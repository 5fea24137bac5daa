/*
 * Base for WPF video elements that present frames through an InteropBitmap in an Image control.
 * UpdateFrame stores the latest frame under _lockObj and records its size and whether its pixel
 * format needs converting. InvalidateVideo, under the same lock, rebuilds the bitmap when size or
 * format changed, then runs LockBitmap, SourceInvalidate and UnlockBitmap. Subclasses supply
 * RecreateBitmapSource and SourceInvalidate, which here do nothing and throw. Mirror and Flip
 * combine into one ScaleTransform queued on the Image's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using TelnoRen.Common;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.GUI.WPF
{
    public class VideoElementWPFBitmapBase : VideoElementBitmapBase, IVideoElementWPF
    {
        /// <summary>
        /// Shared by UpdateFrame and InvalidateVideo so the stored frame and its flags are never
        /// replaced while a frame is being invalidated.
        /// </summary>
        protected readonly object _lockObj = new object();

        /// <summary>
        /// Indicates whether Dispose has been called.
        /// </summary>
        protected bool _disposed = false;

        /// <summary>
        /// Indicates whether a video frame needs to be converted.
        /// </summary>
        protected bool _doConvert = false;

        /// <summary>
        /// The bitmap pixel format generated from Video Pixel Format
        /// </summary>
        private PixelFormat _imagePixelFormat = new PixelFormat();

        /// <summary>
        /// Indicates whether the bitmap is locked for update.
        /// </summary>
        protected bool _locked = false;

        /// <summary>
        /// Indicates whether the displayed image is mirrored.
        /// </summary>
        private bool _mirror;

        /// <summary>
        /// Indicates whether a new frame has not been invalidated in the WPF Bitmap Object.
        /// </summary>
        protected bool _newFrame = false;

        private int _pixelHeight;
        private int _pixelWidth;

        /// <summary>
        /// Starts false, so the image is shown unflipped until Flip is set to true.
        /// </summary>
        private bool _flip = false;

        /// <summary>
        /// Starts true so the first InvalidateVideo calls RecreateBitmapSource. It is set again
        /// whenever width, height or ImagePixelFormat changes to a different value.
        /// </summary>
        protected bool _recreateBuffer = true;

        /// <summary>
        /// The most recently received video frame.
        /// </summary>
        protected IVideoFramePtr _videoFrame;

        public override int PixelHeight
        {
            get
            {
                return _pixelHeight;
            }
            set
            {
                // Only a real change requests a rebuild, so a steady stream of same-sized frames
                // adds no new rebuild requests.
                if (value != _pixelHeight)
                    _recreateBuffer = true;

                _pixelHeight = value;
            }
        }

        public override int PixelWidth
        {
            get
            {
                return _pixelWidth;
            }
            set
            {
                if (value != _pixelWidth)
                    _recreateBuffer = true;

                _pixelWidth = value;
            }
        }

        public PixelFormat ImagePixelFormat
        {
            get
            {
                return _imagePixelFormat;
            }
            set
            {
                if (value != _imagePixelFormat)
                    _recreateBuffer = true;

                _imagePixelFormat = value;
            }
        }

        protected InteropBitmap BitmapSource { get; set; }

        public bool Mirror
        {
            get { return _mirror; }
            set
            {
                // Image must be assigned before Mirror changes value, or Image.Dispatcher throws.
                // The transform is applied asynchronously through BeginInvoke, while _mirror
                // updates at once.
                if (value != Mirror)
                {
                    Image.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A scale of -1 on X mirrors left to right and -1 on Y turns the image
                        // upside down. Flip is read when the queued delegate runs, not when Mirror
                        // was set.
                        Image.RenderTransform = new ScaleTransform(value ? -1 : 1, Flip ? -1 : 1);
                    }));
                }

                _mirror = value;
            }


        }

        /// <summary>
        /// Returns or sets whether image has been flipped
        /// </summary>
        public bool Flip
        {
            get { return _flip; }
            set
            {
                if (value != Flip)
                {
                    Image.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Mirror is read when this delegate runs, so setting Mirror and Flip one
                        // after the other on the UI thread yields a transform carrying both
                        // values.
                        Image.RenderTransform = new ScaleTransform(Mirror ? -1 : 1, value ? -1 : 1);
                    }));
                }
                _flip = value;
            }
        }

        public Image Image
        {
            get;
            set;
        }

        #region Public Methods

        /// <summary>
        /// See IVideoElement for details.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// See IVideoElement for details.
        /// </summary>
        public override void UpdateFrame(IVideoFramePtr videoFrame)
        {
            lock (_lockObj)
            {
                // Only the reference is kept. IsValidBuffer and subclass code read the frame's
                // buffer later, during InvalidateVideo.
                _videoFrame = videoFrame;
                _newFrame = true;

                // A null frame still sets _newFrame, so InvalidateVideo runs its sequence;
                // IsValidBuffer then reports false.
                if (_videoFrame != null)
                {
                    // Records whether the frame's format differs from the bitmap's, leaving the
                    // conversion to subclasses.
                    _doConvert = !_videoFrame.PixelFormat.IsCompatible(ImagePixelFormat);
                    // Going through the properties raises _recreateBuffer when the size differs
                    // from the previous frame, for example 640x480 after 320x240.
                    PixelWidth = (int)_videoFrame.Width;
                    PixelHeight = (int)_videoFrame.Height;
                }
            }
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual void RecreateBitmapSource()
        {
        }

        protected void InvalidateVideo()
        {
            lock (_lockObj)
            {
                // Does nothing unless a frame arrived since the last call and the element is not
                // disposed.
                if (_newFrame && !_disposed)
                {
                    // The rebuild comes first so SourceInvalidate writes into a bitmap that
                    // matches the current size and format.
                    if (_recreateBuffer)
                        RecreateBitmapSource();

                    try
                    {
                        // LockBitmap only sets _locked while _newFrame is true, which is why
                        // _newFrame is cleared after this block and not before.
                        LockBitmap();
                        SourceInvalidate();
                        UnlockBitmap();
                    }
                    catch (Exception ex)
                    {
                        TelnoRen.Common.Log.Debug("Error copying video frame. " + ex);
                        // Silent catch. Seems that component needs more startup time.
                    }
                    // Cleared even when copying failed, so that frame is dropped and nothing more
                    // happens until UpdateFrame delivers another.
                    _newFrame = false;
                }
            }
        }

        /// <summary>
        /// Subclasses override this to push the frame into the bitmap. The base throws, and
        /// InvalidateVideo catches and logs that.
        /// </summary>
        protected virtual void SourceInvalidate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps the three supported formats to WPF formats. Any other format yields
        /// PixelFormats.Default, matching the false cases of IsSupportedPixelFormat.
        /// </summary>
        protected virtual PixelFormat ToInternalPixelFormat(VideoPixelFormat format)
        {
            switch ((VideoPixelFormatEnum)format.Enum)
            {
                case VideoPixelFormatEnum.BGR24: return PixelFormats.Bgr24;
                case VideoPixelFormatEnum.RGB24: return PixelFormats.Rgb24;
                case VideoPixelFormatEnum.BGRA32: return PixelFormats.Bgra32;
                default: return PixelFormats.Default;
            }
        }

        protected virtual bool IsSupportedPixelFormat(VideoPixelFormat format)
        {
            switch ((VideoPixelFormatEnum)format.Enum)
            {
                case VideoPixelFormatEnum.BGR24: return true;
                case VideoPixelFormatEnum.RGB24: return true;
                case VideoPixelFormatEnum.BGRA32: return true;
                default: return false;
            }
        }

        /// <summary>
        /// The base version only clears the _locked flag; overrides can release a real bitmap lock.
        /// </summary>
        protected virtual void UnlockBitmap()
        {
            if (_locked)
            {
                _locked = false;
            }
        }

        /// <summary>
        /// The base version only sets the _locked flag, and only while a new frame is pending.
        /// </summary>
        protected virtual void LockBitmap()
        {
            if (!_locked && _newFrame)
            {
                _locked = true;
            }
        }

        protected virtual void ClearFrame()
        {
        }
        #endregion Protected Methods

        protected bool IsValidBuffer()
        {
            // Rejects buffers larger than the bitmap. A 640x480 Bgr24 image allows at most
            // 640*480*24/8 = 921600 bytes, so a buffer of that size passes while a larger one
            // fails.
            return _videoFrame != null
                && _videoFrame.ImageBuffer != IntPtr.Zero
                && _videoFrame.ImageBufferSize != 0
                && PixelWidth > 0 && PixelHeight > 0
                && _videoFrame.ImageBufferSize > 0
                && _videoFrame.ImageBufferSize <= (PixelWidth * PixelHeight * ImagePixelFormat.BitsPerPixel) / 8;
        }
    }
}
