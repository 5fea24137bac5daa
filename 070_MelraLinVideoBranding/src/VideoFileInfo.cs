/*
 * A plain record of a video file's duration, frame rate, resolution, optional audio stream index
 * and temp-file flag.
 */
using System.IO;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Branding;

internal struct VideoFileInfo
{
    public TimeSpan Duration;
    public FileInfo File;
    public double FrameRate;
    public bool IsTempFile;
    public Size Resolution;
    public int? AudioStreamIndex;
}
