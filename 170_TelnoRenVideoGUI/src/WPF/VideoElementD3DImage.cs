/*
 * Shows video that is already rendered into a Direct3D 9 surface by handing that surface to a WPF
 * D3DImage, so no pixels are copied. SetBackBuffer stores the surface pointer and sets
 * RecreateBuffer. SetBackBufferInternal then attaches the surface on the image's dispatcher and
 * reads the pixel size back from it. SourceInvalidate reattaches the surface when needed and marks
 * the whole image dirty so WPF composes the new frame. The D3DImage is created lazily on the
 * dispatcher, and when the front buffer becomes available again the surface is attached once more.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Interop;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Interfaces;
using Rectangle = System.Windows.Shapes.Rectangle;
using TelnoRen.Video.Utilities;

namespace TelnoRen.Video.GUI.WPF
{
	public sealed class VideoElementD3DImage : VideoElementWPFImageBase, IVideoElementD3D
	{
        /// <summary>
        /// Written on the dispatcher thread and read from other paths, so it is volatile to make
        /// each read see the latest stored pointer.
        /// </summary>
        private volatile IntPtr _backBuffer = IntPtr.Zero;
	    private D3DImage _d3DImage;
        private object _backBufferLock;

		public VideoElementD3DImage()
		{
	        // Creation is posted rather than run inline; the null check stops it from replacing an
	        // image that SetBackBuffer or SourceInvalidate already created.
	        Dispatcher.BeginInvoke(new Action(() => { if (_d3DImage == null) InitializeD3DVideo(); }));
		}

        #region MediaVideoElement Implementation

		/// <summary>
		/// Frames come straight from the Direct3D surface, so there is no bitmap to rebuild here.
		/// </summary>
		protected override void RecreateBitmapSource()
		{
		    // do nothing
		}

        protected override void SourceInvalidate()
        {
            if (_d3DImage == null)
            {
                // Invoke is synchronous, so _d3DImage is assigned before the access check below
                // unless creation failed.
                Dispatcher.Invoke(new Action(InitializeD3DVideo));
            }

            if(!_d3DImage.Dispatcher.CheckAccess())
            {
                _d3DImage.Dispatcher.Invoke(new Action(SourceInvalidate));
                return;
            }

            // Does nothing unless RecreateBuffer is set, as it is after SetBackBuffer or after the
            // front buffer returns.
            SetBackBufferInternal(_backBuffer);

            // Drawing is skipped while the front buffer is unavailable or no surface is attached;
            // the availability handler reattaches the surface later.
            if (_d3DImage.IsFrontBufferAvailable && _backBuffer != IntPtr.Zero)
			{
				try
				{
					_d3DImage.Lock();
					// The dirty rectangle always covers the whole surface, for example
					// 0,0,1280,720 for a 1280×720 surface.
					_d3DImage.AddDirtyRect(new Int32Rect(0, 0, _d3DImage.PixelWidth, _d3DImage.PixelHeight));
				}
				catch (Exception e)
				{
					Log.Video.Error("VideoElementD3DImage.SourceInvalidate failed: " + e);
                    // The exception is rethrown after logging; the finally block still unlocks the
                    // image first.
                    throw;
				}
				finally
				{
					_d3DImage.Unlock();
				}
				
			}
        }

        public void ClearFrame()
		{
			//nothing
		}

	    public override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	    #endregion

        #region D3DImage

        private void InitializeD3DVideo()
        {
            try
            {
                _d3DImage = new D3DImage();            
            }
            catch (TypeLoadException e)
            {
                Log.Video.Error(String.Concat("VideoElementD3DImage.InitializeD3DVideo: Could not use D3DImage due to old .net framework (not >= 3.5 SP1)\nException: ", e));
                return;
            }
            _d3DImage.IsFrontBufferAvailableChanged += D3DImageIsFrontBufferAvailableChanged;
            Source = _d3DImage;
            // SetBackBuffer sets the flag back to true, so a surface is attached only once one has
            // been supplied.
            RecreateBuffer = false;
        }

        private void D3DImageIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Losing the front buffer needs no work here; only its return forces the stored
            // surface to be set again.
            if (!_d3DImage.IsFrontBufferAvailable)
            {
                return;
            }
            RecreateBuffer = true;
            SetBackBufferInternal(_backBuffer);
        }


        #endregion

        #region Destructor

		~VideoElementD3DImage()
		{
			Dispose(false);
		}

		/// <summary>
		/// The managed branch drops the surface pointer, stops composition-driven rendering and
		/// releases the image; IsDisposed turns repeat calls into no-ops, and the finalizer path
		/// only sets that flag.
		/// </summary>
		internal void Dispose(bool cleanupManagedResources)
		{
			if (IsDisposed)
				return;

			if (cleanupManagedResources)
			{
			    _backBuffer = IntPtr.Zero;
                RenderOnCompositionTargetRendering = false;
                _d3DImage = null;
			}
			IsDisposed = true;
		}

        #endregion

        #region Dependency Property Accessors

        /// <summary>
        /// Marks the frame buffer as dirty and needing update
        /// </summary>
        public void UpdateFrame()
        {
            lock (LockObj)
            {
                NewFrame = true;
                // When rendering is not driven by CompositionTarget.Rendering, the redraw is
                // requested right away while LockObj is still held.
                if (!RenderOnCompositionTargetRendering)
                    InvalidateVideo();
            }
        }

		/// <summary>
		/// Sets the BackBuffer of a video surface
		/// </summary>
		/// <param name="backBuffer"></param>
		/// <param name="lockObj"></param>
		public void SetBackBuffer(IntPtr backBuffer, object lockObj)
		{
            if (!Dispatcher.CheckAccess())
            {
                // Calls from other threads are reposted at Render priority and return at once, so
                // the surface is stored asynchronously.
                Dispatcher.BeginInvoke(new Action(() => SetBackBuffer(backBuffer, lockObj)), System.Windows.Threading.DispatcherPriority.Render);
                return;
            }

		    if (_d3DImage == null)
		    {
                Dispatcher.Invoke(new Action(InitializeD3DVideo));
		    }

			RecreateBuffer = true;
		    _backBuffer = backBuffer;
		    _backBufferLock = lockObj;
            // The surface is attached immediately only for composition-driven rendering, or when
            // the pointer is zero so the old surface is detached; otherwise the next
            // SourceInvalidate attaches it.
            if (RenderOnCompositionTargetRendering || _backBuffer == IntPtr.Zero)
            {
                SetBackBufferInternal(_backBuffer);
            }
		}

        private void SetBackBufferInternal(IntPtr backBuffer)
        {
            if (!RecreateBuffer)
                return;

            if (!_d3DImage.Dispatcher.CheckAccess())
            {
                _d3DImage.Dispatcher.Invoke(new Action(() => SetBackBufferInternal(backBuffer)));
                return;
            }

            try
            {
                _d3DImage.Lock();
                _d3DImage.SetBackBuffer(System.Windows.Interop.D3DResourceType.IDirect3DSurface9, backBuffer);
                // Sizes are read back from the image after SetBackBuffer, so they follow the real
                // surface dimensions.
                PixelHeight = (uint) _d3DImage.PixelHeight;
                PixelWidth = (uint) _d3DImage.PixelWidth;
                this.ImageHeight = this.PixelHeight;
                this.ImageWidth = this.PixelWidth;
            }
            catch (Exception e)
            {
                Log.Video.Error(e, "VideoElementD3DImage.SetBackBufferInternal(): ");
                // A failed attach clears the pointer, so SourceInvalidate draws nothing until a
                // new surface arrives.
                _backBuffer = IntPtr.Zero;
            }
            finally
            {
                _d3DImage.Unlock();
            }
            // The flag is cleared and NewFrame set even after a failure, so the same pointer is
            // not retried until SetBackBuffer is called again.
            RecreateBuffer = false;
            NewFrame = true;
        }

        #endregion
	}
}
