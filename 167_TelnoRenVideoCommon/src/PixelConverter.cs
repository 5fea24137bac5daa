/*
 * Converts a Bayer8 camera frame into 24- or 32-bit RGB or BGR pixels through Pv.ColorInterpolate,
 * and can flip the image vertically on the way. Convert checks the source format, the destination
 * size and the target format, then calls GigEBayerInterPolate. Without a flip it writes straight
 * into the caller's buffer. With a flip it fills a temporary unmanaged buffer and copies its rows
 * into the destination in reverse order. That buffer is kept between calls, guarded by TmpLock,
 * reallocated when the destination size changes, and freed by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PvNET;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
    public class PixelConverter : IDisposable
    {
        /// <summary>
        /// Serializes flipped conversions, because they all share _tmpBuffer.
        /// </summary>
        private readonly object TmpLock = new object();

        /// <summary>
        /// Holds the unconverted image for the flip path; it is IntPtr.Zero until the first flipped
        /// call and again after Dispose.
        /// </summary>
        private IntPtr _tmpBuffer;
        private UInt32 _tmpBufferSize;

        public void Convert(VideoPixelFormat toFormat,IVideoFrame frame, IntPtr destBuffer, uint destBufferSize, bool flipImage)
        {
            if (frame.MediaType.PixelFormat != VideoPixelFormat.Bayer8)
                throw new Exception("Can only convert from bayer8");
            // A frame that passes the format check but is not a MediaSamplePsGigE fails here with
            // InvalidCastException.
            var gigeFrame = (MediaSamplePsGigE)frame;
            // Bytes per pixel comes from integer division, so Bgr24 gives 3 and Bgra32 gives 4; a
            // 640x480 frame to Bgr24 needs 640*3*480 = 921600 bytes.
            var requiredBufferSize = gigeFrame.MediaType.Width
                                     *(toFormat.BitsPerPixel
                                     /8) //1 byte = 8bits
                                     *gigeFrame.MediaType.Height;
            if (destBufferSize < requiredBufferSize)
                throw new Exception( "Destionation buffer not large enough" );

            var supportedFormats = new List<VideoPixelFormat>()
                                       {
                                           VideoPixelFormat.Bgr24,
                                           VideoPixelFormat.Rgb24,
                                           VideoPixelFormat.Rgba32,
                                           VideoPixelFormat.Bgra32
                                       };
            if ( !supportedFormats.Contains(toFormat))
                throw new Exception( "Can not convert to this pixel format" );

            // The unflipped path takes no lock because it never touches the shared temporary
            // buffer.
            if ( !flipImage)
            {
                GigEBayerInterPolate( gigeFrame, toFormat, destBuffer, destBufferSize);
                return;
            }

            lock ( TmpLock )
            {
                // The temporary buffer matches destBufferSize, not requiredBufferSize, so the
                // interpolation is told the same size it would get without a flip.
                if ( _tmpBuffer == IntPtr.Zero)
                {
                    _tmpBuffer = Marshal.AllocHGlobal((int)destBufferSize);
                    _tmpBufferSize = destBufferSize;
                } else if( _tmpBufferSize != destBufferSize )
                {
                    _tmpBuffer = Marshal.ReAllocHGlobal(_tmpBuffer, new IntPtr(destBufferSize));
                    _tmpBufferSize = destBufferSize;
                }

                GigEBayerInterPolate(gigeFrame, toFormat, _tmpBuffer, _tmpBufferSize);

                unsafe
                {
                    int bufferSize = toFormat.BitsPerPixel/8;

                    uint lineSize = (uint)(gigeFrame.MediaType.Width * bufferSize);
                    var src = (byte*)_tmpBuffer;
                    // dst starts one byte past the last image row, so each row is placed counting
                    // back from the end.
                    var dst = (byte*)destBuffer + requiredBufferSize;

                    for (var h = 0; h < gigeFrame.MediaType.Height; h++)
                    {
                        // Source row h lands at destination row Height-1-h; for 480 rows, row 0
                        // goes to row 479 and row 479 to row 0.
                        var hmemDst = dst - lineSize * (h + 1);
                        var hmemSrc = src + lineSize * h;
                        Kernel32.MoveMemory(new IntPtr(hmemDst), new IntPtr(hmemSrc), (int)lineSize);
                    }
                }
            }
            
            
        }

        private static void GigEBayerInterPolate(MediaSamplePsGigE gigeFrame, VideoPixelFormat toFormat, IntPtr toBuffer, uint toBufferSize)
        {
            unsafe
            {
                // Row padding is worked out in bits, rounding up to a multiple of 4; a width of
                // 640 at 24 bits gives 15360 bits and a padding of 0.
                var bitsRowUnpadded = (uint)(gigeFrame.MediaType.Width * toFormat.BitsPerPixel);
                var bitsRowPadding = ((bitsRowUnpadded + 3u) & ~3u) - bitsRowUnpadded;
                IntPtr blue, red, green;
                blue = red = green = IntPtr.Zero;
                uint pixelSize = 2;
                // Each branch points red, green and blue at their byte offsets in the first output
                // pixel, so the channel order is set by these offsets.
                if (toFormat == VideoPixelFormat.Rgb24)
                {
                    red = (IntPtr)((byte*)toBuffer + 0);
                    green = (IntPtr)((byte*)toBuffer + 1);
                    blue = (IntPtr)((byte*)toBuffer + 2);
                    pixelSize = 2;
                }
                else if (toFormat == VideoPixelFormat.Bgr24)
                {
                    blue = (IntPtr)((byte*)toBuffer + 0);
                    green = (IntPtr)((byte*)toBuffer + 1);
                    red = (IntPtr)((byte*)toBuffer + 2);
                    pixelSize = 2;
                }
                else if (toFormat == VideoPixelFormat.Rgba32)
                {
                    red = (IntPtr)((byte*)toBuffer + 0);
                    green = (IntPtr)((byte*)toBuffer + 1);
                    blue = (IntPtr)((byte*)toBuffer + 2);
                    pixelSize = 3;
                }
                else if (toFormat == VideoPixelFormat.Bgra32)
                {
                    blue = (IntPtr)((byte*)toBuffer + 0);
                    green = (IntPtr)((byte*)toBuffer + 1);
                    red = (IntPtr)((byte*)toBuffer + 2);
                    pixelSize = 3;
                }
                else
                    throw new Exception("Can not convert to this pixel format");
                // Pinning keeps the managed frame data at a fixed address while native code reads
                // it; the handle is freed right after the call.
                GCHandle handle = GCHandle.Alloc(gigeFrame.Frame, GCHandleType.Pinned);
                // When the frame has no buffer pointer, nothing is written and the destination
                // keeps its old contents.
                if (gigeFrame.BufferPtr != IntPtr.Zero)
                    lock(gigeFrame)
                        Pv.ColorInterpolate(handle.AddrOfPinnedObject(), red, green, blue, pixelSize, bitsRowPadding);

                handle.Free();
            }
        }
        public void Dispose()
        {
            // Resetting the pointer and size makes the next flipped Convert allocate a new buffer.
            Marshal.FreeHGlobal( _tmpBuffer );
            _tmpBuffer = IntPtr.Zero;
            _tmpBufferSize = 0;
        }
    }
}
