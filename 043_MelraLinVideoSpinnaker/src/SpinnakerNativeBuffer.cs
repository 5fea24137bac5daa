/*
 * Wraps a Spinnaker camera image as a native buffer, with a SpinnakerSafeBuffer over its pixel
 * memory as the handle.
 */
using MelraLin.Video.Core;
using MelraLin.Win32;
using SpinnakerNET;
using MelraLin.Video.Common.VideoFrame;
using System.Buffers;
using System.Text.Unicode;
using MelraLin.Utils.Utils;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Spinnaker
{
    internal sealed class SpinnakerNativeBuffer : NativeBufferBase
    {
        public SpinnakerNativeBuffer(Ref<IManagedImage> rawImage)
        {
            // Disposing this handle disposes the image reference passed in.
            Handle = new SpinnakerSafeBuffer(rawImage);

        }
    }
}
