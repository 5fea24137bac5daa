/*
 * Wraps an OxyPlot PlotModel in a disposable reactive view model.
 */
using System;
using OxyPlot;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Windows
{
    public interface IPlotVM : IReactiveObject, IDisposable
    {
        PlotModel Model { get; }
    }
}
