/*
 * Holds a named XY diagram: OxyPlot line series plus the x and y axis unit labels. The
 * parameterless constructor fills in two sample series only in design mode, which it checks
 * through a new DependencyObject. At run time it leaves every property null.
 */
using System.ComponentModel;
using System.Windows;
using OxyPlot.Series;
using OxyPlot;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel.Interfaces.Windows.TakeAnalysisTypes
{
	public class XyDiagramData
	{
		public XyDiagramData()
		{
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
			{
				var series1 = new LineSeries { Title = "Force-1" };
				var series2 = new LineSeries { Title = "Force-2" };

				var data1 = StringUtils.ParseGroups("0,0; 1,1; 2,1; 3,4; 4,2", (int seconds, int newtons) => new DataPoint(seconds, newtons), "; ", ",");
				var data2 = StringUtils.ParseGroups("4,0; 3,1; 4,1; 3,4; 4,2", (int seconds, int newtons) => new DataPoint(seconds, newtons), "; ", ",");

				series1.Points.AddAll(data1);
				series2.Points.AddAll(data2);

				Name = "Design-time diagram";
				YAxisUnit = "kg";
				XAxisUnit = "s";
				Series = new[] { series1, series2 };
			}
		}

		public XyDiagramData(string name, string yAxisUnit, string xAxisUnit, params LineSeries[] series)
		{
			Name = name;
			YAxisUnit = yAxisUnit;
			XAxisUnit = xAxisUnit;
			// Because the parameter is params, callers can pass any number of series. Passing none
			// stores an empty array.
			Series = series;
		}

		public string Name { get; }
		public LineSeries[] Series { get; }
		public string XAxisUnit { get; }
		public string YAxisUnit { get; }
	}
}
