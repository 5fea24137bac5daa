/*
 * Holds the video source of an opened file camera; disposing does nothing.
 */
using MelraLin.Collect.Core.Video;

namespace MelraLin.Collect.Video.VideoFileCam;

public sealed class OpenScope(VideoSourceFile videoSource) : IDisposable
{
  public void Dispose()
  {
  }

  public VideoSourceFile VideoSource { get; } = videoSource;
}
