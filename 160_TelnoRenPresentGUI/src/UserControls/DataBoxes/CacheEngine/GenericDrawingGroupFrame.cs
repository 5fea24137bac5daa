/*
 * Holds one cached frame: its key, its data and the DrawingGroup rendered for it, along with the
 * host size and the time of that render. SetDrawing with a drawing records the size and the
 * current time. SetDrawing with null resets both, so the next IsRenderRequired call returns true.
 * DrawingGroupFramesCacheEngine fixes the base engine's key types to TimeSpan and long, converting
 * each TimeSpan to its Ticks.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.CacheEngine
{
  public class GenericDrawingGroupFrame<K,D>
  {
    public readonly K Time;
    public readonly D Data;

    public DrawingGroup DrawingGroup;

    public DateTime LastRenderTime;
    private Point _visualHostDimensions;

    public GenericDrawingGroupFrame(K time, D data, DrawingGroup drawing = null)
    {
      Time = time;
      Data = data;
      DrawingGroup = drawing;

      LastRenderTime = DateTime.MinValue;
      _visualHostDimensions = new Point(0, 0);
    }

    public bool IsRenderRequired(Point visualHostDimensions)
    {
      // A render is required when no size has been recorded or the host size has changed. For
      // example, a frame drawn at 800x600 needs no new render at 800x600 but does need one at
      // 1024x600.
      return  _visualHostDimensions == new Point(0, 0) ||
                    visualHostDimensions != _visualHostDimensions;
    }

    public void SetDrawing(DrawingGroup drawing,  Point visualHostDimensions)
    {
      DrawingGroup = drawing;

      if (drawing != null)
      {
        _visualHostDimensions = visualHostDimensions;
        LastRenderTime = DateTime.Now;
      }
      else
      {
        _visualHostDimensions = new Point(0, 0);
        LastRenderTime = DateTime.MinValue;
      }
    }
  }

  public class DrawingGroupFramesCacheEngine<TFrameData, TInterframeData> :
    GenericDrawingGroupFramesCacheEngine<TimeSpan, long, TFrameData, TInterframeData>
    where TFrameData : class 
    where TInterframeData : class
  {
    public DrawingGroupFramesCacheEngine(
      FrameworkElement visualHost,
      DrawingGroupRenderDelegate renderer,
      System.Collections.Generic.IEnumerable<TelnoRen.Utilities.Sampling.TimeSample<TFrameData>> frames,
      TInterframeData interframeData)

    : base(visualHost,
            renderer,
            (timeSpan => timeSpan.Ticks),
            frames,
            interframeData)

    {
    }
  }
}
