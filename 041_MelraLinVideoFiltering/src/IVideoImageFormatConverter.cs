/*
 * Declares a disposable image effect that converts video from an input media type to an output
 * media type.
 */
using System;
using MelraLin.Collect.Core.Video;
using SharpDX;

namespace MelraLin.Video.Filtering
{
  public interface IVideoImageFormatConverter : IVideoImageEffect, IDisposable
  {


    VideoMediaType InputMediaType { get; }

    VideoMediaType OutputMediaType { get; }

  }
}
