/*
 * Exposes a Spinnaker image's pixel memory as a SafeBuffer. The handle points at the image data,
 * and the byte length equals its buffer size. Releasing the handle disposes the image reference.
 */
using System;
using SpinnakerNET;
using System.Buffers;
using System.Runtime.InteropServices;
using MelraLin.Utils.Utils;
using static SpinnakerNET.SpinnakerEnums;

namespace MelraLin.Video.Spinnaker
{
    internal sealed class SpinnakerSafeBuffer :  SafeBuffer
    {
        private readonly Ref<IManagedImage> _rawImage;

        public SpinnakerSafeBuffer(Ref<IManagedImage> rawImage)
            : base(true)
        {
            _rawImage = rawImage ?? throw new ArgumentNullException(nameof(rawImage));
            SetHandle(rawImage.Value.DataPtr);

            // Sets the byte length, so SafeBuffer reads and writes past the end of the image
            // buffer throw.
            Initialize((ulong)rawImage.Value.GetBufferSize());
        }

        protected override bool ReleaseHandle()
        {
            _rawImage.Dispose();
            return true;
        }
    }
}
