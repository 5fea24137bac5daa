using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using OxyPlot;
using OxyPlot.Axes;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;

namespace TelnoRen.ViewModel.Design.Windows
{
	/// <summary>
	/// Builds one sample chart for a take analysis window. Two line series are parsed from point
	/// strings and placed in a "Center of Mass" plot with time and distance axes. Each plot model
	/// is wrapped in a PlotDesignVM and exposed as a read-only diagram collection. OpenCommand runs
	/// an empty action.
	/// </summary>
	public class TakeAnalysisWindowDesignVM : ReactiveObject, ITakeAnalysisWindowVM
	{
		public ReadOnlyObservableCollection<IPlotVM> Diagrams { get; }
		public bool EnablePositionAnnotation { get; set; }
		public bool Downsample { get; set; }
		public ICommand OpenCommand { get; } = ReactiveCommand.Create(() => { });
		public TakeAnalysisWindowDesignVM()
		{
			var serie1 = new OxyPlot.Series.LineSeries() { Title = "Force-1" };
			var serie2 = new OxyPlot.Series.LineSeries() { Title = "Force-2" };
			// Points are separated by "; " and the values inside a point by ",". For example,
			// "3,4" becomes DataPoint(3, 4).
			serie1.Points.AddAll(StringUtils.ParseGroups("0,0; 1,1; 2,1; 3,4; 4,2",
				(int seconds, int newtons) => new DataPoint(seconds, newtons), "; ", ","));
			serie2.Points.AddAll(StringUtils.ParseGroups("0,4; 1,3; 2,4; 3,3; 4,4",
				(int seconds, int newtons) => new DataPoint(seconds, newtons), "; ", ","));

			// The array holds one model, so Diagrams has a single entry; adding models here adds
			// diagrams.
			var plots = new[]
			{
				new OxyPlot.PlotModel
				{
					Title = "Center of Mass",
					Axes =
					{
						new LinearAxis
						{
							Title = "Time", Unit = "s", Key = "Time",
							Position = AxisPosition.Bottom,
						},
						new LinearAxis
						{
							Title = "Distance", Unit = "m", Key = "Distance",
							Position = AxisPosition.Left,
						}
					},
					Series =
					{
						serie1,
						serie2,
					},
				},
			};
			// Each model is cast to IPlotVM inside its wrapper, and the wrappers are copied into a
			// new observable collection behind the read-only view.
			Diagrams = new ReadOnlyObservableCollection<IPlotVM>(
				new ObservableCollection<IPlotVM>(plots.Select(v => (IPlotVM)new PlotDesignVM(v))));
		}

		public void Dispose()
		{
		}
	}
}
