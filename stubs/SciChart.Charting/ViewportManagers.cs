// Stand-in for SciChart: the default viewport manager. It remembers the surface it is attached to; asked for an
// axis's auto range it answers the axis's range limit when one is set, else the current visible range (the stand-in
// surface keeps no data extents to fit to).
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace SciChart.Charting.ViewportManagers
{
    public class DefaultViewportManager : IViewportManager
    {
        /// <summary>The surface attached, null when none.</summary>
        protected ISciChartSurface ParentSurface { get; private set; }

        public bool IsAttached => ParentSurface != null;

        public virtual void AttachSciChartSurface(ISciChartSurface scs)
        {
            ParentSurface = scs;
        }

        public virtual void DetachSciChartSurface()
        {
            ParentSurface = null;
        }

        public virtual IRange CalculateAutoRange(IAxis axis)
        {
            return axis.VisibleRangeLimit ?? axis.VisibleRange;
        }
    }
}
