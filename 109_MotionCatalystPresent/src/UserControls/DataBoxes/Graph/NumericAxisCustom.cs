/*
 * Caches tick coordinates whenever the visible range changes and returns that cache from
 * CalculateTicks, so tick requests reuse the last computed set; before any range change it returns
 * null.
 */
using SciChart.Charting.Visuals.Axes;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph;

public class NumericAxisCustom : NumericAxis
{
  private TickCoordinates? _ticks;

  protected override void OnVisibleRangeChanged(VisibleRangeChangedEventArgs args)
  {
    base.OnVisibleRangeChanged(args);

    UpdateTicksCache();
  }

  private void UpdateTicksCache()
  {
    if (TickProvider != null)
    {
      _ticks = base.CalculateTicks();
    }
  }

  protected override TickCoordinates? CalculateTicks()
  {
    return _ticks;
  }
}
