/*
 * Exposes six plot series, one force and one moment component for each of the X, Y and Z axes. It
 * also offers PDF export of a plot model, an integer invalidation value and a time-marker
 * position.
 */
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using System.Collections.Generic;
using OxyPlot;

namespace TelnoRen.ViewModel.Interfaces.DataBoxes
{
    public interface IDataBoxForcesVM
    {
        IList<DataPoint> ForceX { get; }
        IList<DataPoint> ForceY { get; }
        IList<DataPoint> ForceZ { get; }
        IList<DataPoint> MomentX { get; }
        IList<DataPoint> MomentY { get; }
        IList<DataPoint> MomentZ { get; }
        void ExportPdf(IPlotModel model);
        int InvalidateFlag { get; }
        double TimeMarkerValue { get; }

    }
}
