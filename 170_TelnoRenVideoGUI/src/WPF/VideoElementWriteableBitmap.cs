/*
 * Shows video by copying each frame into a WPF WriteableBitmap during composition-target
 * rendering, which the constructor switches on. UpdateFrame stores the frame under LockObj, picks
 * the internal pixel format and sets RecreateBuffer when the size or format changes.
 * RecreateBitmapSource then builds a new bitmap and makes it the Source, and SourceInvalidate
 * copies the frame's pixels into it with WritePixels.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TelnoRen.Services.Logging;
using VideoPixelFormat = TelnoRen.Video.Interfaces.VideoPixelFormat;


namespace TelnoRen.Video.GUI.WPF
{
	public  class VideoElementWriteableBitmap : VideoElementWPFImageBase
	{
		private WriteableBitmap _wbmp;
		private int _wbmpBufferSize;
		private Interfaces.IVideoFrame _videoFrame;

		public VideoElementWriteableBitmap()
		{
			InternalPixelFormat = VideoPixelFormat.Bgra32;
			UpdateImageTransforms();
            // Frames are pulled on each composition-target render rather than pushed by
            // UpdateFrame.
            RenderOnCompositionTargetRendering = true;
		}

		~VideoElementWriteableBitmap()
		{
			Dispose(true);
		}
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposed flag is set; there are no handles of its own to release.
        /// </summary>
        public void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        protected override void RecreateBitmapSource()
		{
			lock (LockObj)
			{
				if (RecreateBuffer)
				{
					// The bitmap uses 96 DPI, so one pixel maps to one device-independent unit.
					_wbmp = new WriteableBitmap((int)PixelWidth, (int)PixelHeight, 96, 96,
						InternalPixelFormat.GetMediaPixelFormat(),
						null);
					// The byte count is stride × rows; 1280×720 in Bgra32 gives 5120 × 720 =
					// 3,686,400 bytes.
					_wbmpBufferSize = (int)(_wbmp.BackBufferStride * PixelHeight);
					RecreateBuffer = false;
				    Source = _wbmp;
				}
			}
		}

		protected override void SourceInvalidate()
		{
		    // With no usable frame nothing is copied, and the bitmap keeps its previous contents.
		    if (!IsValidBuffer())
		    {
                ClearFrame();
		        return;
		    }
			_wbmp.Lock();
			// WritePixels reads the frame's memory using the bitmap's own back-buffer stride and
			// copies the full width and height.
			_wbmp.WritePixels(new System.Windows.Int32Rect(0, 0, (int)PixelWidth, (int)PixelHeight), _videoFrame.BufferPtr,
				_wbmpBufferSize, _wbmp.BackBufferStride);
			_wbmp.Unlock();
		}

        private bool IsValidBuffer()
        {
            return _videoFrame != null &&
                _videoFrame.BufferPtr != IntPtr.Zero &&
                _videoFrame.BufferSize > 0 &&
                PixelWidth > 0 &&
                PixelHeight > 0 &&
                _videoFrame.BufferSize >= _wbmpBufferSize;
        }

        public void UpdateFrame(Interfaces.IVideoFrame videoFrame)
		{
			lock (LockObj)
			{
				_videoFrame = videoFrame;
                NewFrame = true;

				if (_videoFrame != null)
				{
					// The previous format is saved so that a format change can trigger a new
					// bitmap below.
					var previousPixelFormat = InternalPixelFormat;
				    DoConvert = _videoFrame.MediaType.PixelFormat != InternalPixelFormat;
					if(DoConvert)
					{
						// Bgr24 frames are shown in their own format without conversion.
						if (_videoFrame.MediaType.PixelFormat == VideoPixelFormat.Bgr24)
						{
							InternalPixelFormat = VideoPixelFormat.Bgr24;
							DoConvert = false;
						}
						// Rgba32 frames set the internal format to Bgra32 and turn conversion off.
						if (_videoFrame.MediaType.PixelFormat == VideoPixelFormat.Rgba32)
						{
							InternalPixelFormat = VideoPixelFormat.Bgra32;
							DoConvert = false;
						}
					}

					// A change in frame size or pixel format triggers a new bitmap.
					if (PixelWidth != _videoFrame.MediaType.Width || PixelHeight != _videoFrame.MediaType.Height ||
						InternalPixelFormat != previousPixelFormat)
						RecreateBuffer = true;

					PixelWidth = (uint) _videoFrame.MediaType.Width;
					PixelHeight = (uint)_videoFrame.MediaType.Height;
					ImageWidth = PixelWidth * _videoFrame.MediaType.AspectRatioCorrectFactorX;
					ImageHeight = PixelHeight * _videoFrame.MediaType.AspectRatioCorrectFactorY;
				}
			}
		}

		public override void ClearFrame()
		{
			//nothing happens here for writeableBitmap, since we just overwrite the internal bitmap
		}
	}
}
