/*
 * Checks each non-null buffer of a NativeImage as a SafeHandle and throws ArgumentException if any
 * handle is invalid or already closed.
 */
using MelraLin.MotionCatalyst.DomainModel;
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Video.Core.Extensions
{
    public static class NativeImageExtensions
    {
        public static void AssertBuffersAlive(this NativeImage image)
        {
            var nativeBuffers = image.GetBuffers();

            foreach (var buffer in nativeBuffers)
            {
                if (buffer is not null)
                {
                    // A buffer that is not a SafeHandle fails this cast; a handle that is both
                    // invalid and closed is reported as invalid.
                    if (((SafeHandle)buffer).IsInvalid)
                    {
                        throw new ArgumentException("Image buffer is invalid");
                    }
                    if (((SafeHandle)buffer).IsClosed)
                    {
                        throw new ArgumentException("Image buffer is closed");
                    }
                }
            }
        }
    }
}
