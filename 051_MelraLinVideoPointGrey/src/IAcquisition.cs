using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;

namespace MelraLin.Video.PointGrey;

/// <summary>
/// Acquisition contract: configure with SetConfig before calling Start, and dispose to release the
/// camera.
/// </summary>
internal interface IAcquisition : IDisposable
{
    /// <summary>
    /// Sets the <see cref="fc2Config"/> for the current camera.
    /// </summary>
    /// <param name="config">Configuration to set for the camera.</param>
    /// <returns>The configuration the camera uses after the call to <see cref="SetConfig"/>.</returns>
    fc2Config SetConfig(fc2Config config);

    /// <summary>
    /// Starts the acquisition of images.
    /// </summary>
    /// <returns>A <see cref="TimeSpan"/> indicating the timestamp of the images to measure temporal differences.</returns>
    /// <seealso cref="SetConfig(fc2Config)"/>
    TimeSpan Start();
}
