/*
 * Wraps a given plot model for display, sets Position through the s() extension on 2, and holds
 * nothing to release.
 */
using System;
using MelraLin.Utils.Types.Extensions;
using OxyPlot;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Windows;

namespace TelnoRen.ViewModel.Design.Windows
{
	public class PlotDesignVM : ReactiveObject, IPlotVM
	{
		public PlotModel Model { get; }
		public TimeSpan Position { get; set; }

		public PlotDesignVM(PlotModel model)
		{
			Model = model;
			Position = 2.s();
		}

		public void Dispose()
		{
		}
	}
}
