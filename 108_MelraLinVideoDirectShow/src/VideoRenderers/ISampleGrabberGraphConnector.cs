/*
 * Resets the sample grabber's format preference (bool result) or renders its stream (int result).
 */
using System;

namespace MelraLin.Video.DirectShow.VideoRenderers;

public interface ISampleGrabberGraphConnector
{
    public bool TryResetFormatPreference();
    public Int32 RenderStream();
}
