using System;
using System.Reflection;
using OxyPlot;

namespace TelnoRen.ViewModel.Helpers
{
    /// <summary>
    /// A PlotModel that a new plot view may take over. The plain PlotModel throws when a second view attaches
    /// while the first still holds it (a dialog or view re-created over the same view model); this one lets
    /// go of the previous view first, so the model follows the view that attached last.
    /// </summary>
    public class PlotModelSafeReuse : PlotModel, IPlotModel
    {
        private static readonly MethodInfo BaseAttachPlotView = GetBaseAttachPlotView();

        void IPlotModel.AttachPlotView(IPlotView plotView)
        {
            if (plotView != null && PlotView != null && !ReferenceEquals(PlotView, plotView))
                BaseAttachPlotView.Invoke(this, new object[] { null });

            BaseAttachPlotView.Invoke(this, new object[] { plotView });
        }

        /// <summary>
        /// PlotModel implements IPlotModel.AttachPlotView explicitly; its implementation is found through the
        /// interface map of PlotModel (this class re-implements the interface member).
        /// </summary>
        private static MethodInfo GetBaseAttachPlotView()
        {
            var map = typeof(PlotModel).GetInterfaceMap(typeof(IPlotModel));
            for (int i = 0; i < map.InterfaceMethods.Length; i++)
            {
                if (map.InterfaceMethods[i].Name == nameof(IPlotModel.AttachPlotView))
                    return map.TargetMethods[i];
            }

            throw new MissingMethodException(nameof(PlotModel), nameof(IPlotModel.AttachPlotView));
        }
    }
}
