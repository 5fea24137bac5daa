/*
 * Builds a DirectShow graph that takes frames from a source filter supplied by a bridge
 * controller, writes them to an AVI file and also feeds any attached video renderers. Creation
 * prepares an infinite tee and a deinterlace filter, obtains the bridge source and then removes it
 * from the graph. Rendering re-adds the source and chains it through an optional decoder and the
 * deinterlacer into the tee. One branch of the tee goes through an encoder and an AVI mux to a
 * file writer, and the renderers connect to the tee as well. Setting DestinationFileName derenders
 * the graph, so the next render uses the new file.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.ControlClasses;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.GraphClasses
{
  public class DSGraphGMFRender : DSGraph, IGraphCaptureToFile
  {
    public IBaseFilter SourceFilter
    {
      get
      {
        return _cSourceFilter;
      }
    }
    
    /// <summary>
    /// Output path that customGraphRendering reads, so a change takes effect on the next render.
    /// </summary>
    string destFilename = "C:\\captest.avi";
    /// <summary>
    /// GMF Capture Constructor.  
    /// </summary>
    /// <param name="comOwner">The owner of the COM object this wraps</param>
    /// <param name="windowMessageHandler">The owner of the window that receives events from the COM object this wraps</param>
    /// <param name="pController">The GMF Controller that that holds the captured frames</param>
    /// <param name="pSourceGraphSinkFilter">The source filter that will be provide the frames to this graph</param>
    /// <param name="clock">The clock used for frame timestamping</param>
    /// <param name="sharedDataFileName">The filename used for common configuration info</param>
    public DSGraphGMFRender(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IDShowStreamGMFBridgeController pController, IBaseFilter pSourceGraphSinkFilter, IReferenceClock clock, string sharedDataFileName)
      : base(comOwner, windowMessageHandler)
    {
      _cGraphClock = clock;
      _cGMFController = pController;
      _cSourceGraphSinkFilter = pSourceGraphSinkFilter;
      this.sharedDataFileName = sharedDataFileName;
    }

    /// <summary>
    /// The filename used to save the captured video
    /// </summary>
    public string DestinationFileName
    {
      [Synchronization(SynchronizationType.ByValue)]
      get
      {
        return destFilename;
      }
      [Synchronization(SynchronizationType.Blocking)]
      set
      {
        destFilename = value;
        // Tears down the rendered chain so that the next rendering creates a file writer with the
        // new name.
        derenderGraph();
      }
    }

    /// <summary>
    /// Enables the decoder, deinterlacer and encoder steps in rendering; when false, the source
    /// feeds the tee directly and no compressor is created.
    /// </summary>
    bool USE_VIDEODECODER = true;

    protected override bool customGraphCreation()
    {
      bool ret = base.customGraphCreation();

      _cTeeFilter = new InfTee() as IBaseFilter;

      try
      {
        // A missing deinterlace filter is fatal and surfaces as MissingDShowFilterException.
        _cDeinterlaceFilter = new DShowDeinterlaceFilter() as IBaseFilter;
      }
      catch (Exception)
      {
        throw new MissingDShowFilterException("Failed to create DShowTransformFilter");
      }

      //because the source filter must exist within the filtergraph already
      int hr = _cGMFController.InsertSourceFilter(_cSourceGraphSinkFilter, _cGraphBuilder, out _cSourceFilter);
      if (hr < 0)
        Marshal.ThrowExceptionForHR(hr);
      //then remove it to protect its unique ownership
      _cGraphBuilder.RemoveFilter(_cSourceFilter);

      return ret;
    }

    protected override bool customGraphDestruction()
    {
      bool ret = base.customGraphDestruction();

      // The source filter, tee and deinterlacer outlive derendering and are released only here, so
      // the graph can be rendered repeatedly.
      ReleaseComObject(ref _cSourceFilter);

      ReleaseComObject(ref _cTeeFilter);
      ReleaseComObject(ref _cDeinterlaceFilter);
      ReleaseComObject(ref _cTransformFilter);

      return ret;
    }

    protected override bool customDispose()
    {
      bool ret = base.customDispose();

      // Only clears the references to the constructor arguments; unlike the filters, they are not
      // passed to ReleaseComObject.
      _cSourceGraphSinkFilter = null;
      _cGMFController = null;
      _cGraphClock = null;
      return ret;
    }

    protected override bool customGraphRendering()
    {
      bool ret = base.customGraphRendering();

      int hr;

      IBaseFilter lastDSHOWFilterInChain = null;
      bool useDeinterlaceFilter = true;

      hr = _cGraphBuilder.AddFilter(_cSourceFilter, "GMF Source");
      if (hr < 0)
        Marshal.ThrowExceptionForHR(hr);
      lastDSHOWFilterInChain = _cSourceFilter;

      if (USE_VIDEODECODER)
      {
        _cDecoderFilter = new FFDShowDec() as IBaseFilter;
        if (_cDecoderFilter != null)
        {
          // Decoder failures are ignored, so if the decoder cannot be added or connected the chain
          // continues from the source and the deinterlacer attaches to that tail.
          try
          {
            hr = _cGraphBuilder.AddFilter(_cDecoderFilter, "Video Decoder");
            if (hr < 0)
              Marshal.ThrowExceptionForHR(hr);
            else
            {
              hr = _cCaptureGraphBuilder2.RenderStream(null, null, lastDSHOWFilterInChain, null, _cDecoderFilter);
              if (hr < 0)
              {
                Marshal.ThrowExceptionForHR(hr);
              }
              lastDSHOWFilterInChain = _cDecoderFilter;
            }
          }
          catch (Exception) { /*SKIP IT*/ }
        }

        if (useDeinterlaceFilter && _cDeinterlaceFilter != null)
        {
          hr = _cGraphBuilder.AddFilter(_cDeinterlaceFilter, "Video Deinterlace Filter");
          if (hr < 0)
            Marshal.ThrowExceptionForHR(hr);
          else
          {
            hr = _cCaptureGraphBuilder2.RenderStream(null, null, lastDSHOWFilterInChain, null, _cDeinterlaceFilter);
            if (hr < 0)
            {
              Marshal.ThrowExceptionForHR(hr);
            }

            lastDSHOWFilterInChain = _cDeinterlaceFilter;
          }
        }
      }

      if (_cTeeFilter != null)
      {
        hr = _cGraphBuilder.AddFilter(_cTeeFilter, "Video InfTee");
        DsError.ThrowExceptionForHR(hr);
      }

      // Everything upstream ends in the tee, which fans the stream out to the file branch and to
      // the renderers.
      hr = _cCaptureGraphBuilder2.RenderStream(null, null, lastDSHOWFilterInChain, null, _cTeeFilter);
      if (hr < 0)
      {
        Marshal.ThrowExceptionForHR(hr);
      }
      lastDSHOWFilterInChain = _cTeeFilter;

      // The mux and writer are added before the encoder, but the connection order comes from the
      // RenderStream calls below, not from the order filters are added.
      _cMuxFilter = new AviDest() as IBaseFilter;
      if (_cMuxFilter != null)
      {
        hr = _cGraphBuilder.AddFilter(_cMuxFilter, "Mux");
        if (hr < 0)
          Marshal.ThrowExceptionForHR(hr);
      }

      _cFileWriterFilter = new FileWriter() as IBaseFilter;
      IFileSinkFilter fileSink = _cFileWriterFilter as IFileSinkFilter;

      if (fileSink != null)
        hr = fileSink.SetFileName(destFilename, null);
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

      if (USE_VIDEODECODER)
      {
        try
        {
          _cCompressorFilter = new FFDShowEnc() as IBaseFilter;
          if (_cCompressorFilter != null)
          {
            hr = _cGraphBuilder.AddFilter(_cCompressorFilter, "Video Compressor");
            DsError.ThrowExceptionForHR(hr);
          }
        }
        catch (Exception)
        {
          throw new MissingDShowFilterException("Failed to create/add FFDShowEnc filter");
        }
      }

      // Routes the tee through the compressor into the mux, then connects the mux to the file
      // writer.
      hr = _cCaptureGraphBuilder2.RenderStream(null, null, _cTeeFilter, _cCompressorFilter, _cMuxFilter);
      if (hr < 0)
      {
        Marshal.ThrowExceptionForHR(hr);
      }
      hr = _cCaptureGraphBuilder2.RenderStream(null, null, _cMuxFilter, null, _cFileWriterFilter);
      if (hr < 0)
      {
        Marshal.ThrowExceptionForHR(hr);
      }

      // Renderers are created and added under the lock on their list, then connected to the tee
      // only if any exist.
      lock (_videoRenderers.renderers)
      {
        _videoRenderers.CreateAll();
        _videoRenderers.AddAll(_cGraphBuilder);
      }

      if (_videoRenderers.Count() > 0)
        _videoRenderers.ConnectAll(_cCaptureGraphBuilder2, _cTeeFilter);

      // Records the media type of the source's output connection, first freeing any type kept from
      // a previous render.
      IPin outpin = DsFindPin.ByDirection(_cSourceFilter, PinDirection.Output, 0);
      if (outpin != null)
      {
        if (VideoSourceAMMediaType != null)
          DsUtils.FreeAMMediaType(VideoSourceAMMediaType);
        VideoSourceAMMediaType = new AMMediaType();
        outpin.ConnectionMediaType(VideoSourceAMMediaType);
      }

      return ret;
    }

    /// <summary>
    /// Undoes the per-render work: renderers are cleaned up under the same lock, then the filters
    /// created during rendering are released.
    /// </summary>
    protected override bool customGraphDerendering()
    {
      bool ret = base.customGraphDerendering();

      lock (_videoRenderers.renderers)
      {
        _videoRenderers.Cleanup();
      }

      ReleaseComObject(ref _cCompressorFilter);
      ReleaseComObject(ref _cDecoderFilter);
      ReleaseComObject(ref _cFileWriterFilter);
      ReleaseComObject(ref _cMuxFilter);

      return ret;
    }


    IBaseFilter _cTeeFilter;
    IBaseFilter _cDeinterlaceFilter;
    IBaseFilter _cTransformFilter;
    IBaseFilter _cCompressorFilter;
    IBaseFilter _cSourceFilter;
    IBaseFilter _cDecoderFilter;
    IBaseFilter _cFileWriterFilter;
    IBaseFilter _cMuxFilter;

    IDShowStreamGMFBridgeController _cGMFController;

    IBaseFilter _cSourceGraphSinkFilter;
    readonly string sharedDataFileName;
  }
}
