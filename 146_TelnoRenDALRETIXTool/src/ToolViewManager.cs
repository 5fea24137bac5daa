/*
 * Turns a take's swing analysis into nine line charts on a ToolWindow. LoadTake clears old state,
 * fetches the analysis, stores one ChartData per chart in _chartToData, collects key swing times
 * in _chartPoints and then calls RefreshView. RefreshView moves itself onto the window's
 * dispatcher thread, wipes every chart and redraws each chart that has data, with the original
 * and/or smoothed series picked by two toggle buttons, the key-time markers and five phase
 * intervals. FullScreenInfo, driven by each chart's full-screen button, shrinks the chart grid to
 * the one chosen chart and later restores all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelnoRen.Common.Interfaces;
using TelnoRen.DALRETIX;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Common;
using TelnoRen.DALRETIX.Tool;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using Swordfish.WPF.Charts;
using Swordfish.WPF.Charts.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TelnoRen.DALRETIX.Tool
{
	/// <summary>
	/// View management - implemented as a separate class so that it can be tied into many different types of views.
	/// </summary>
	public class ToolViewManager : TakeWindowManagerBase
	{
		// Handles pushing and popping full screen state.
		public class FullScreenInfo
		{
			private readonly UniformGrid _chartGrid;
			private readonly IList<XYLineChart> _charts;
			/// <summary>
			/// This is the grid's own Children collection, so removing or adding here changes what
			/// the grid shows.
			/// </summary>
			private readonly UIElementCollection _gridItems;
			/// <summary>
			/// Captured once at construction so DisableFullScreen can put the grid back to its
			/// original layout.
			/// </summary>
			private readonly int _originalColumns;
			private readonly int _originalRows;
			/// <summary>
			/// Null means no chart is full screen; IsActive tests exactly this.
			/// </summary>
			public XYLineChart Chart;
			public int ChartPosition;
			public FullScreenInfo(UniformGrid chartGrid, IList<XYLineChart> chartList)
			{
				Chart = null;
				ChartPosition = -1;
				_chartGrid = chartGrid;
				_charts = chartList;
				_originalRows = chartGrid.Rows;
				_originalColumns = chartGrid.Columns;
				_gridItems = chartGrid.Children;
			}

			public bool IsActive()
			{
				return Chart != null;
			}

			public void EnableFullScreen(XYLineChart fullScreenChart, int chartPosition)
			{
				if (fullScreenChart == null)
					throw new ArgumentNullException();
				if (chartPosition == -1)
					throw new Exception(
						"The chart chosen for full screen does not exist in the chart list? Should never happen.");
				// A second enable while one chart is already full screen is ignored;
				// DisableFullScreen must run first.
				if (IsActive())
					return;
				Chart = fullScreenChart;
				ChartPosition = chartPosition;
				// Children are copied to an array first because removing from the collection while
				// enumerating it would throw; the Border-typed array means every grid child must
				// be a Border.
				var array = new Border[_gridItems.Count];
				_gridItems.CopyTo(array, 0);
				foreach (var t in array)
				{
					// Keeps only the Border hosting the chosen chart; all other Borders are
					// detached from the grid.
					if (t != Chart.Parent)
						_gridItems.Remove(t);
				}
				_chartGrid.Rows = 1;
				_chartGrid.Columns = 1;
			}

			public void DisableFullScreen()
			{
				if (!IsActive())
					return;
				// The grid is rebuilt from _charts in list order, not its previous order, and each
				// chart's Parent must be a Border.
				_gridItems.Clear();
				foreach (var t in _charts)
				{
					_gridItems.Add((Border) t.Parent);
				}
				Chart = null;
				ChartPosition = -1;
				_chartGrid.Rows = _originalRows;
				_chartGrid.Columns = _originalColumns;
			}
		}

		private readonly FullScreenInfo _fullScreen;

		/// <summary>
		/// Holds the charts we use.
		/// </summary>
		private readonly IList<XYLineChart> _charts = new List<XYLineChart>();
		private readonly IList<ChartPoint> _chartPoints = new List<ChartPoint>();

		/// <summary>
		/// Temporarily holds the data in all the data channels.
		/// </summary>
		private readonly Dictionary<XYLineChart, ChartData> _chartToData = new Dictionary<XYLineChart, ChartData>();

		/// <summary>
		/// Create the view manager to act as the glue between the GUI and the data being displayed
		/// </summary>
		/// <param name="window">Window that this ToolViewManager works on.</param>
		public ToolViewManager(ToolWindow window)
		{
			try
			{
				View = window;
				_fullScreen = new FullScreenInfo(View.ChartGrid, _charts) {Chart = null, ChartPosition = -1};
				// The order of these adds sets the restored grid order and the index passed to
				// EnableFullScreen.
				_charts.Add(View.ChartFztotal);
				_charts.Add(View.ChartCOGX);
				_charts.Add(View.ChartCOGY);
				_charts.Add(View.ChartSpinKick);
				_charts.Add(View.ChartFx);
				_charts.Add(View.ChartFy);
				_charts.Add(View.ChartStancelessSpinKick);
				_charts.Add(View.ChartFz);
				_charts.Add(View.xyLineChart9);

				//To maximize a chart view.
				foreach (var chart in _charts)
				{
					chart.OnToggleFullScreen += ChartOnToggleFullScreen;
				}
			}
			catch (Exception ex)
			{
				// A failure while wiring is only logged, so _charts may be left partly filled and
				// some charts without a handler.
				Log.Debug("Error analysing swing. " + ex);
			}
		}

		/// <summary>
		/// Provides all the graphical display operations
		/// </summary>
		public ToolWindow View { get; set; }

		private void ChartOnToggleFullScreen(object sender, EventArgs e)
		{
			if (sender == null)
				throw new ArgumentNullException();
			// The sender is expected to be a chart's full-screen Button whose Tag holds that
			// chart; any other sender type throws InvalidCastException.
			var chart = (XYLineChart) ((Button) sender).Tag;
			// Pure toggle: while full screen is active, any button press restores the grid,
			// whichever chart it belongs to.
			if (!_fullScreen.IsActive())
			{
				_fullScreen.EnableFullScreen(chart, _charts.IndexOf(chart));
			}
			else
			{
				_fullScreen.DisableFullScreen();
			}
		}

		/// <summary>
		/// Change the take to view.
		/// </summary>
		/// <param name="take"></param>
		public override void LoadTake(ITake take)
		{
			try
			{
				// Clearing first means a null take or missing analysis leaves the charts empty
				// rather than showing the previous take.
				Clear();
				_take = take;
				if (_take == null)
					return;

				_analysis = AnalysisModel.Instance.GetAnalysis(take);

				if (_analysis == null || _analysis.DataView == null)
					return;

				_addressInfo = _analysis.PhaseInfo[SwingPhases.Address];
				_takeAwayInfo = _analysis.PhaseInfo[SwingPhases.TakeAway];
				_downSwingInfo = _analysis.PhaseInfo[SwingPhases.DownSwing];
				_followThroughInfo = _analysis.PhaseInfo[SwingPhases.FollowThrough];
				_relaxInfo = _analysis.PhaseInfo[SwingPhases.Relax];

				SpinKickView spinKick = _analysis.DataView.SpinKick;
				CentreOfGravityView centreOfGravity = _analysis.DataView.CentreOfGravity;
				var angularMomentum = _analysis.DataView.AngularMomentum;

				// If any of the three views is missing, no chart gets data, yet key points are
				// still collected and RefreshView still runs, so every chart stays blank.
				if (angularMomentum != null && centreOfGravity != null && spinKick != null)
				{
					ChartData chFz = angularMomentum.FZ.ToChartData("FZ");
					var chFzTotal = angularMomentum.FZTotal.ToChartData("FZTotal");
					ChartData chFx = angularMomentum.FX.ToChartData("FX");
					// FrontX comes from AllChannels rather than the angular momentum view and
					// feeds xyLineChart9.
					var chForwardX = _analysis.DataView.AllChannels.FrontX.ToChartData("FrontX");
					ChartData chFy = angularMomentum.FY.ToChartData("FY");
					ChartData chCOGDistX = centreOfGravity.COGDistanceX.ToChartData("COGXDist");
					ChartData chCOGDistY = centreOfGravity.COGDistanceY.ToChartData("COGYDist");
					ChartData chSpinKick = spinKick.SpinKick.ToChartData("SpinKick");
					ChartData chStancelessSpinKick = spinKick.StancelessSpinKick.ToChartData("Stanceless SpinKick");
					SetChartData(View.ChartCOGX, chCOGDistX);
					SetChartData(View.ChartCOGY, chCOGDistY);
					SetChartData(View.ChartSpinKick, chSpinKick);
					SetChartData(View.ChartStancelessSpinKick, chStancelessSpinKick);
					SetChartData(View.ChartFztotal, chFzTotal);
					SetChartData(View.ChartFz, chFz);
					SetChartData(View.ChartFx, chFx);
					SetChartData(View.ChartFy, chFy);
					SetChartData(View.xyLineChart9, chForwardX);

					// These statistics only go to the log; nothing here is shown in the window.
					var qrl = _analysis.KeyPoints.GetQRSTU();
					var builder = new StringBuilder();
					// One decimal place, e.g. 72.349 kg is logged as 72.3 kg.
					builder.AppendFormat("Weight: {0} kg\n", Math.Round(_analysis.PersonWeight, 1));
					// Max and Min throw on an empty channel; the outer catch then logs it and
					// skips the key points and refresh. Convert.ToInt32 rounds half to even, so
					// 12.5 logs as 12.
					builder.AppendFormat("Fx - max({0}) min({1}) N\n",
					                     Convert.ToInt32(angularMomentum.FX.Elements.Max(e => e.Value)),
					                     Convert.ToInt32(angularMomentum.FX.Elements.Min(e => e.Value)));
					builder.AppendFormat("Fy - max({0}) min({1}) N\n",
					                     Convert.ToInt32(angularMomentum.FY.Elements.Max(e => e.Value)),
					                     Convert.ToInt32(angularMomentum.FY.Elements.Min(e => e.Value)));
					builder.AppendFormat("Fz - R({0}) S({1}) T({2}) N\n",
					                     Convert.ToInt32(angularMomentum.FZ.Get(qrl.R).Value),
					                     Convert.ToInt32(angularMomentum.FZ.Get(qrl.S).Value),
					                     Convert.ToInt32(angularMomentum.FZ.Get(qrl.T).Value));
					builder.AppendFormat("Mz - max({0}) min({1}) Nm\n",
					                     Convert.ToInt32(spinKick.StancelessSpinKick.Elements.Max(e => e.Value)),
					                     Convert.ToInt32(spinKick.StancelessSpinKick.Elements.Min(e => e.Value)));
					Log.Info("Take statistics: " + builder);
				}

				// Key times become points at y = 0 with x in milliseconds to match the "ms" x
				// axis, e.g. 1.25 s gives x = 1250.
				var addressStart = new Point(_addressInfo.Start.TotalMilliseconds, 0.0);
				var addressEnd = new Point(_addressInfo.End.TotalMilliseconds, 0.0);
				var tbs = new Point(_analysis.KeyPoints.TBS.TotalMilliseconds, 0.0);
				TimeSpan q = _analysis.KeyPoints.GetQRSTU().Q;
				TimeSpan r = _analysis.KeyPoints.GetQRSTU().R;
				TimeSpan s = _analysis.KeyPoints.GetQRSTU().S;
				TimeSpan t = _analysis.KeyPoints.GetQRSTU().T;
				TimeSpan u = _analysis.KeyPoints.GetQRSTU().U;
				TimeSpan impact = _analysis.KeyPoints.Impact;
				_chartPoints.Add(new ChartPoint("Address start", addressStart));
				_chartPoints.Add(new ChartPoint("Address end", addressEnd));
				_chartPoints.Add(new ChartPoint("TBS", tbs));
				_chartPoints.Add(new ChartPoint("Q", new Point(q.TotalMilliseconds, 0.0)));
				_chartPoints.Add(new ChartPoint("R", new Point(r.TotalMilliseconds, 0.0)));
				_chartPoints.Add(new ChartPoint("S", new Point(s.TotalMilliseconds, 0.0)));
				_chartPoints.Add(new ChartPoint("T", new Point(t.TotalMilliseconds, 0.0)));
				_chartPoints.Add(new ChartPoint("U", new Point(u.TotalMilliseconds, 0.0)));
				_chartPoints.Add(new ChartPoint("Impact", new Point(impact.TotalMilliseconds, 0.0)));
				RefreshView();
			}
			catch (Exception ex)
			{
				Log.Error("ToolViewManager.LoadTake failed: " + ex);
			}
		}

		/// <summary>
		/// Extract data from the current take and display the data/phases.
		/// </summary>
		public override void RefreshView()
		{
			// Calls from other threads post RefreshView to the window's dispatcher and return at
			// once, so the drawing always runs on the UI thread.
			lock (this)
			{
				// The Method can only be done in the dispatching thread
				if (View.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
				{
					View.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(RefreshView));
					return;
				}

				if (_take != null)
				{
					View.TakeLabel.Content = string.Format("{0} ({1})", _take.Session.Student.FullName, _take.Date.ToShortDateString());
				}

				ClearCharts();
				foreach (var chart in _charts)
				{
					// The title is derived from the control name, e.g. "ChartCOGX" becomes "COGX"
					// and "xyLineChart9" becomes "xyLine9".
					chart.Title = chart.Name.Replace("Chart", "");

					chart.XAxisLabel = "ms";
					// Charts without data keep whatever y-axis label they already had.
					if (HasData(chart)) chart.YAxisLabel = GetChartData(chart).UnitString;

					// Shared initialization stuff
					if (!_chartToData.ContainsKey(chart))
					{
						// Charts with no data hide their full-screen button so an empty chart
						// cannot be maximised.
						chart.FullScreenButton.Visibility = Visibility.Hidden;
						continue;
					}
					chart.FullScreenButton.Visibility = Visibility.Visible;
					ChartPrimitive original = null;
					ChartPrimitive smoothed = null;
					if (ShowOriginal)
						original = GetChartData(chart).Original;
					if (ShowSmoothed)
						smoothed = GetChartData(chart).Smoothed;
					// An unchecked toggle passes null for that series; with both unchecked the
					// chart gets neither. The unit type is SIUnitTypes.F for every chart.
					chart.Data = new ChartData(SIUnitTypes.F, original, smoothed);

					// Add the data samples
					var set = new ChartMarkerSet(GetChartData(chart).Original)
					          	{
					          		Color = System.Windows.Media.Colors.Blue,
					          		Size = 5
					          	};
					// Every chart receives the same key-time markers, built over its original
					// series.
					foreach (var point in _chartPoints)
					{
						set.AddPoint(point);
					}
					chart.MarkerSets.Add(set);

					// Add the phase indicator intervals
					chart.Intervals.Add(new Interval("Address", _addressInfo.Start.TotalMilliseconds, _addressInfo.End.TotalMilliseconds));
					chart.Intervals.Add(new Interval("Take Away", _takeAwayInfo.Start.TotalMilliseconds,
					                                              _takeAwayInfo.End.TotalMilliseconds));
					chart.Intervals.Add(new Interval("Down Swing", _downSwingInfo.Start.TotalMilliseconds,
					                                               _downSwingInfo.End.TotalMilliseconds));
					chart.Intervals.Add(new Interval("Follow Through", _followThroughInfo.Start.TotalMilliseconds,
					                                                   _followThroughInfo.End.TotalMilliseconds));
					// Reaching this point requires data set by LoadTake, which also filled these
					// phase fields in the same load.
					chart.Intervals.Add(new Interval("Relax", _relaxInfo.Start.TotalMilliseconds, _relaxInfo.End.TotalMilliseconds));
					// Redrawn only after the series, markers and intervals are all in place.
					chart.RedrawAll();
				}
			}
		}

		private void ClearCharts()
		{
			foreach (var chart in _charts)
			{
				chart.Clear();
			}
		}

		public override void Clear()
		{
			// _take is kept, so a later refresh still shows the previous take's label.
			_analysis = null;
			_chartToData.Clear();
			ClearCharts();
			// LoadTake only appends key points, so clearing them here stops markers piling up
			// across loads.
			_chartPoints.Clear();
		}

		public bool ShowOriginal
		{
			// IsChecked is nullable; null or indeterminate counts as not showing the series.
			get { return View.OriginalButton.IsChecked.GetValueOrDefault(); }
		}

		public bool ShowSmoothed
		{
			get { return View.SmoothedButton.IsChecked.GetValueOrDefault(); }
		}

		private ChartData GetChartData(XYLineChart chart)
		{
			// Throws KeyNotFoundException for a chart without data, so callers check HasData or
			// ContainsKey first.
			return _chartToData[chart];
		}

		private void SetChartData(XYLineChart chart, ChartData value)
		{
			_chartToData[chart] = value;
		}

		private bool HasData(XYLineChart chart)
		{
			return _chartToData.ContainsKey(chart);
		}

		#region Private data

		private TimeInterval _addressInfo;
		private TimeInterval _takeAwayInfo;
		private TimeInterval _downSwingInfo;
		private TimeInterval _followThroughInfo;
		private TimeInterval _relaxInfo;
		private SwingAnalysis _analysis;
		private ITake _take;

		#endregion
	}
}
