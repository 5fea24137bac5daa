/*
 * Wraps a DirectShow media type description, copying its format block into unmanaged memory that
 * the object owns and frees on disposal. The constructor clones the incoming structure and then
 * derives size, image ratio and pixel ratio from the cloned VideoInfo or VideoInfo2 header. The
 * header properties marshal the format block into managed structs once and cache them, so later
 * reads of frame rate and interlace flags reuse them. Copies made through DeepCopy clone the block
 * again, so each instance has to be disposed on its own.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Utilities.Helpers;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Utilities.Interop;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Video.Interfaces
{
    public class MediaTypeDS : MediaType, IDisposable
    {
        /// <summary>
        /// Set on the first Dispose call so that a second call, or the finalizer running after an
        /// explicit call, does not free the format block twice.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Caches the header marshalled from the format pointer. It stays valid because AMMediaType
        /// is only assigned in the constructor.
        /// </summary>
        private VideoInfoHeader _videoInfoHeader;
        private VideoInfoHeader2 _videoInfoHeader2;

        /// <summary>
        /// A null argument leaves AMMediaType null and every size field unset. VideoInfoHeader then
        /// returns null and FrameRate returns 0.
        /// </summary>
        public MediaTypeDS(AMMediaType amMediaType)
        {
            if (amMediaType == null) return;

            AMMediaType = amMediaType;

            PixelFormat = VideoPixelFormat.FromDSGuid(amMediaType.subType);

            // The stored value is replaced by a private clone, so the caller keeps ownership of
            // the structure it passed in. Dispose frees only this copy.
            AMMediaType = CloneAmMediaType(amMediaType);

                // Runs after the clone is stored, so the header properties it reads marshal from
                // this instance's own format block.
                UpdateInfo(amMediaType);
        }

        public override MediaType DeepCopy()
        {
            // Goes through the constructor, which clones again, so the copy and this instance
            // never share a format block.
            return new MediaTypeDS(AMMediaType);
        }
        
        /// <summary>
        /// Returns a structure whose format block is newly allocated with CoTaskMem and filled byte
        /// for byte. The caller owns it and must release it with DsUtils.FreeAMMediaType. unkPtr is
        /// left zero, so no COM reference is carried over.
        /// </summary>
        public static AMMediaType CloneAmMediaType(AMMediaType amMediaType)
        {
            var value = new AMMediaType
            {
                fixedSizeSamples = amMediaType.fixedSizeSamples,
                formatPtr = amMediaType.formatPtr != IntPtr.Zero
                                ? Marshal.AllocCoTaskMem(amMediaType.formatSize)
                                : IntPtr.Zero,
                formatSize = amMediaType.formatSize,
                formatType = amMediaType.formatType,
                majorType = amMediaType.majorType,
                sampleSize = amMediaType.sampleSize,
                subType = amMediaType.subType,
                temporalCompression = amMediaType.temporalCompression,
                unkPtr = IntPtr.Zero
            };

            if (value.formatPtr != IntPtr.Zero)
            {
                Kernel32.CopyMemory(value.formatPtr, amMediaType.formatPtr, amMediaType.formatSize);
            }

            return value;
        }

        public override string ToString()
        {
            return String.Format("MediaTypeDS(Format {0}, Resolution {1}x{2}, FrameRate {3:0.00}, Image AR {4}x{5}, Pixel AR {6}x{7})",
                PixelFormat, Width, Height, FrameRate, ImageAspectRatioX, ImageAspectRatioY, PixelAspectRatioX, PixelAspectRatioY);
        }

        public double FrameRate
        {
            get
            {
                if (null == VideoInfoHeader)
                {
                    return 0;
                }
                if (VideoInfoHeader.AvgTimePerFrame <= 0)
                {
                    return 0;
                }
                // AvgTimePerFrame is in 100-nanosecond ticks. For example, 333667 ticks is
                // 0.0333667 seconds, which gives about 29.97 frames per second.
                return 1 / TimeSpan.FromTicks(VideoInfoHeader.AvgTimePerFrame).TotalSeconds;
            }
        }

        ~MediaTypeDS()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the cloned structure in both the explicit and the finalizer path, because its
        /// format block is unmanaged memory the garbage collector cannot reclaim.
        /// </summary>
        protected virtual void Dispose(bool freeManagedResources)
        {
            if (!_disposed)
            {
                if (AMMediaType != null)
                {
                    DsUtils.FreeAMMediaType(AMMediaType);
                }
                _disposed = true;
            }
        }

        public AMMediaType AMMediaType { get; private set; }

        public bool IsInterlaced
        {
            get
            {
                if (InterlaceFlags.HasValue)
                {
                    return (InterlaceFlags.Value & AMInterlace.IsInterlaced) == AMInterlace.IsInterlaced;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns a value only for VideoInfo2 formats, because the plain VideoInfo header has no
        /// interlace field. For any other format it returns null, so IsInterlaced reports false.
        /// </summary>
        public AMInterlace?  InterlaceFlags
        {
            get
            {
                if (AMMediaType.formatType == FormatType.VideoInfo2)
                {
                    return VideoInfoHeader2.InterlaceFlags;
                }

                return null;
            }
        }

        public VideoInfoHeader VideoInfoHeader
        {
            get
            {
                if (AMMediaType == null)
                {
                    return null;
                }

                // VideoInfo2 is accepted here as well. The same pointer is read as the smaller
                // header, which covers only the leading fields the two share.
                if (AMMediaType.formatType == FormatType.VideoInfo || AMMediaType.formatType == FormatType.VideoInfo2)
                {
                        return _videoInfoHeader ?? (_videoInfoHeader = InteropHelpers.PtrToStruct<VideoInfoHeader>(AMMediaType.formatPtr));
                }

                throw new Exception("MediaTypeDS VideoInfoHeader format type is not VideoInfo or VideoInfo2");
            }
        }

        public VideoInfoHeader2 VideoInfoHeader2
        {
            get
            {
                if (AMMediaType == null)
                {
                    return null;
                }

                if (AMMediaType.formatType == FormatType.VideoInfo2)
                {
                        return _videoInfoHeader2 ?? (_videoInfoHeader2 = InteropHelpers.PtrToStruct<VideoInfoHeader2>(AMMediaType.formatPtr));
                }

                throw new Exception("MediaTypeDS VideoInfoHeader format type is not VideoInfo2");
            }
        }

        public override bool IsFlipped
        {
            get
            {
                // Reports true only for BGR24 and BGRA32. Every other pixel format is treated as
                // top-down.
                switch (PixelFormat.PixelFormat)
                {
                    case VideoPixelFormatEnum.BGR24:
                    case VideoPixelFormatEnum.BGRA32:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// doARhack is always true from the constructor. With the default, a VideoInfo format keeps
        /// its pixel ratio unset unless it is 720x480 or 720x576.
        /// </summary>
        private void UpdateInfo(AMMediaType amMediaType, bool doARhack = true)
        {
                if (amMediaType.formatType == FormatType.VideoInfo)
                {
                    var vih1 = VideoInfoHeader;

                    // The target rectangle takes priority. The bitmap header size is used only
                    // when either dimension of that rectangle comes out zero.
                    Width = Math.Abs(vih1.TargetRect.right - vih1.TargetRect.left);
                    Height = Math.Abs(vih1.TargetRect.top - vih1.TargetRect.bottom);

                    if (Width == 0 || Height == 0)
                    {
                        Width = vih1.BmiHeader.Width;
                        Height = vih1.BmiHeader.Height;
                    }

                    if ((Width != 0) || (Height != 0)) // for safety
                    {
                        // Reduces the size to lowest terms. For example, 1920x1080 has a GCD of
                        // 120 and yields 16x9, while 720x480 has a GCD of 240 and yields 3x2.
                        int gcd = MathUtils.GCD(Width, Height);
                        if (gcd != 0) // protect from potential divide by zero
                        {
                            ImageAspectRatioX = (int)(Width / gcd);
                            ImageAspectRatioY = (int)(Height / gcd);
                        }
                    }

                    if (doARhack)
                    {
                        if (Width == 720 && Height == 480)
                        {
                            PixelAspectRatioX = 4;
                            PixelAspectRatioY = 3;
                        }
                        else if (Width == 720 && Height == 576)
                        {
                            PixelAspectRatioX = 4;
                            PixelAspectRatioY = 3;
                        }
                    }
                    else
                    {
                        PixelAspectRatioX = 1;
                        PixelAspectRatioY = 1;
                    }
                }
                else if (amMediaType.formatType == FormatType.VideoInfo2)
                {
                    VideoInfoHeader2 videoInfoHeader2 = VideoInfoHeader2;

                    Width = Math.Abs(videoInfoHeader2.TargetRect.right - videoInfoHeader2.TargetRect.left);
                    Height = Math.Abs(videoInfoHeader2.TargetRect.top - videoInfoHeader2.TargetRect.bottom);

                    if (Width == 0 || Height == 0)
                    {
                        Width = videoInfoHeader2.BmiHeader.Width;
                        Height = videoInfoHeader2.BmiHeader.Height;
                    }

                    if ((Width != 0) || (Height != 0)) // for safety
                    {
                        int gcd = MathUtils.GCD(Width, Height);
                        if (gcd != 0) // protect from potential divide by zero
                        {
                            ImageAspectRatioX = (int)(Width / gcd);
                            ImageAspectRatioY = (int)(Height / gcd);
                        }
                    }

                    // For VideoInfo2 the ratio comes straight from the header's picture ratio
                    // fields. No size-based special case is applied here.
                    PixelAspectRatioX = videoInfoHeader2.PictAspectRatioX;
                    PixelAspectRatioY = videoInfoHeader2.PictAspectRatioY;
                }
        }

    }

}
