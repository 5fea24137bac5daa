/*
 * Encodes an in-memory list of video frames into an AVI file through a DirectShow graph. Frames
 * are sorted by timestamp when assigned. Graph creation builds a sample-pushing source filter and,
 * if frames are already set, gives it a bitmap media type taken from the first frame and registers
 * this object as its sample callback. Rendering chains that source through an ffdshow encoder, an
 * AVI mux and a file writer that writes to OutputFilename. While the graph runs, each
 * SampleCallback converts the next frame into the sample and raises frame and progress events, and
 * the graph's Complete event stops the graph and raises EncodingComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.ControlClasses;
using TelnoRen.Video.Interfaces;
using System.Windows.Media;
using System.Linq;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Present.Dialogs;

namespace TelnoRen.Video.DirectShow.GraphClasses
{
  public class DSGraphEncodeFrames : DSGraph, IGenericSampleCB, IGraphEncodeFrames
  {
    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check,
    /// including from the sample callback.
    /// </summary>
    event Action encodingComplete = delegate { };
    public event Action EncodingComplete
    {
      add { encodingComplete += value; }
      remove { encodingComplete -= value; }
    }
    event Action<double> encodingProgress = delegate { };
    public event Action<double> EncodingProgress
    {
      add { encodingProgress += value; }
      remove { encodingProgress -= value; }
    }
    event Action<IVideoFramePtr> encodingFrame = delegate { };
    public event Action<IVideoFramePtr> EncodingFrame
    {
      add { encodingFrame += value; }
      remove { encodingFrame -= value; }
    }

    public DSGraphEncodeFrames(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler)
      : base(comOwner, windowMessageHandler)
    {
      FramesPerSecond = 90;
      _convertToFormat = PixelFormats.Bgr24;
    }

    /// <summary>
    /// Average spacing between consecutive frame timestamps, with each difference divided by Count
    /// - 1 before it is added. For stamps of 0, 100 and 300 ticks this gives 100/2 + 200/2 = 150
    /// ticks. With a single frame the loop never runs and the result is zero; because it reads
    /// VideoFrames[0], frames must be set and non-empty.
    /// </summary>
    protected TimeSpan TimePerFrame
    {
      get
      {
        TimeSpan ret = TimeSpan.Zero;
        TimeSpan previous = VideoFrames[0].TimeStamp;
        for (int i = 1; i < VideoFrames.Count; i++)
        {
          long diff = VideoFrames[i].TimeStamp.Ticks - previous.Ticks;
          ret += TimeSpan.FromTicks(diff / (VideoFrames.Count - 1));
          previous = VideoFrames[i].TimeStamp;
        }
        return ret;
      }
    }

    public int FramesPerSecond { get; set; }

    /// <summary>
    /// Resets the delivered counter so a new run starts from the first frame; Run is only attempted
    /// when frames exist, so an unset or empty list returns false.
    /// </summary>
    public bool StartEncoding()
    {
      _videoFramesDelivered = 0;
      return VideoFrames != null && VideoFrames.Count > 0 && Run();
    }

    public void StopEncoding()
    {
      Stop();
    }

    List<IVideoFramePtr> _videoFrames;
    public IList<IVideoFramePtr> VideoFrames
    {
      set
      {
        // Copies the incoming list and sorts it by timestamp, so later changes to the caller's
        // list do not reach the encoder and delivery order follows time rather than input order.
        _videoFrames = new List<IVideoFramePtr>(value);
        _videoFrames.Sort((a, b) => a.TimeStamp.CompareTo(b.TimeStamp));
      }
      get { return _videoFrames; }
    }

    public string OutputFilename { get; set; }

    protected override void customHandleGraphEvent(EventCode ec)
    {
      base.customHandleGraphEvent(ec);
      // On completion the graph is stopped before EncodingComplete is raised, so handlers see a
      // stopped graph.
      if (ec == EventCode.Complete)
      {
        Stop();
        encodingComplete();
      }
    }
    /// <summary>
    /// Index of the next frame to deliver, which is also the number of frames already pushed in
    /// this run.
    /// </summary>
    int _videoFramesDelivered;

    /// <summary>
    /// Fills one media sample per call with the next frame, and times come from the frame index.
    /// With 150 ticks per frame, index 3 gets start 450 and end 600 in 100 ns units. After 3 of 4
    /// frames, progress is 0.75. The sample is released in finally on every path.
    /// </summary>
    public int SampleCallback(IMediaSample pSample)
    {
      int hr;
      try
      {
        if (_videoFramesDelivered < VideoFrames.Count)
        {
          IntPtr buffer;
          hr = pSample.GetPointer(out buffer);
          DsError.ThrowExceptionForHR(hr);
          hr = pSample.SetSyncPoint(true);
          DsError.ThrowExceptionForHR(hr);
          int length = pSample.GetSize();
          DsLong startTime = new DsLong(_videoFramesDelivered * TimePerFrame.Ticks);
          DsLong endTime = new DsLong((long)startTime + TimePerFrame.Ticks);
          hr = pSample.SetTime(startTime, endTime);
          DsError.ThrowExceptionForHR(hr);
          var vframe = VideoFrames[_videoFramesDelivered];
          // Converts the frame into the target pixel format directly in the sample buffer, bounded
          // by the buffer's size.
          PixelConverter.Convert(_convertToFormat, vframe, buffer, (uint)length, true);
          hr = pSample.SetActualDataLength(length);
          DsError.ThrowExceptionForHR(hr);
          encodingFrame(VideoFrames[_videoFramesDelivered]);
          _videoFramesDelivered++;

          double progress = (double)_videoFramesDelivered / (double)VideoFrames.Count;
          encodingProgress(progress);
        }
        else
        {
          hr = 1; // S_FALSE;
        }
      }
      catch (Exception ex)
      {
        // Any failure while filling a sample returns its failure HRESULT, so the stream aborts with
        // an error rather than raising an exception in the streaming thread.
        hr = Marshal.GetHRForException(ex);
        if (hr >= 0)
          hr = unchecked((int)0x80004005); // E_FAIL
      }
      finally
      {
        Marshal.ReleaseComObject(pSample);
      }
      return hr;
    }

    /// <summary>
    /// Target pixel format for pushed samples, set to 24-bit BGR in the constructor; it is used
    /// both for the media type and for the per-sample conversion.
    /// </summary>
    PixelFormat _convertToFormat;
    protected override bool customGraphCreation()
    {
      bool ret = base.customGraphCreation();

      try
      {
        // A failure creating the source filter or finding its first output pin shows a dialog and
        // makes creation return false.
        _cVideoSourceFilter = new GenericSampleSourceFilter() as IBaseFilter;

        _cVideoSourceOutputPin = DsFindPin.ByDirection(_cVideoSourceFilter, PinDirection.Output, 0);

        try
        {
          ConfigurePusher((_cVideoSourceOutputPin as IGenericSampleConfig));
        }
        catch { }
      }
      catch
      {
        MessageDialog.ShowErrorDialog("Missing video filter", string.Format("Could not find the DShowCsSourceFilter video filter\n \n Please reinstall or contact support."));
        return false;
      }

      return ret;
    }

    /// <summary>
    /// Does nothing when no frames are set, so VideoFrames must be assigned before the graph is
    /// created. The header describes an uncompressed bitmap of the first frame's size; for 24 bits
    /// at 640x480, ImageSize is 3 * 640 * 480 = 921600 bytes.
    /// </summary>
    void ConfigurePusher(IGenericSampleConfig config)
    {
      if (VideoFrames != null && VideoFrames.Count > 0)
      {
        var frame = VideoFrames[0];
        BitmapInfoHeader bmi = new BitmapInfoHeader();
        bmi.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
        bmi.Width = (int)frame.Width;
        bmi.Height = (int)frame.Height;
        bmi.Planes = 1;
        bmi.BitCount = (short)_convertToFormat.BitsPerPixel;
        bmi.Compression = 0;
        bmi.ImageSize = (_convertToFormat.BitsPerPixel / 8) * (int)frame.Width * (int)frame.Height;
        bmi.XPelsPerMeter = 0;
        bmi.YPelsPerMeter = 0;
        bmi.ClrUsed = 0;
        bmi.ClrImportant = 0;
        // The frame duration passed here is the same TimePerFrame that SampleCallback uses for
        // sample timestamps.
        int hr = config.SetMediaTypeFromBitmap(bmi, TimePerFrame.Ticks);
        if (hr < 0)
          Marshal.ThrowExceptionForHR(hr);
        hr = config.SetBitmapCB(this);
        if (hr < 0)
          Marshal.ThrowExceptionForHR(hr);
      }
    }

    protected override bool customGraphRendering()
    {
      bool ret = base.customGraphRendering();

      int hr;

      hr = _cGraphBuilder.AddFilter(_cVideoSourceFilter, "Video Push Bitmap Source");
      if (hr < 0)
        Marshal.ThrowExceptionForHR(hr);

      // Tracks the tail of the chain; each ConnectFilter call renders from the tail into the next
      // filter and then advances it, so the stream order is encoder, mux, writer.
      IBaseFilter lastFilterInChain = _cVideoSourceFilter;

      try
      {
        _cCompressorFilter = new FFDShowEnc() as IBaseFilter;
        if (_cCompressorFilter != null)
        {
          hr = _cGraphBuilder.AddFilter(_cCompressorFilter, "ffdshow video encoder");
          DsError.ThrowExceptionForHR(hr);
        }
      }
      catch (Exception)
      {
        throw new MissingDShowFilterException("Failed to create/add video encoder filter");
      }

      ConnectFilter(ref lastFilterInChain, _cCompressorFilter);

      _cMuxFilter = new AviDest() as IBaseFilter;
      if (_cMuxFilter != null)
      {
        hr = _cGraphBuilder.AddFilter(_cMuxFilter, "Mux");
        if (hr < 0)
          Marshal.ThrowExceptionForHR(hr);
      }

      ConnectFilter(ref lastFilterInChain, _cMuxFilter);

      _cFileWriterFilter = new FileWriter() as IBaseFilter;
      IFileSinkFilter fileSink = _cFileWriterFilter as IFileSinkFilter;

      // Without a file sink interface no output file can be named, so rendering returns false.
      if (fileSink != null)
        hr = fileSink.SetFileName(OutputFilename, null);
      else
        return false;

      if (hr < 0)
        Marshal.ThrowExceptionForHR(hr);

      if (_cFileWriterFilter != null)
      {
        hr = _cGraphBuilder.AddFilter(_cFileWriterFilter, "File Writer");
        if (hr < 0)
          Marshal.ThrowExceptionForHR(hr);
      }

      ConnectFilter(ref lastFilterInChain, _cFileWriterFilter);

      return true;
    }

    private IBaseFilter CreateFilter(Guid category, string friendlyname)
    {
      object source = null;
      Guid iid = typeof(IBaseFilter).GUID;
      foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
      {
        if (device.Name.CompareTo(friendlyname) == 0)
        {
          device.Mon.BindToObject(null, null, ref iid, out source);
          break;
        }
      }
      return (IBaseFilter)source;
    }

    /// <summary>
    /// Renders the stream from the current tail into filter and makes filter the new tail; a
    /// failing HRESULT throws.
    /// </summary>
    private void ConnectFilter(ref IBaseFilter lastFilterInChain, IBaseFilter filter)
    {
      int hr;
      hr = _cCaptureGraphBuilder2.RenderStream(null, null, lastFilterInChain, null, filter);
      if (hr < 0)
      {
        Marshal.ThrowExceptionForHR(hr);
      }
      lastFilterInChain = filter;
    }

    /// <summary>
    /// Same as the overload above, but routes the stream through filter1 and leaves filter2 as the
    /// new tail.
    /// </summary>
    private void ConnectFilter(ref IBaseFilter lastFilterInChain, IBaseFilter filter1, IBaseFilter filter2)
    {
      int hr;
      hr = _cCaptureGraphBuilder2.RenderStream(null, null, lastFilterInChain, filter1, filter2);
      if (hr < 0)
      {
        Marshal.ThrowExceptionForHR(hr);
      }
      lastFilterInChain = filter2;
    }

    /// <summary>
    /// Releases only the filters created during rendering; the source filter and its pin survive
    /// until graph destruction, so the graph can be rendered again.
    /// </summary>
    protected override bool customGraphDerendering()
    {
      bool ret = base.customGraphDerendering();

      if (VideoSourceAMMediaType != null)
        DsUtils.FreeAMMediaType(VideoSourceAMMediaType);

      ReleaseComObject(ref _cCompressorFilter);
      ReleaseComObject(ref _cFileWriterFilter);
      ReleaseComObject(ref _cMuxFilter);
      return ret;
    }
    
    protected override bool customGraphDestruction()
    {
      bool ret = base.customGraphDestruction();

      ReleaseComObject(ref _cVideoSourceOutputPin);
      ReleaseComObject(ref _cVideoSourceFilter);

      return ret;
    }

    IBaseFilter _cCompressorFilter;
    IBaseFilter _cFileWriterFilter;
    IBaseFilter _cMuxFilter;

    protected IBaseFilter _cVideoSourceFilter;
    IPin _cVideoSourceOutputPin;
  }
}
