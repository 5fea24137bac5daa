using System;
using System.ComponentModel;
using DirectShowLib;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
  /// <summary>
  /// DSVideoRendererSampleGrabberDefault
  /// </summary>
  public class DSVideoRendererSampleGrabberDefault : DSVideoRendererBase, ISampleGrabberCB
  {
    #region Private fields
    /// <summary>
    /// Sits downstream of the sample grabber so the stream has a terminating renderer; it is added,
    /// connected, removed and released together with VideoFilter.
    /// </summary>
    private IBaseFilter _nullRenderer;
    #endregion

    #region AcceptedVideoPixelFormat { get; set; }
    /// <summary>
    /// Gets or sets the video pixel format.
    /// </summary>
    /// <value>The video pixel format.</value>
    public VideoPixelFormat AcceptedVideoPixelFormat { get; set; }
    #endregion

    #region private IVideoElementRawBitmapPtr VideoElement { get; }
    
    /// <summary>
    /// Hides the base property with the raw-bitmap type; the constructor takes only that type, so
    /// the cast holds.
    /// </summary>
    private IVideoElementRawBitmapPtr VideoElement
    {
      get { return (IVideoElementRawBitmapPtr)base.VideoElement; }
    }

    #endregion

    #region Constructor: DSVideoRendererSampleGrabberDefault

    public DSVideoRendererSampleGrabberDefault(ISynchronizeInvoke owner, IVideoElementRawBitmapPtr element, IGraphVideo dsGraph)
      : base(owner, element, dsGraph)
    {
      // Each new graph invalidates the cached media type, so the next GetMediaType reads it again.
      Graph.GraphCreated += sender =>
      {
        DoUpdateInfo = true;
      };

      // Defaults to Bgra32, so ConfigFilters asks the grabber for that subtype unless it is
      // changed before Create.
      AcceptedVideoPixelFormat = VideoPixelFormat.Bgra32;
    }
    #endregion

    public int BufferCB(double sampleTime, IntPtr pBuffer, int bufferLen)
    {
      //Likely not to be used as it will be passed via SampleCB callback 
      return 0;
    }

    #region protected override void GetMediaType(IBaseFilter filter)
    /// <summary>
    /// Gets the type of the media.
    /// </summary>
    /// <param name="filter">The filter.</param>
    protected override void GetMediaType(IBaseFilter filter)
    {
      if (IsDisposed || Graph.IsDisposed)
        return;
      
      // Unlike the base version, this reads from the grabber's connected type on the calling
      // thread, with no marshalling to Owner.
      if (DoUpdateInfo)
      {
        var sampleGrabber = (ISampleGrabber)VideoFilter;
        
        var grabMediaType = new AMMediaType();
        var hr = sampleGrabber.GetConnectedMediaType(grabMediaType);
        DsError.ThrowExceptionForHR(hr);
        
        // The connected type is wrapped here and not freed here.
        ActualSourceMediaType = new MediaTypeDS(grabMediaType);

        Log.Video.Info("DSVideoRendererBase.GetMediaType: " + ActualSourceMediaType);

        DoUpdateInfo = false;
      }
    }
    #endregion
    #region public int SampleCB(double sampleTime, IMediaSample pSample); /// Callback for video samples - sends frame to VideoElement
    /// <summary>
    /// Samples the CB.
    /// </summary>
    /// <param name="sampleTime">The sample time.</param>
    /// <param name="pSample">The p sample.</param>
    /// <returns></returns>
    /// <exception cref="ApplicationException">
    /// </exception>
    public int SampleCB(double sampleTime, IMediaSample pSample)
    {
      // The sample is released whatever happens below, even when the element is null or a call
      // throws.
      try
      {
        if (VideoElement != null)//set the Texture directly
        {

          IntPtr ptrBuffer;
          int hr = pSample.GetPointer(out ptrBuffer);
          DsError.ThrowExceptionForHR(hr);

          int bufferSize = pSample.GetSize();
          int bufferDataLength = pSample.GetActualDataLength();

          long timeEnd;
          long timeStart;
          // Times are in 100 ns units, which equal TimeSpan ticks, so FromTicks converts them
          // directly.
          hr = pSample.GetTime(out timeStart, out timeEnd); //In 100-nanosecond units see http://msdn.microsoft.com/en-us/library/dd377192(VS.85).aspx
          DsError.ThrowExceptionForHR(hr);

          // Only reached when the format was cleared; it is then taken from the connected media
          // type, if that is known.
          if (AcceptedVideoPixelFormat == null)
          {
            if (ActualSourceMediaType != null)
            {
              AcceptedVideoPixelFormat = VideoPixelFormat.FromDSGuid(ActualSourceMediaType.AMMediaType.subType);
            }
            else
            {
              Log.Video.ErrorFormat(
                "DSVideoRendererSampleGrabberDefault.SampleCB: unable to get AcceptedVideoPixelFormat from the media sample");
            }
          }

          // BufferPtr points into the sample's memory, which is released in the finally block, so
          // the element must use the data before FrameReceived returns.
          var mediaSampleDS = new MediaSampleDS
            {
              BufferPtr = ptrBuffer,
              BufferSize = (uint) bufferSize,
              BufferUsedSize = (uint) bufferDataLength,
              MediaTimeStart = TimeSpan.FromTicks(timeStart),
              MediaTimeEnd = TimeSpan.FromTicks(timeEnd),
              MediaType = ActualSourceMediaType,
              IsSyncPoint = (pSample.IsSyncPoint() == 0),
              IsDiscontinuity = (pSample.IsDiscontinuity() == 0),
              IsPreroll = (pSample.IsPreroll() == 0),
            };

          VideoElement.FrameReceived(mediaSampleDS);
        }
      }
      finally
      {
        ComUtils.ReleaseComObject(ref pSample);
      }
      return 0;
    }
    #endregion

    #region public override void Create(IGraphBuilder CGraphBuilder); /// Create renderer that can be added to the graph
    /// <summary>
    /// Creates the specified _graph builder.
    /// </summary>
    /// <param name="CGraphBuilder">The C graph builder.</param>
    public override void Create(IGraphBuilder CGraphBuilder)
    {
      lock (this.Graph)
      {
        if (!Created)
        {
          // The grabber is configured before it joins a graph, because its media type must be set
          // before pins connect.
          VideoFilter = (IBaseFilter)new SampleGrabber();
          ConfigFilters(VideoFilter);

          _nullRenderer = (IBaseFilter)new NullRenderer();

          Created = true;
        }
      }
    }
    #endregion

    #region FilterConfigurator
    /// <summary>
    /// Configures the filters.
    /// </summary>
    /// <param name="videoFilter">The video filter.</param>
    private void ConfigFilters(IBaseFilter videoFilter)
    {
      var sampleGrabber = (ISampleGrabber)videoFilter;

      int hr;
      var grabMediaType = new AMMediaType();
      try
      {
        // A failure while setting the type is logged but not thrown, so the grabber then accepts
        // any type.
        grabMediaType.majorType = DirectShowLib.MediaType.Video;
        
        if (AcceptedVideoPixelFormat != null)
          grabMediaType.subType = AcceptedVideoPixelFormat.GetDSGuid();
        
        grabMediaType.formatType = FormatType.VideoInfo;

        hr = sampleGrabber.SetMediaType(grabMediaType);
        DsError.ThrowExceptionForHR(hr);
      }
      catch (Exception ex)
      {
        Log.Video.ErrorFormat("DSVideoRendererSampleGrabber: failed to set media type: {0}", ex);
      }
      finally
      {
        DsUtils.FreeAMMediaType(grabMediaType);
      }

      // Configure the samplegrabber
      hr = sampleGrabber.SetOneShot(false);
      DsError.ThrowExceptionForHR(hr);

      // Frames arrive through SampleCB (callback mode 0) and not from an internal buffer, so
      // buffering is off and the grabber runs continuously.
      hr = sampleGrabber.SetBufferSamples(false);
      DsError.ThrowExceptionForHR(hr);

      hr = sampleGrabber.SetCallback(this, 0);
      DsError.ThrowExceptionForHR(hr);

    }
    #endregion

    #region public override void Add(IGraphBuilder graphBuilder); /// Add renderer to graph
    /// <summary>
    /// Adds the renderer to the graph.
    /// </summary>
    /// <param name="graphBuilder">The _graph builder.</param>
    /// <exception cref="Exception">
    /// </exception>
    public override void Add(IGraphBuilder graphBuilder)
    {
      lock (this.Graph)
      {
        if (!InGraph)
        {
          // Base Add sets InGraph, so the null renderer is added on the same pass and the flag is
          // set again.
          base.Add(graphBuilder);

          int hr = graphBuilder.AddFilter(_nullRenderer, "VideoFilter: NullRenderer");
          DsError.ThrowExceptionForHR(hr);

          InGraph = true;
        }
      }
    } 
    #endregion

    #region public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, int i);
    /// <summary>
    /// <para>Connect </para>
    /// <para>DSVideoRendererSampleGrabber needs explicit connect</para>
    /// <para>There are two reason for this:</para>
    /// <para>- MediaType has to be non-null in RenderStream()</para>
    /// <para>- We don't want the null renderer to be automagically added; we need it to be connected manually</para>
    /// </summary>
    /// <param name="captureGraphBuilder2">The _capture graph builder2.</param>
    /// <param name="filter">The video / audio filter.</param>
    /// <param name="i">The stream index - 0 for video, 1 for audio in our setup</param>
    public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, int i)
    {
      lock (this.Graph)
      {
        if (!Connected)
        {
          int hr;

          // A null format means any type is accepted, so RenderStream gets no media type.
          if (AcceptedVideoPixelFormat == null)
          {
            hr = captureGraphBuilder2.RenderStream(null, null, filter, null, VideoFilter);
          }
          else
          {
            // We need a non-null media type or the illusion will break
            hr = captureGraphBuilder2.RenderStream(null, DirectShowLib.MediaType.Video, filter, null, VideoFilter);
          }

          DsError.ThrowExceptionForHR(hr);

          // The grabber's output is joined straight to the null renderer, so no other renderer is
          // inserted.
          hr = VideoFilter.ConnectDirect(_nullRenderer, 0, 0, null);
          DsError.ThrowExceptionForHR(hr);

          // Forces a fresh read of the media type for this connection.
          DoUpdateInfo = true;
          Connected = true;

          GetMediaType(VideoFilter);
        }
      }
    }
    #endregion

    #region public override void Disconnect()
    
    /// <summary>
      /// Disconnects the specified video element from the directshow graph.
      /// </summary>
      public override void Disconnect()
      {
        lock (this.Graph)
        {
          // Sending a null frame tells the element to drop its current frame before the pins go
          // away.
          VideoElement.FrameReceived(null);
          VideoElement.ClearFrame();

          base.Disconnect();
        }
      }
      #endregion

    #region public override void Destroy();
    /// <summary>
    /// Destroys renderer and release all resources
    /// </summary>
    public override void Destroy()
    {
      lock (this.Graph)
      {
        VideoElement.FrameReceived(null);
        VideoElement.ClearFrame();

        // Base Destroy runs Disconnect and Remove through their overrides, so the null renderer
        // also leaves the graph before it is released.
        base.Destroy();

        ComUtils.ReleaseComObject(ref _nullRenderer);
      }
    }
    #endregion

    #region public override void Remove(IGraphBuilder graphBuilder); /// Remove renderer to graph
    /// <summary>
    /// Removes the specified _graph builder.
    /// </summary>
    /// <param name="graphBuilder">The _graph builder.</param>
    public override void Remove(IGraphBuilder graphBuilder)
    {
      lock (this.Graph)
      {
        VideoElement.FrameReceived(null);
        VideoElement.ClearFrame();

        base.Remove(graphBuilder);

        // Runs even when base Remove returned early because the renderer was not in the graph.
        graphBuilder.RemoveFilter(_nullRenderer);
      }
    } 
    #endregion

    #region public override void Reset()
    /// <summary>
    /// Resets the renderer and clears the frame to plain black or alpha channel if supported
    /// </summary>
    public override void Reset()
    {
      lock (this.Graph)
      {
        this.VideoElement.FrameReceived(null);
        this.VideoElement.ClearFrame();

        base.Reset();
      }
    }
    #endregion
  }
}
