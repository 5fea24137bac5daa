/*
 * Shows raw video frames through a WPF InteropBitmap whose pixels live in an anonymous
 * shared-memory section. FrameReceived stores each frame under LockObj, updates the size, pixel
 * format and conversion flag, and schedules a redraw. RecreateBitmapSource sizes the section to
 * height × stride, enlarging it only when needed, and wraps it in a MediaSample and a new
 * InteropBitmap. SourceInvalidate runs on the dispatcher and either converts the frame or copies
 * it row by row into the mapped view, then calls Invalidate so WPF rereads the memory.
 * GetDirectCopyMapPtr and GetDirectCopyMapSize expose that view so a producer can write frames
 * into it directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Utilities;
using VideoPixelFormat = TelnoRen.Video.Interfaces.VideoPixelFormat;

namespace TelnoRen.Video.GUI.WPF
{
	public sealed class VideoElementInteropBitmap : VideoElementWPFImageBase, IVideoElementRawBitmapPtr
	{
        /// <summary>
        /// Passing this value as the file handle to CreateFileMapping makes the section backed by
        /// the paging file rather than by a file on disk.
        /// </summary>
        static readonly IntPtr InvalidHandleValue = new IntPtr(-1);//HANDLES.INVALID_HANDLE_VALUE

		/// <summary>
		/// Base address of the mapped view; the InteropBitmap reads its pixels from this memory.
		/// </summary>
		private IntPtr _map;
		/// <summary>
		/// Size in bytes of the section and view; it only ever grows, so a smaller frame reuses the
		/// larger buffer.
		/// </summary>
		private uint _mapSize;
		private IntPtr _section;
        private IVideoFrame _videoFrame;
        private readonly PixelFormatVideoConverter _pixelFormatVideoConverter = new PixelFormatVideoConverter();
        private MediaSample _internalBufferSample;
	    /// <summary>
	    /// Bytes per row of the internal buffer, which a direct copy requires the source frame to
	    /// match.
	    /// </summary>
	    private int _mapStride;
        /// <summary>
        /// Formats the element adopts as its internal format instead of converting; only Bgra32 is
        /// listed.
        /// </summary>
        private readonly List<VideoPixelFormat> _internalVideoFormats = new List<VideoPixelFormat> {
                    VideoPixelFormat.Bgra32};

        public VideoElementInteropBitmap()
        {
            InternalPixelFormat = VideoPixelFormat.Bgra32;
        }

		~VideoElementInteropBitmap()
		{
			Dispose(false);
		}

        public override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// The converter, section handle and view are released on both the dispose and finalizer
        /// paths; the bitmap and rendering flag are reset only when disposing.
        /// </summary>
        void Dispose(bool cleanupManagedResources)
        {
            if (IsDisposed)
                return;

            if (cleanupManagedResources)
            {
                RenderOnCompositionTargetRendering = false;
                BitmapSource = null;
            }

            if (_pixelFormatVideoConverter != null)
                _pixelFormatVideoConverter.Dispose();

            if (_section != IntPtr.Zero)
            {
                Kernel32.CloseHandle(_section);
                _section = IntPtr.Zero;
            }
            if (_map != IntPtr.Zero)
            {
                Kernel32.UnmapViewOfFile(_map);
                _map = IntPtr.Zero;
            }

            IsDisposed = true;
        }

        private bool IsValidBuffer()
        {
            // The frame must fit the internal buffer; for example, 640×480 in Bgra32 allows at
            // most 640 × 480 × 32 / 8 = 1,228,800 bytes.
            return _videoFrame != null && 
                _videoFrame.MediaType != null &&
                _videoFrame.BufferPtr != IntPtr.Zero && 
                _videoFrame.BufferSize > 0 && 
                PixelWidth > 0 && 
                PixelHeight > 0 && 
                _videoFrame.BufferSize <= (PixelWidth * PixelHeight) * InternalPixelFormat.BitsPerPixel / 8;
        }

        public void FrameReceived(IVideoFrame videoFrame)
		{
			lock (LockObj)
			{
			    _videoFrame = videoFrame;
                NewFrame = true;

				if (_videoFrame != null)
				{
				    if (_videoFrame.MediaType == null)
				    {
				        Log.Video.WarnFormat(
				            "VideoElementInteropBitmap.FrameReceived: videoFrame.MediaType is null, can't show this video frame!");
				    }
				    else
				    {
                        // Conversion is needed when the frame format differs from the internal
                        // one, unless that format is in the adoptable list, in which case the
                        // internal format switches to it; a Bgr24 frame against Bgra32 is
                        // therefore converted.
                        DoConvert = _videoFrame.MediaType.PixelFormat != InternalPixelFormat;
                        if (DoConvert && _internalVideoFormats.Contains(_videoFrame.MediaType.PixelFormat))
                        {
                            InternalPixelFormat = _videoFrame.MediaType.PixelFormat;
                            DoConvert = false;
                        }

				        PixelWidth = (uint) _videoFrame.MediaType.Width;
				        PixelHeight = (uint) _videoFrame.MediaType.Height;
					    // Display size is the pixel size scaled by the aspect-ratio factors; a
					    // factor of 1.5 on X turns 720 pixels into 1080.
					    ImageWidth = PixelWidth * _videoFrame.MediaType.AspectRatioCorrectFactorX;
					    ImageHeight = PixelHeight * _videoFrame.MediaType.AspectRatioCorrectFactorY;
					    SourceImageTransforms = _videoFrame.ProcessingTransforms;
				    }
				}
			}
			// The redraw is queued outside the lock, so BeginInvoke never runs while LockObj is
			// held here.
			if(!RenderOnCompositionTargetRendering)
				Dispatcher.BeginInvoke(new Action(InvalidateVideo));
		}

		public IntPtr GetDirectCopyMapPtr()
		{
			// Invoke runs any pending rebuild synchronously on the UI thread, so the pointer
			// returned reflects the current frame size.
			Dispatcher.Invoke(new Action(RecreateBitmapSource));
			return _map;
		}

		public uint GetDirectCopyMapSize()
		{
			Dispatcher.Invoke(new Action(RecreateBitmapSource));
			return _mapSize;
		}

        protected override void RecreateBitmapSource()
        {
            lock (LockObj)
            {
                if (RecreateBuffer && PixelWidth > 0 && PixelHeight > 0)
                {
                    // The stride rounds bits up to whole bytes; 1920 pixels in Bgra32 give (61440
                    // + 7) / 8 = 7680 bytes, and 1080 rows then need 8,294,400 bytes.
                    _mapStride = (int)(PixelWidth * InternalPixelFormat.BitsPerPixel + 7) / 8;
                    var size = (uint)(PixelHeight * _mapStride);
                    if (size > _mapSize)
                    {
                        // The old handle is closed and the old view unmapped before the larger
                        // section replaces them.
                        if (_section != IntPtr.Zero)
                            Kernel32.CloseHandle(_section);
                        if (_map != IntPtr.Zero)
                            Kernel32.UnmapViewOfFile(_map);

                        _mapSize = size;
                        _section = Kernel32.CreateFileMapping(
							InvalidHandleValue, IntPtr.Zero, Kernel32.FileMapProtection.PageReadwrite, 0,
                            _mapSize, null);
                        _map = Kernel32.MapViewOfFile(_section,
                                                      Kernel32.FileMapAccess.FileMapAllAccess, 
                                                      0, 0, _mapSize);

                        // A fresh view is filled with black so no stale or uninitialised pixels
                        // appear before the first frame.
                        ClearFrame();
                    }
                    // The sample is rebuilt even without a resize, so it always carries the
                    // current dimensions and format over the same view.
                    _internalBufferSample = new MediaSample
                    {
                        BufferPtr = _map,
                        BufferSize = _mapSize,
                        MediaType = new MediaType(
                            InternalPixelFormat, false,
                            (int)PixelWidth,
                            (int)PixelHeight, 1, 1)
                    };

                    // The bitmap shares the section's memory, so later writes to _map become
                    // visible after each Invalidate call without making a new bitmap.
                    BitmapSource = Imaging.CreateBitmapSourceFromMemorySection(_section, _internalBufferSample.MediaType.Width, 
                        _internalBufferSample.MediaType.Height, _internalBufferSample.MediaType.PixelFormat.GetMediaPixelFormat(), 
                        _internalBufferSample.Stride, 0) as InteropBitmap;

                    RecreateBuffer = false;
                    // The Source swap and layout invalidation are queued to the dispatcher, so
                    // they run after this lock is released.
                    Dispatcher.BeginInvoke(new Action(() =>
                                                          {
                                                              lock (LockObj)
                                                              {
                                                                  Source = BitmapSource;
                                                                  UpdateImageTransforms();
                                                                  InvalidateArrange();
                                                                  InvalidateMeasure();
                                                              }

                                                          }));
                }
            }
        }

	    protected override void SourceInvalidate()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(SourceInvalidate));
                return;
            }

            lock (LockObj)
            {
                if (RecreateBuffer)
                    RecreateBitmapSource();

                // For an unusable frame the view is blanked and the bitmap refreshed, so the last
                // picture does not stay on screen.
                if (!IsValidBuffer())
                {
                    ClearFrame();
                    InternalInvalidate();
                    return;
                }
                try
                {
                    if (DoConvert)
                    {
                        // The converter writes the frame, in the internal format, straight into
                        // the shared view through the sample.
                        _pixelFormatVideoConverter.Convert(_videoFrame, _internalBufferSample, false);
                    }
                    else
                    {
                        if (_mapSize < _videoFrame.BufferSize)
                            throw new Exception("_mapSize is smaller _videoFrame.ImageBufferSize");
                        if (_videoFrame != null)
                        {
                            // Math.Abs lets a bottom-up frame with a negative stride pass the
                            // check as long as its row length matches.
                            if (_mapStride != Math.Abs(_videoFrame.Stride))
                                throw new Exception("internal buffer stride is different from video frame stride");

                            for (int i = 0; i < _videoFrame.MediaType.Height; i++)
                            {
                                // Both rows are addressed as Scan0 + i × Stride, so a negative
                                // source stride walks backwards through the frame memory.
                                IntPtr srcPtr = _videoFrame.Scan0 + i * _videoFrame.Stride;
                                IntPtr dstPtr = _internalBufferSample.Scan0 + i * _internalBufferSample.Stride;
                                // Each row is checked against the end of the view before copying,
                                // so no row is written past the mapped memory.
                                if ((dstPtr + _mapStride).ToInt64() > (_map + (int) _mapSize).ToInt64())
                                    throw new Exception("copy would overflow buffer");
                                Kernel32.CopyMemory(dstPtr, srcPtr, _mapStride);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged and swallowed; the bitmap is still invalidated below so
                    // WPF rereads whatever the view holds.
                    Log.Video.Error("VideoElementInterop.SourceInvalidate failed: " + e);
                }
            }
            
            InternalInvalidate();
        }

        private void InternalInvalidate()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(InternalInvalidate));
                return;
            }
            // Invalidate makes the InteropBitmap reread the shared section, which is what puts a
            // copied frame on screen.
            if (BitmapSource != null)
            {
                BitmapSource.Invalidate();
            }
        }

        public void ClearFrame()
		{
            // lock is re-entrant for the same thread, so calling this from RecreateBitmapSource
            // while LockObj is held does not deadlock.
            lock (LockObj)
            {
                if (_map == IntPtr.Zero)
                    return;

                switch (InternalPixelFormat.PixelFormat)
                {
                    case VideoPixelFormatEnum.Bgr24:
                        // Bgr24 is filled with zero bytes, which gives black.
                        for (var i = 0; i < _mapSize; i += 3)
                        {
                            Marshal.WriteByte(_map, i, 0);
                            Marshal.WriteByte(_map, i + 1, 0);
                            Marshal.WriteByte(_map, i + 2, 0);
                        }
                        break;
                    case VideoPixelFormatEnum.Bgra32:
                        for (var i = 0; i < _mapSize; i += 4)
                        {
                            Marshal.WriteByte(_map, i, 0);
                            Marshal.WriteByte(_map, i + 1, 0);
                            Marshal.WriteByte(_map, i + 2, 0);
                            // Bgra32 gets black with alpha 255, so cleared pixels are opaque
                            // rather than transparent.
                            Marshal.WriteByte(_map, i + 3, 255);
                        }
                        break;
                    default:
                        // Any other internal format throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
		}
	}
}
