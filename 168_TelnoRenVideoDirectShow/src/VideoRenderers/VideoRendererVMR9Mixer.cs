/*
 * Renders video through the VMR9 filter and, when the video element paints its own bitmap,
 * overlays that bitmap on the video through the VMR9 mixer. The constructor turns mixing on and
 * subscribes to bitmap updates. Create builds a windowed Direct3D device and a system-memory
 * surface from the element's bitmap, and Connect applies the mixer settings and pushes the current
 * bitmap. Each later bitmap is converted to 32-bit ARGB bytes, copied into the surface by the
 * nested loader, and handed to the mixer again as its alpha bitmap. Release drops the mixer
 * interface and disposes the surface and the device.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DirectShowLib;
using Microsoft.DirectX.Direct3D;
using TelnoRen.Common;
using TelnoRen.Video.GUI.Forms;
using TelnoRen.Video.Interfaces;
using Device = Microsoft.DirectX.Direct3D.Device;
using Format = Microsoft.DirectX.Direct3D.Format;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    /// <summary>
    /// A sample video renderer vmr9.
    /// </summary>
    public class VideoRendererVMR9Mixer : VideoRendererVMR9
    {
        #region Constants

        /// <summary>
        /// Passed to Surface.GetObjectByValue in Create to obtain the native surface pointer that
        /// the mixer receives.
        /// </summary>
        protected const int DXMAGICNUMBER = -759872593; //0xCD7A0007
        
        #endregion

        #region Properties

        /// <summary>
        /// Set only in the constructor, when the element is a VideoElementFormsPaintable. While it
        /// is false, Create and Connect skip every mixer step.
        /// </summary>
        private bool _mixerEnabled;
        protected Device                    _device;

        /// <summary>
        /// Alpha-bitmap parameters last read from or sent to the mixer. updateMixerBitmap rebuilds
        /// them on each call.
        /// </summary>
        protected VMR9AlphaBitmap           alphaBmp;
        protected Microsoft.DirectX.Direct3D.PresentParameters  presentParams;

        protected Surface                   _surface;
        /// <summary>
        /// Native pointer to _surface, taken in Create and handed to the mixer as pDDS. It stays
        /// IntPtr.Zero until a surface has been created.
        /// </summary>
        protected IntPtr                    _unmanagedSurface;

        protected IVMRMixerBitmap9          mixerBitmap;
        /// <summary>
        /// Windowless-control interface, queried again from _videoFilter by the paint, resize and
        /// display-mode handlers.
        /// </summary>
        protected IVMRWindowlessControl9    videoWindow;

        #endregion

        #region VideoElement

        /// <summary>
        /// Gets and sets my video element.
        /// </summary>
        public new VideoElementFormsPaintable VideoElement
        {
            get
            {
                // Yields null when the base element is some other type, which is why the mixer
                // paths check _mixerEnabled first.
                return base.VideoElement as VideoElementFormsPaintable;
            }
            set { base.VideoElement = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoRendererVMR9Mixer"/> 
        /// class for use with the specified unrderer, renderer and renderer owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="element">The element.</param>
        /// <param name="dsGraph">The ds graph.</param>
        public VideoRendererVMR9Mixer(
            ISynchronizeInvoke owner,
            IVideoElementForms element,
            IGraph dsGraph)
            : base(owner, element, dsGraph)
        {
            // Only a paintable element supplies MixerBitmap and raises BitmapUpdated. Any other
            // element leaves mixing off, and the renderer then acts as the base VMR9 renderer.
            if (element is VideoElementFormsPaintable)
            {
                _mixerEnabled = true;
                VideoElement = element as VideoElementFormsPaintable;
                VideoElement.BitmapUpdated += bitmapUpdated;
            }
        }

        /// <summary>
        /// Bitmaps the updated.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        private void bitmapUpdated(Bitmap bitmap)
        {
            // Updates that arrive before Create has built the surface are dropped. Connect later
            // pushes the element's current MixerBitmap.
            if (_surface != null)
            {
                setBitmap(bitmap);
            }
        }

        #endregion

        #region Device Create/Release

        ///<summary>
        /// Creates the device and the mixer surface.
        ///</summary>
        public override void Create()
        {
            // Runs first, so the base renderer's setup comes before the mixer query on
            // _videoFilter.
            base.Create();

            if (_mixerEnabled)
            {
                // The as cast yields null when the filter lacks IVMRMixerBitmap9, and
                // SetMixerSettings calls into this reference next.
                mixerBitmap     = _videoFilter as IVMRMixerBitmap9;
                // Runs before the surface below exists. When there is no MixerBitmap, it disables
                // the alpha bitmap.
                SetMixerSettings();

                var bmp         = VideoElement.MixerBitmap;
                
                presentParams                               = new Microsoft.DirectX.Direct3D.PresentParameters();
                presentParams.Windowed                      = true;
                presentParams.SwapEffect                    = SwapEffect.Discard;

                // MultiThreaded makes Direct3D serialize calls to this device that come from
                // different threads.
                _device                                     = new Device(0, DeviceType.Hardware, VideoElement.Hwnd,
                                                                CreateFlags.HardwareVertexProcessing | CreateFlags.MultiThreaded, presentParams);

                if (bmp != null)
                {
                    // The surface takes the bitmap's size and lives in system memory. Later
                    // bitmaps are copied into this same surface rather than creating a new one.
                    _surface                                = new Surface(_device, bmp, Pool.SystemMemory);
                    // The unmanaged pointer that updateMixerBitmap passes to the mixer as pDDS.
                    _unmanagedSurface                       = _surface.GetObjectByValue(DXMAGICNUMBER);
                }
            }
        }

        ///<summary>
        ///Free up resources connected with this device.
        ///</summary>
        public override void Release()
        {
            // Base resources are released first. Then the mixer reference is dropped and the
            // surface is disposed before the device that created it.
            base.Release();

            mixerBitmap = null;
            DisposeUtils.Dispose(ref _surface);
            DisposeUtils.Dispose(ref _device);
        }

        #endregion

        #region Methods

        ///<summary>
        ///Updates Mixing Settings
        ///</summary>
        private void SetMixerSettings()
        {
            var hr = 0;

            // With mixing off or no bitmap, the current alpha parameters are fetched and written
            // back with the Disable flag, so no overlay is drawn. Otherwise the overlay is applied
            // only once the renderer reports Connected.
            if (!_mixerEnabled || VideoElement.MixerBitmap == null)
            {                
                hr = mixerBitmap.GetAlphaBitmapParameters(out alphaBmp);
                DsError.ThrowExceptionForHR(hr);

                alphaBmp.dwFlags    = VMR9AlphaBitmapFlags.Disable;
                hr                  = mixerBitmap.UpdateAlphaBitmapParameters(ref alphaBmp);
                DsError.ThrowExceptionForHR(hr);
            }
            else
            {
                if (Connected)
                {
                    updateMixerBitmap();
                }
            }
        }

        private void updateMixerBitmap()
        {
            if (mixerBitmap != null)
            {
                // A new parameter block on each call. EntireDDS uses the whole surface, rDest 0..1
                // covers the full video area, and fAlpha 0.70 blends the bitmap at 70 percent
                // opacity.
                alphaBmp                = new VMR9AlphaBitmap();
                alphaBmp.dwFlags        = VMR9AlphaBitmapFlags.EntireDDS;
                alphaBmp.pDDS           = _unmanagedSurface;
                alphaBmp.rDest          = new NormalizedRect(0, 0, 1, 1); 
                alphaBmp.fAlpha         = 0.70f;

                var hr = mixerBitmap.SetAlphaBitmap(ref alphaBmp);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Sets the bitmap.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        public void setBitmap(Bitmap bmp)
        {
            // Locks on the caller's bitmap instance, so this read does not overlap other code that
            // locks the same bitmap.
            lock(bmp)
            {   
                var rect        = new Rectangle(0, 0, bmp.Width, bmp.Height);
                // Cloning into 32bpp ARGB gives a fixed 4 bytes per pixel, so the buffer below is
                // Width*Height*4 bytes. For example, 320x240 gives 307,200 bytes.
                var newBitmap   = bmp.Clone(rect, PixelFormat.Format32bppArgb);

                var data        = newBitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                if (data != null)
                {
                    var imageBytes = new byte[bmp.Width * bmp.Height * 4];
                    // At 4 bytes per pixel each locked row is Width*4 bytes, so a single copy from
                    // Scan0 reads every row in order.
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt32()), imageBytes, 0, imageBytes.Length);

                    // The loader checks this byte count against the surface format and rect and
                    // throws if they differ. A null _surface also throws, so Create must run
                    // before this method.
                    FastSurfaceLoader.FromBytes(_surface, rect, imageBytes);
                }
    
                newBitmap.UnlockBits(data);
                newBitmap.Dispose();

                // Hands the surface to the mixer again so it picks up the new contents.
                updateMixerBitmap();
                
                if (!dsGraph.Running)
                {
                    dsGraph.StopWhenReady();
                }
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Connects the specified filter.
        /// </summary>
        /// <param name="captureGraphBuilder2">The capture graph builder2.</param>
        /// <param name="filter">The filter.</param>
        public override void Connect(
            ICaptureGraphBuilder2   captureGraphBuilder2,
            IBaseFilter             filter)
        {
            // The settings are reapplied after the base connection. The element's current bitmap
            // is then loaded so the overlay appears without waiting for a BitmapUpdated event.
            // This needs Create to have built the surface first.
            base.Connect(captureGraphBuilder2, filter);
            
            if (_mixerEnabled)
            {
                SetMixerSettings();
                if (VideoElement.MixerBitmap != null)
                {
                    setBitmap(VideoElement.MixerBitmap);
                }
            }            
        }

        /// <summary>
        /// Called when [display mode change].
        /// </summary>
        private void videoDisplayModeChange()
        {
            // Tells the windowless VMR9 that the display mode changed. The null-conditional skips
            // the call when the filter lacks that interface.
            videoWindow = _videoFilter as IVMRWindowlessControl9;
            videoWindow?.DisplayModeChanged();
        }

        /// <summary>
        /// Videos the paint.
        /// </summary>
        /// <param name="arg">The arg.</param>
        private void videoPaint(Object arg)
        {
            var hdc                 = IntPtr.Zero;
            
            // Borrows a device context from the element's control so RepaintVideo can draw into
            // it. The HDC is released and the Graphics disposed at the end.
            var graphics    = VideoElement.FormsControl.CreateGraphics();
            hdc             = graphics.GetHdc();
            
            if (hdc != IntPtr.Zero && _videoFilter != null)
            {
                videoWindow = _videoFilter as IVMRWindowlessControl9;

                if (videoWindow != null)
                {
                    int hr;
                    hr = videoWindow.RepaintVideo(VideoElement.Hwnd, hdc);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        
            graphics.ReleaseHdc(hdc);
            graphics.Dispose();
        }

        /// <summary>
        /// Moves the resize.
        /// </summary>
        private void videoMoveResize()
        {
            // When _videoFilter is null, the videoWindow cached by an earlier call is used, if
            // there is one.
            if (_videoFilter != null)
            {
                videoWindow = _videoFilter as IVMRWindowlessControl9;
            }            
            
            if (videoWindow != null)
            {
                int hr;
                // Stretches the video's destination to the element's client rectangle.
                hr = videoWindow.SetVideoPosition(null, VideoElement.ClientRectangle);
                DsError.ThrowExceptionForHR(hr);
            }
        }
        #endregion

        /// <summary>
        /// Copies packed pixel bytes into a locked rectangle of a Direct3D surface, following the
        /// row pitch the driver reports. The shorter overloads pass LockFlags.None and a texel size
        /// of 0, which means derive it from the surface format.
        /// </summary>
        public class FastSurfaceLoader
        {
            public static void FromBytes(Surface surface, Rectangle destRectangle, byte[] rawBits, LockFlags flags, uint bytePerTexel)
            {
                if (surface == null)
                {
                    throw new ArgumentException("Invalid Surface");
                }

                if (rawBits == null)
                {
                    throw new ArgumentException("Invalid RawBits");
                }

                // Zero means the bytes per texel are looked up from the surface format. A format
                // not listed in GetTexelSize throws.
                if (bytePerTexel == 0)
                {
                    var desc = surface.Description;
                    bytePerTexel = GetTexelSize(desc.Format);
                }

                var description = surface.Description;
                // For plain formats a row is the pixel width times the texel size. For example,
                // A8R8G8B8 at 640x480 gives 2,560-byte rows, 480 rows and 1,228,800 bytes. DXT
                // formats count 4x4 blocks instead. rawBits must match this size exactly.
                var rowSize = (int)(GetColumnCount(description.Format, destRectangle) * bytePerTexel);
                var rowCount = GetRowCount(surface.Description.Format, destRectangle);
                var size = rowSize * rowCount;
                if (size != rawBits.Length)
                {
                    throw new ArgumentException("Invalid RawBits Size");
                }
                int rowPitch;

                var stream = surface.LockRectangle(destRectangle, flags, out rowPitch);

                // When the pitch equals the packed row size, one copy fills the rectangle.
                // Otherwise each packed row is copied separately and the destination advances by
                // rowPitch, skipping the padding at the end of each row.
                if (rowPitch == rowSize)
                {
                    Marshal.Copy(rawBits, 0, stream.InternalData, rawBits.Length);
                }
                else
                {
                    IntPtr intPtr = stream.InternalData;
                    for (var i = 0; i < rowCount; i++)
                    {
                        Marshal.Copy(rawBits, i * rowSize, intPtr, rowSize);

                        // The pointer arithmetic follows the width of IntPtr, so addresses are not
                        // truncated in a 64-bit process.
                        if (IntPtr.Size == 4)
                        {
                            intPtr = new IntPtr(intPtr.ToInt32() + rowPitch);
                        }
                        else
                        {
                            intPtr = new IntPtr(intPtr.ToInt64() + rowPitch);
                        }
                    }
                }

                surface.UnlockRectangle();
            }

            public static void FromBytes(Surface surface, Rectangle destRectangle, byte[] rawBits, LockFlags flags)
            {
                FromBytes(surface, destRectangle, rawBits, flags, 0);
            }

            public static void FromBytes(Surface surface, Rectangle destRectangle, byte[] rawBits)
            {
                FromBytes(surface, destRectangle, rawBits, LockFlags.None, 0);
            }

            /// <summary>
            /// Returns bytes per pixel for uncompressed formats. For DXT formats it returns bytes
            /// per 4x4 block: 8 for Dxt1 and 16 for Dxt2 to Dxt5.
            /// </summary>
            protected static uint GetTexelSize(Format format)
            {
                switch (format)
                {
                    case Format.R3G3B2:
                    case Format.A8:
                    case Format.P8:
                    case Format.L8:
                    case Format.A4L4:
                        return 1;

                    case Format.R5G6B5:
                    case Format.X1R5G5B5:
                    case Format.A1R5G5B5:
                    case Format.A4R4G4B4:
                    case Format.A8R3G3B2:
                    case Format.X4R4G4B4:
                    case Format.A8P8:
                    case Format.A8L8:
                    case Format.V8U8:
                    case Format.L6V5U5:
                    case Format.L16:
                    case Format.R16F:
                    case Format.CxV8U8:
                        return 2;

                    case Format.R8G8B8:
                        return 3;

                    case Format.A8R8G8B8:
                    case Format.X8R8G8B8:
                    case Format.A2B10G10R10:
                    case Format.A8B8G8R8:
                    case Format.X8B8G8R8:
                    case Format.G16R16:
                    case Format.A2R10G10B10:
                    case Format.X8L8V8U8:
                    case Format.Q8W8V8U8:
                    case Format.V16U16:
                    case Format.A2W10V10U10:
                    case Format.G16R16F:
                    case Format.R32F:
                        return 4;

                    case Format.A16B16G16R16:
                    case Format.Q16W16V16U16:
                    case Format.A16B16G16R16F:
                    case Format.G32R32F:
                        return 8;

                    case Format.A32B32G32R32F:
                        return 16; 

                    case Format.Dxt1:
                        return 8;

                    case Format.Dxt2:
                    case Format.Dxt3:
                    case Format.Dxt4:
                    case Format.Dxt5:
                        return 16;

                    default:
                        throw new ArgumentException("Unknown Format", format.ToString());
                }
            }

            /// <summary>
            /// For DXT formats, rows are 4-pixel block rows rounded up, so a height of 10 gives 1 +
            /// 10/4 = 3. Other formats use one row per pixel line.
            /// </summary>
            protected static int GetRowCount(Format format, Rectangle rect)
            {
                switch (format)
                {
                    case Format.Dxt1:
                    case Format.Dxt2:
                    case Format.Dxt3:
                    case Format.Dxt4:
                    case Format.Dxt5:
                        if (rect.Height % 4 == 0)
                        {
                            return rect.Height / 4;
                        }
                        else
                        {
                            return 1 + rect.Height / 4;
                        }

                    default:
                        return rect.Height;
                }
            }


            /// <summary>
            /// Columns use the same rounding. With Dxt1 and a width of 10 that is 3 blocks, so
            /// rowSize is 3 * 8 = 24 bytes.
            /// </summary>
            protected static int GetColumnCount(Format format, Rectangle rect)
            {
                switch (format)
                {
                    case Format.Dxt1:
                    case Format.Dxt2:
                    case Format.Dxt3:
                    case Format.Dxt4:
                    case Format.Dxt5:
                        if (rect.Width % 4 == 0)
                        {
                            return rect.Width / 4;
                        }
                        else
                        {
                            return 1 + rect.Width / 4;
                        }
                    default:
                        return rect.Width;
                }
            }
        }
    }
}
