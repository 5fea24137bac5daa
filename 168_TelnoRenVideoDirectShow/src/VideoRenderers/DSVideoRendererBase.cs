using System;
using System.ComponentModel;
using DirectShowLib;
using DirectShowLib.Utils;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{

  #region DSVideoRendererBaseBase base class

  /// <summary>
  /// Shared lifecycle for renderers: Create, then Add, Connect, Disconnect, Remove, Destroy. Every
  /// public step locks on Graph, so steps on one graph run one at a time and nested calls re-enter
  /// the same monitor.
  /// </summary>
  public abstract class DSVideoRendererBaseBase
  {
    //----------------------------------------------
    // Public properties (to all renderers)
    //----------------------------------------------

    #region public bool InGraph { get; protected set; }
    /// <summary>
    /// Gets a value indicating whether [in graph].
    /// </summary>
    /// <value><c>true</c> if [in graph]; otherwise, <c>false</c>.</value>
    public bool InGraph { get; protected set; }
    #endregion

    #region public bool Connected { get; protected set; }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="DSVideoRendererBaseBase"/> is connected.
    /// </summary>
    /// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
    public bool Connected { get; protected set; }
    #endregion

    #region public IVideoElement VideoElement { get; protected set; }
    /// <summary>
    /// Gets or sets the video element.
    /// </summary>
    /// <value>The video element.</value>
    public IVideoElement VideoElement { get; protected set; }
    #endregion

    #region public IBaseFilter VideoFilter { get; protected set; }
    /// <summary>
    /// Gets or sets the video filter.
    /// </summary>
    /// <value>The video filter.</value>
    public IBaseFilter VideoFilter { get; protected set; }
    #endregion

    //----------------------------------------------
    // Public properties (specific to DS renderers)
    //----------------------------------------------
    #region protected ISynchronizeInvoke Owner { get; set; }
    /// <summary>
    /// Gets or sets the owner.
    /// </summary>
    /// <value>The owner.</value>
    protected ISynchronizeInvoke Owner { get; set; }
    #endregion

    #region protected IGraphBuilder GraphBuilder { get; private set; }
    /// <summary>
    /// Gets or sets the graph.
    /// </summary>
    /// <value>The graph.</value>
    protected IGraphBuilder GraphBuilder { get; private set; }
    #endregion

    #region protected bool Created { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="DSVideoRendererBaseBase"/> is created.
    /// </summary>
    /// <value><c>true</c> if created; otherwise, <c>false</c>.</value>
    protected bool Created { get; set; }
    #endregion

    #region public IGraphVideo Graph { get; protected set; }
    /// <summary>
    /// Gets or sets the graph.
    /// </summary>
    /// <value>The graph.</value>
    public IGraphVideo Graph { get; protected set; }
    #endregion
    
    //----------------------------------------------
    // Protected Fields and properties
    //----------------------------------------------
    #region protected bool IsDisposed = false; /// True if already disposed; otherwise false
    protected bool IsDisposed = false;
    #endregion

    #region Constructor: DSVideoRendererBaseBase
    /// <summary>
    /// Initializes a new instance of the <see cref="DSVideoRendererBaseBase"/> class.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="element">The element.</param>
    /// <param name="dsGraph">The graph.</param>
    protected DSVideoRendererBaseBase(ISynchronizeInvoke owner, IVideoElement element, IGraphVideo dsGraph)
    {
      // All three are required because every later step locks on Graph and Owner is used to
      // marshal calls onto its thread.
      if (owner == null)
        throw new ArgumentNullException("owner");
      if (element == null)
        throw new ArgumentNullException("element");
      if (dsGraph == null)
        throw new ArgumentNullException("dsGraph");

      Owner = owner;
      Graph = dsGraph;
      VideoElement = element;
      // The filter stays null until a subclass's Create assigns it; Destroy calls a release on it
      // after checking only Created.
      VideoFilter = null;
    } 
    #endregion

    #region public abstract void Create(IGraphBuilder graphBuilder); /// Create renderer that can be added to the graph
    /// <summary>
    /// Creates the specified _graph builder.
    /// </summary>
    /// <param name="graphBuilder">The graph builder.</param>
    public abstract void Create(IGraphBuilder graphBuilder); 
    #endregion
    #region public abstract void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, int i);
    /// <summary>
    /// Connects the specified capture graph builder2.
    /// </summary>
    /// <param name="captureGraphBuilder2">The capture graph builder2.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="i">The i.</param>
    public abstract void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, int i);
    #endregion



    #region public virtual void Disconnect() /// Disconnect the renderer from the graph. The renderer stays in the graph.
    /// <summary>
    /// Disconnects the specified video element from the directshow graph.
    /// </summary>
    public virtual void Disconnect()
    {
      lock (this.Graph)
      { 
        // Repeat calls do nothing, so Remove and Destroy may call Disconnect without checking
        // state first.
        if (!Connected)
          return;

        if (VideoFilter != null)
        {
          // Only pin connections are broken; the filter stays in the graph and InGraph is left
          // unchanged.
          FilterGraphTools.DisconnectPins(VideoFilter);
        }

        if (VideoElement != null)
          VideoElement.ClearFrame();

        // Set only after pins are gone and the frame is cleared, so an exception above leaves
        // Connected true and a later call retries.
        Connected = false;
      }
    }
    #endregion

    #region public virtual void Reset() /// Resets (clears) the renderer without disconnecting it
    /// <summary>
    /// Clear the frame
    /// </summary>
    public virtual void Reset()
    {
      lock (this.Graph)
      {
        if (VideoElement != null)
          VideoElement.ClearFrame();
      }
    }
    #endregion
    #region public virtual void Add(IGraphBuilder graphBuilder); /// Add renderer to graph
    /// <summary>
    /// Adds the renderer to the graph.
    /// </summary>
    /// <param name="graphBuilder">The graph builder.</param>
    /// <exception cref="Exception">
    /// </exception>
    public virtual void Add(IGraphBuilder graphBuilder)
    {
      lock (this.Graph)
      {
        if (!InGraph)
        {
          // VideoFilter must be non-null here, because its name is read for the graph entry.
          int hr = graphBuilder.AddFilter(VideoFilter, "VideoRenderer: " + VideoFilter.GetName(""));
          DsError.ThrowExceptionForHR(hr);
          
          // Set only after AddFilter succeeds, since ThrowExceptionForHR throws on a failing
          // HRESULT and leaves the state unchanged.
          InGraph = true;
          // Remembered so Remove can refuse a different builder and Destroy knows which graph to
          // leave.
          this.GraphBuilder = graphBuilder;
        }
      }
    }
    #endregion

    #region public virtual void Destroy(); /// Destroy renderer and release all resources
    /// <summary>
    /// Destroys this instance and releases all resources
    /// </summary>
    public virtual void Destroy()
    {
      lock (this.Graph)
      {
        // Without Created there is no filter to release, so Destroy on a renderer never created,
        // or already destroyed, returns early.
        if (!Created)
          return;

        // Order matters: pins are broken, then the filter leaves the graph, and only then is the
        // COM object released.
        Disconnect();

        if (GraphBuilder != null)
          Remove(GraphBuilder);

        ComUtils.ReleaseComObject(VideoFilter);
        VideoFilter = null;

        Created = false;
      }

    }
    #endregion

    #region public virtual void Remove(IGraphBuilder graphBuilder); /// Remove from graph
    /// <summary>
    /// Removes the specified graph builder.
    /// </summary>
    /// <param name="graphBuilder">The graph builder.</param>
    /// <exception cref="Exception">
    /// </exception>
    public virtual void Remove(IGraphBuilder graphBuilder)
    {
      lock (this.Graph)
      {
        if (!InGraph)
          return;

        Disconnect();

        if (VideoElement != null)
          VideoElement.ClearFrame();

        // This check comes after Disconnect and ClearFrame, so a wrong builder still leaves the
        // renderer disconnected but in the graph.
        if (graphBuilder != GraphBuilder)
          throw new Exception("DSVideoRendererBase: Tried to remove from a different graph than the one we were added to");

        // The HRESULT of RemoveFilter is ignored; the state below is reset even if removal fails.
        graphBuilder.RemoveFilter(VideoFilter);
        GraphBuilder = null;

        Connected = false;
        InGraph = false;
      }
    }
    #endregion

    #region public virtual void Dispose(); /// Destory renderer and release all resourses
    /// <summary>
    /// Destroys renderer and releases all resourses
    /// </summary>
    public virtual void Dispose()
    {
      lock (this.Graph)
      {
        // IsDisposed is set only if Destroy does not throw.
        Destroy();

        IsDisposed = true;
      }
    }
    #endregion
  }
  #endregion

  #region DSVideoRendererBase base class

  /// <summary>
  /// Base class for all DS video renderers implementing <see cref="IVideoRendererDS"/>with info about the actual source media type
  /// </summary>
  public abstract class DSVideoRendererBase : DSVideoRendererBaseBase, IVideoRendererDS
  {
    //----------------------------------------------
    // Public properties
    //----------------------------------------------

    #region public MediaTypeDS ActualSourceMediaType { get; protected set; }
    /// <summary>
    /// Gets or sets the type of the actual source media.
    /// </summary>
    /// <value>The type of the actual source media.</value>
    public MediaTypeDS ActualSourceMediaType { get; protected set; }
    #endregion

    #region public bool DoUpdateInfo { get; protected set; }
    /// <summary>
    /// Are we to update the MediaType value after render
    /// </summary>
    public bool DoUpdateInfo
    {
      get;
      protected set;
    } 
    #endregion


    #region Constructor: DSVideoRendererBase
    /// <summary>
    /// Initializes a new instance of the <see cref="DSVideoRendererBase"/> class.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="element">The element.</param>
    /// <param name="dsGraph">The graph.</param>
    protected DSVideoRendererBase(ISynchronizeInvoke owner, IVideoElement element, IGraphVideo dsGraph)
      : base(owner, element, dsGraph)
    {
    }
    #endregion

    #region protected virtual void GetMediaType(IBaseFilter filter); /// Get media type
    /// <summary>
    /// Gets the type of the media.
    /// </summary>
    /// <param name="filter">The filter.</param>
    protected virtual void GetMediaType(IBaseFilter filter)
    {

      // Also reached from a BeginInvoke posted earlier, so disposal may have happened between
      // posting and running.
      if (IsDisposed || Graph.IsDisposed)
        return;

      if (DoUpdateInfo)
      {
        // The media type is read and stored on the owner's thread. When called from elsewhere,
        // this call re-posts itself and returns at once, so ActualSourceMediaType is not yet
        // updated.
        if (Owner.InvokeRequired)
        {
          Owner.BeginInvoke((Action<IBaseFilter>)GetMediaType, new object[] { filter });
          return;
        }

        // Reads the media type on input pin 0 of the given filter.
        ActualSourceMediaType = DSUtilities.GetConnectionMediaType(filter, PinDirection.Input, 0);

        Log.Video.Info("DSVideoRendererBase.GetMediaType: " + ActualSourceMediaType);

        // Cleared only after success, so a failed read is tried again on the next call.
        DoUpdateInfo = false;
      }
    }
    #endregion

    #region public virtual VideoEndpointStatistics GetRenderingStats(); /// Optionally implement - get some rendering stats
    /// <summary>
    /// <para>Optionally implement - Attempt to get some video rendering statistics</para>
    /// <para>Will return an empty VideoRendererStats structure if not supported, so no need to throw an exception</para>
    /// </summary>
    /// <returns>VideoRendererStats</returns>
    public virtual VideoEndpointStatistics GetRenderingStats()
    {
      // Renderers without IQualProp return all-zero statistics instead of throwing.
      var qualProp = VideoFilter as IQualProp;
      if (qualProp != null)
      {
        // The HRESULTs of these getters are not checked, so a failing getter leaves its value at
        // whatever the out parameter holds.
        int framesDrawn, avgFrameRate, jitter, avgSyncOffset, devSyncOffset, framesDroppedInRenderer;

        qualProp.get_AvgFrameRate(out avgFrameRate);
        qualProp.get_AvgSyncOffset(out avgSyncOffset);
        qualProp.get_DevSyncOffset(out devSyncOffset);
        qualProp.get_FramesDrawn(out framesDrawn);
        qualProp.get_FramesDroppedInRenderer(out framesDroppedInRenderer);
        qualProp.get_Jitter(out jitter);

        // IQualProp reports frame rate in hundredths of a frame per second, so 2997 becomes 29.97.
        var stats = new VideoEndpointStatistics
        {
          AverageFrameRate = avgFrameRate / 100.0,
          FramesDrawn = (uint)framesDrawn,
          FramesDropped = (uint)framesDroppedInRenderer,
          AverageSyncOffset = avgSyncOffset,
          StdDevSyncOffset = devSyncOffset,
        };
        return stats;
      }
      return new VideoEndpointStatistics();
    }
    #endregion
  }
  #endregion
}
