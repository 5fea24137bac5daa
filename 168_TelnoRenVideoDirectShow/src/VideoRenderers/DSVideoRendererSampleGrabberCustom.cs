using System;
using System.ComponentModel;
using System.Diagnostics;
using DirectShowLib;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
  /// <summary>
  /// Sample grabber renderer that hands each frame to its element together with the image
  /// processing transforms of the video source (rotation, flip, ...), so the element applies them.
  /// With TimeStampManually the frames are stamped with the time since the first frame after the
  /// renderer was connected, instead of the time stamps the source put on them.
  /// </summary>
  public class DSVideoRendererSampleGrabberCustom : DSVideoRendererSampleGrabberDefault, ISampleGrabberCB
  {
    private readonly Stopwatch _manualClock = new Stopwatch();

    public DSVideoRendererSampleGrabberCustom(ISynchronizeInvoke owner, IVideoElementRawBitmapPtr element, IGraphVideo dsGraph, ImageProcessingTransforms imageProcessingTransforms)
      : base(owner, element, dsGraph)
    {
      ImageProcessingTransforms = imageProcessingTransforms;
    }

    /// <summary>The transforms every frame carries to the element.</summary>
    public ImageProcessingTransforms ImageProcessingTransforms { get; set; }

    /// <summary>Stamp frames with their own clock instead of the source's time stamps.</summary>
    public bool TimeStampManually { get; set; }

    private IVideoElementRawBitmapPtr RawElement
    {
      get { return (IVideoElementRawBitmapPtr)VideoElement; }
    }

    public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, int i)
    {
      _manualClock.Reset();
      base.Connect(captureGraphBuilder2, filter, i);
    }

    /// <summary>
    /// Callback for video samples: sends the frame, with the transforms, to the element. The sample
    /// is released whatever happens.
    /// </summary>
    public new int SampleCB(double sampleTime, IMediaSample pSample)
    {
      try
      {
        if (RawElement != null)
        {
          IntPtr ptrBuffer;
          int hr = pSample.GetPointer(out ptrBuffer);
          DsError.ThrowExceptionForHR(hr);
          long timeStart, timeEnd;
          if (TimeStampManually)
          {
            if (!_manualClock.IsRunning)
              _manualClock.Start();
            timeStart = _manualClock.Elapsed.Ticks;
            timeEnd = timeStart;
          }
          else
          {
            hr = pSample.GetTime(out timeStart, out timeEnd);
            DsError.ThrowExceptionForHR(hr);
          }
          if (AcceptedVideoPixelFormat == null && ActualSourceMediaType != null)
          {
            AcceptedVideoPixelFormat = VideoPixelFormat.FromDSGuid(ActualSourceMediaType.AMMediaType.subType);
          }
          var mediaSampleDS = new MediaSampleDS
            {
              BufferPtr = ptrBuffer,
              BufferSize = (uint)pSample.GetSize(),
              BufferUsedSize = (uint)pSample.GetActualDataLength(),
              MediaTimeStart = TimeSpan.FromTicks(timeStart),
              MediaTimeEnd = TimeSpan.FromTicks(timeEnd),
              MediaType = ActualSourceMediaType,
              MediaTypeDS = ActualSourceMediaType,
              ProcessingTransforms = ImageProcessingTransforms,
              IsSyncPoint = (pSample.IsSyncPoint() == 0),
              IsDiscontinuity = (pSample.IsDiscontinuity() == 0),
              IsPreroll = (pSample.IsPreroll() == 0),
            };
          RawElement.FrameReceived(mediaSampleDS);
        }
      }
      finally
      {
        ComUtils.ReleaseComObject(ref pSample);
      }
      return 0;
    }
  }
}
