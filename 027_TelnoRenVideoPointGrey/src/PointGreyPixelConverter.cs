/*
 * Converts a frame's pixel buffer into a caller-supplied buffer by wrapping both buffers in
 * FlyCapture2 images and calling fc2ConvertImage. FlyCapture2 initialization is checked first, and
 * every native result goes through PointGreyError.ThrowExceptionForError. Each image is destroyed
 * in a finally block, dest before source. Any failure, including the initialization check, is
 * rethrown as a VideoException that names both formats and keeps the original as its inner
 * exception.
 */
using System;

using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

using TelnoRen.Video.PointGrey.Error;
using TelnoRen.Video.PointGrey.Interop;
using VideoException = MelraLin.Video.Common.VideoException;

namespace TelnoRen.Video.PointGrey {
  public static class PointGreyPixelConverter {
    public static void Convert(MediaSample videoFrame, VideoPixelFormat toFormat, IntPtr toBuffer, uint toBufferSize) {
      try {
        if (!PointGreyInitialize.Initialize()) {
          throw new Exception("PointGreyInitialize.Initialize");
        }

        // FlyCap2 doesn't allow us to directly convert from a buffer, they insist that it has to be in an image
        fc2Image source = default(fc2Image);
        var res = FlyCapture2_C.fc2CreateImage(ref source);
        PointGreyError.ThrowExceptionForError(res);
        // The frame's pixel format and colour-filter layout are mapped to FlyCapture2 enums here,
        // before the source image is described with them.
        fc2PixelFormat conversionFormat = PointGreyPixelFormatHelper.GetProsilicaPixelFormat(videoFrame.MediaType.PixelFormat);
        fc2BayerTileFormat conversionBayerFormat = PointGreyPixelFormatHelper.GetProsilicaBayerFormat(videoFrame.MediaType.PixelFormat.VideoColorFilter);
        try {
          res = FlyCapture2_C.fc2SetImageData(ref source, videoFrame.BufferPtr, videoFrame.BufferSize);
          PointGreyError.ThrowExceptionForError(res);

          // Rows come from Height and columns from Width, and the stride argument is 0.
          res = FlyCapture2_C.fc2SetImageDimensions(ref source, (uint)videoFrame.MediaType.Height, (uint)videoFrame.MediaType.Width, 0,
            conversionFormat, conversionBayerFormat);
          PointGreyError.ThrowExceptionForError(res);
          fc2Image dest = default(fc2Image);
          res = FlyCapture2_C.fc2CreateImage(ref dest);
          PointGreyError.ThrowExceptionForError(res);
          try {
            // The converted pixels are written into toBuffer, which is limited to toBufferSize
            // bytes.
            res = FlyCapture2_C.fc2SetImageData(ref dest, toBuffer, toBufferSize);
            PointGreyError.ThrowExceptionForError(res);
            res = FlyCapture2_C.fc2ConvertImage(ref source, ref dest);
            PointGreyError.ThrowExceptionForError(res);
          }
          finally {
            // An exception thrown from this finally replaces any exception that is already
            // propagating from the conversion.
            res = FlyCapture2_C.fc2DestroyImage(ref dest);
            PointGreyError.ThrowExceptionForError(res);
          }
        }
        finally {
          res = FlyCapture2_C.fc2DestroyImage(ref source);
          PointGreyError.ThrowExceptionForError(res);
        }
      }
      catch (Exception e) {
        // String.Format uses the frame's format and the requested toFormat only to build this
        // message.
        throw new VideoException(String.Format("Failed to convert from {0} to {1}", videoFrame.MediaType.PixelFormat, toFormat), e);
      }
    }
  }
}
