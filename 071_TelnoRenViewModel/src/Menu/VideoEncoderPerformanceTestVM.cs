/*
 * Runs a video encoder benchmark on a background task and shows the results as a bar chart, with a
 * separate list of failed runs. Starting a run swaps in a fresh cancellation source. It then
 * builds one entry for each image size, enabled profile and concurrency, lays out empty bars for
 * all of them, and runs the entries one by one. Each finished result goes into a shared source
 * list and fills its bar's FPS value. Results holding an exception also flow through a filtered
 * binding into the error collection on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Job.CompositeJob;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu
{
	public sealed class VideoEncoderPerformanceTestVM : ReactiveObject, IVideoEncoderPerformanceTestVM, IDisposable
	{
		private readonly IVideoEncoderPerformanceTesterFactory _videoEncoderPerformanceTesterFactory;
		private readonly IVideoEncodingSettingsModel _videoEncodingSettingsModel;

		public VideoEncoderPerformanceTestVM(
			IVideoEncodingSettingsModel videoEncodingSettingsModel,
			IVideoEncoderPerformanceTesterFactory videoEncoderPerformanceTesterFactory,
			ISchedulers schedulers)
		{
			_videoEncodingSettingsModel = videoEncodingSettingsModel ?? throw new ArgumentNullException(nameof(videoEncodingSettingsModel));
			_videoEncoderPerformanceTesterFactory = videoEncoderPerformanceTesterFactory ?? throw new ArgumentNullException(nameof(videoEncoderPerformanceTesterFactory));

			// Create plot model
			_plotModel = new PlotModelSafeReuse
			{
				Title = Loc.Service.GetString("Settings.VideoCapture.PerformanceTestTitle"),
				TitleFontSize = 12,
				PlotMargins = new OxyThickness(double.NaN)
			};
			_plotModel.Legends.Add(
				new Legend
				{
					LegendPlacement = LegendPlacement.Outside,
					LegendPosition = LegendPosition.BottomCenter,
					LegendOrientation = LegendOrientation.Horizontal,
					LegendBorderThickness = 0,
					LegendPadding = 0,
					LegendMargin = 0,
					LegendFontSize = 11
				});

			// Only results carrying an exception reach TestErrors. The 25 passed to Bind is the
			// reset threshold, so a change set larger than that resets the view instead of being
			// applied item by item.
			_cd.Add(_testResults.Connect()
				.Filter(v => v.Exception != null)
				// Required to ensure we are not blocking transient causing tests to block
				.ObserveOn(schedulers.UiDispatcher)
				.Bind(out _testErrorsView, 25)
				.Subscribe()
			);
		}

		public bool IsPerformanceTestRunning
		{
			get => _isPerformanceTestRunning;
			private set => this.RaiseAndSetIfChanged(ref _isPerformanceTestRunning, value);
		}

		public double PerformanceTestProgress
		{
			get => _performanceTestProgress;
			private set => this.RaiseAndSetIfChanged(ref _performanceTestProgress, value);
		}

		/// <summary>
		/// Cancels whichever source _cts holds at that moment. With no run active, that is the idle
		/// source from construction or the last start, which the next start cancels and disposes
		/// anyway.
		/// </summary>
		public System.Windows.Input.ICommand CancelPerformanceTest => _cancelPerformanceTestCommand ??= ReactiveCommand.Create(
			() => Volatile.Read(ref _cts).Cancel());

		public System.Windows.Input.ICommand StartPerformanceTest => _startPerformanceTestCommand ??= ReactiveCommand.Create(
			() =>
			{
				var cts = new CancellationTokenSource();
				// The new source is published before the old one is disposed, so Cancel always
				// sees a live source and the previous run is cancelled and its token released.
				var previous = Interlocked.Exchange(ref _cts, cts);
				previous.Cancel();
				previous.Dispose();
				StartPerformanceTestInternal(cts.Token);
			});

		public ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> TestErrors => _testErrorsView;

		public PlotModel PlotModel => _plotModel;

		private readonly PlotModelSafeReuse _plotModel;
		private readonly ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> _testErrorsView;
		private readonly DisposableGroup _cd = new DisposableGroup();
		private ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>? _cancelPerformanceTestCommand;
		private ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>? _startPerformanceTestCommand;
		private readonly SourceList<VideoEncodingBenchmarkResult> _testResults = new();
		private CancellationTokenSource _cts = new();
		private bool _isDisposed;
		private bool _isPerformanceTestRunning;
		private double _performanceTestProgress;

		/// <summary>
		/// Every image size and profile pair is benchmarked once at each of these concurrency
		/// levels.
		/// </summary>
		private static readonly int[] Concurrencies = [1, 2];

		private async void StartPerformanceTestInternal(CancellationToken ct)
		{
			await Task.Run(
				async () =>
				{
					// Progress and the running flag are set from the worker task. The flag is
					// cleared in finally, however the run ends.
					PerformanceTestProgress = 0;
					IsPerformanceTestRunning = true;
					int encodingTimesInMilliseconds = 2;
					int fps = 100;

					// Initial image and video size
					var imagesSizes = new[]
					{
						new Size(640, 480), new Size(1920, 1080)
					};

					try
					{
						var enabledProfiles = _videoEncodingSettingsModel.EncoderProfiles.Items
							.Where(p => p.IsEnabled)
							.ToArray();

						var progress = new Progress<double>();
						progress.ProgressChanged += (_, d) => PerformanceTestProgress = d;

						// Example: 3 enabled profiles × 2 sizes × 2 concurrencies gives 12 jobs,
						// and the collator divides the sum of the per-job values by 12, so overall
						// progress is the mean over all planned jobs. With no enabled profiles, no
						// entry is built and the run ends at once.
						int totalJobs = enabledProfiles.Length * imagesSizes.Length * Concurrencies.Length;
						var collator = new JobProgressCollator<double, double>(
							progress,
							l => l.Values.Sum() / totalJobs,
							MathHelper.Max);

						// Clearing the shared list also empties TestErrors through the binding, so
						// the previous run's errors disappear when a new run starts.
						_testResults.Clear();
						var entryByCategory = new List<VideoEncodingBenchmarkEntry>();
						using var testers = new DisposableGroup();
						foreach (var size in imagesSizes)
						{
							var imageSize = size;
							// The factory takes the size by ref, so a copy of the foreach variable
							// is passed. The tester joins testers, which disposes it when the try
							// block is left.
							var performanceTester = _videoEncoderPerformanceTesterFactory.Create(fps, encodingTimesInMilliseconds, ref imageSize);
							testers.Add(performanceTester);
							// Images for this size are generated once and shared by every entry
							// built on this tester. A cancellation here skips straight to the
							// outer catch.
							await performanceTester.GenerateImages(ct);
							foreach (var p in enabledProfiles)
							{
								foreach (var concurrency in Concurrencies)
								{
									ct.ThrowIfCancellationRequested();

									var entry = new VideoEncodingBenchmarkEntry(performanceTester, p, concurrency, encodingTimesInMilliseconds, fps);
									entryByCategory.Add(entry);
								}
							}
						}
						// Entries are disposed when the run ends, before the testers that
						// built them.
						using var _ = new DisposableGroup(entryByCategory);

						// Create plot model
						CreatePlotModel(entryByCategory);

						foreach (var entry in entryByCategory)
						{
							// A failure in one entry is logged and stored as an error result and
							// the loop moves on; cancellation is not caught here, so the loop
							// stops.
							try
							{
								ct.ThrowIfCancellationRequested();

								// Each entry reports progress to the collator under a key made
								// from its category and profile name.
								var result = await entry.Run(collator.CreateProgress(entry.Category + entry.Profile.Name), ct);
								_testResults.Add(result);
								UpdatePlotModel(entryByCategory);
							}
							catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
							{
								Log.VM.Warn(ex, $"Failed to test encoder profile {entry.Profile.Name}");
								var errorResult = new VideoEncodingBenchmarkResult(entry.Category, entry.Profile, ex);
								_testResults.Add(errorResult);
							}
						}
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception ex)
					{
						Log.VM.Error(ex);
					}
					finally
					{
						IsPerformanceTestRunning = false;
					}
				});
		}

		/// <summary>
		/// Must run after CreatePlotModel with the same list: series are found by profile name and
		/// bars by reference to their entry, and First throws if either is missing. Entries that
		/// have no results yet get NaN.
		/// </summary>
		private void UpdatePlotModel(List<VideoEncodingBenchmarkEntry> benchmarkEntries)
		{
			// Update each bars
			foreach (var grouped in benchmarkEntries
					     .GroupBy(v => v.Category))
			{
				// ReSharper disable once AccessToModifiedClosure
				foreach (var g in grouped.GroupBy(v => v.Profile))
				{
					var series = (BarSeries)_plotModel.Series.First(v => v.Title == g.Key.ProfileName);
					foreach (var entry in g)
					{
						var item = (BenchmarkBarItem)series.Items.Cast<BenchmarkBarItem>().First(v => v.Entry == entry);
						item.Value = entry.Results?.FPS ?? double.NaN;
					}
				}

				_plotModel.InvalidatePlot(updateData: true);
			}
		}

		/// <summary>
		/// Rebuilds the chart from scratch: one axis label per distinct category, one BarSeries per
		/// profile name shared across categories, and one NaN-valued BenchmarkBarItem per entry.
		/// Later calls to UpdatePlotModel then fill these values in place.
		/// </summary>
		public void CreatePlotModel(List<VideoEncodingBenchmarkEntry> benchmarkEntries)
		{
			// Series are cleared here, and the axes are cleared and replaced further down, so
			// repeated runs never stack old bars or axes.
			_plotModel.Series.Clear();

			var categoryAxis = new CategoryAxis
			{
				Position = AxisPosition.Left,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				MaximumPadding = 0.02,
			};

			var valueAxis = new LinearAxis
			{
				Position = AxisPosition.Bottom,
				MinimumPadding = 0,
				MaximumPadding = 0.06,
				AbsoluteMinimum = 0,
				IsZoomEnabled = false,
				IsPanEnabled = false,
			};

			foreach (var grouped in benchmarkEntries
					     .GroupBy(v => v.Category))
			{
				categoryAxis.Labels.Add(grouped.Key);

				foreach (var g in grouped.GroupBy(v => v.Profile))
				{
					// Looking the series up by title means a profile met again in a later category
					// appends its bars to the existing series instead of adding a duplicate.
					var s = (BarSeries?)_plotModel.Series.FirstOrDefault(v => g.Key.ProfileName == v.Title);
					if (s == null)
					{
						s = new BarSeries
						{
							Title = g.Key.ProfileName,
							IsStacked = false,
							LabelFormatString = Loc.Service.GetString("Settings.VideoCapture.PerformanceTestFpsFormat"),
							LabelPlacement = LabelPlacement.Outside,
							BarWidth = 25,
						};
						_plotModel.Series.Add(s);
					}
					foreach (var entry in g)
						s.Items.Add(new BenchmarkBarItem { Value = double.NaN, Entry = entry });
				}
			}


			// Generate default colors
			var defaultColors = new[]
				{
					"#4C72B0",
					"#DD8452",
					"#55A868",
					"#C44E52",
					"#8172B3",
					"#937860",
					"#DA8BC3",
					"#8C8C8C",
					"#CCB974",
					"#64B5CD"
				}
				.Select(ColorConverter.ConvertFromString)
				.Cast<Color>()
				.Select(v => OxyColor.FromArgb(v.A, v.R, v.G, v.B))
				.ToList();

			// Setup plot model and generate bars.
			_plotModel.Axes.Clear();
			_plotModel.Axes.Add(categoryAxis);
			_plotModel.Axes.Add(valueAxis);
			// The ten hex colors are converted through the WPF ColorConverter into OxyColors and
			// are handed out to series in order, so the first profile series gets the first color.
			_plotModel.DefaultColors = defaultColors;

			_plotModel.InvalidatePlot(updateData: true);
		}

		public void Dispose()
		{
			// Repeated calls return early. The flag is set in finally, so a disposal that throws
			// is not attempted again.
			if (_isDisposed)
				return;
			try
			{
				_cts.Dispose();
				_testResults.Dispose();
				_cd.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}
