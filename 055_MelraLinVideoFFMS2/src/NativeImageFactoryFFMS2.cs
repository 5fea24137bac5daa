using MelraLin.MotionCatalyst.DomainModel.Utilities;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Video.FFMS2.Interop.FFMS2;
using MelraLin.Video.MediaInfo;
using MelraLin.Video.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.FFMS2
{
    internal static partial class NativeImageFactoryFFMS2
    {
        #region Helpers

        /// <summary>
        /// Wraps plane i of the frame without copying, so the buffer is only valid while the native
        /// frame is alive.
        /// </summary>
        private static unsafe NativeBufferDummy CreateBuffer(FFMS_Frame* ffmsFrame, int i)
        {
            var buffer = ffmsFrame->Data[i];
            // Despite the name, this is the size returned by GetBufferSize for plane i and is
            // passed on as the buffer length.
            var bytesPerRow = GetBufferSize(ffmsFrame, i);

            return new NativeBufferDummy((nint)buffer, (uint)bytesPerRow);
        }

        #endregion
    }
}
