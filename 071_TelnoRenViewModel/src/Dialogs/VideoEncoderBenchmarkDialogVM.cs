/*
 * A view model runs an encoder benchmark in the background and turns the results into a status
 * text, a per-scenario recommendation summary and a horizontal bar chart. StartBenchmark swaps in
 * a fresh cancellation source and starts RunBenchmarkAsync without awaiting it. That method builds
 * one tester per picture size and one entry per size, profile and concurrency level. It then runs
 * the entries in order, pushing each result into a source list that feeds separate success and
 * error views. The chart and summary are rebuilt from that list, and Cancel and Close both cancel
 * through whichever token source is current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Reactive.Disposables;

using DynamicData;
using DynamicData.Binding;

using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.ViewModel.Menu;

using MelraLin.Utils.Rx;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;

using ReactiveUI;
using MelraLin.WpfFramework.VM;
using Splat;

using MotionCatalyst.Logging;
using MelraLin.Utils.Types;
using MelraLin.Utils;
using MelraLin.Job.CompositeJob;

namespace TelnoRen.ViewModel.Dialogs
{
	public sealed class VideoEncoderBenchmarkDialogVM : ViewModelDialogReactiveBase, IVideoEncoderBenchmarkDialogVM, IDisposable
	{
		/// <summary>
		/// Owns the two view-binding subscriptions made in the constructor; released in Dispose.
		/// </summary>
		private readonly DisposableGroup _cd = new();

		/// <summary>
		/// Single store for every result of the current run; failures stay in it so the error view
		/// and the failure count can see them.
		/// </summary>
		private readonly SourceList<VideoEncodingBenchmarkResult> _results = new();
		private readonly ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> _resultsView;
		private readonly ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> _errorsView;

		private readonly IVideoEncodingSettingsModel _model;
		private readonly IVideoEncoderPerformanceTesterFactory _factory;

		/// <summary>
		/// Replaced by StartBenchmark on each run, so cancelling only affects the run that is
		/// current.
		/// </summary>
		private CancellationTokenSource _cts = new();

		private bool _isBenchmarkRunning;
		private double _progress;
		private string _statusMessage = "Ready to benchmark";
		private bool _hasResults;
		private string _recommendationSummary = string.Empty;

		private DelegateCommand? _startBenchmarkCommand;
		private DelegateCommand? _cancelBenchmarkCommand;
		private DelegateCommand? _closeCommand;

		private bool _isDisposed;

		/// <summary>Benchmark duration in seconds.</summary>
		private const int BenchmarkSeconds = 2;

		/// <summary>Frames per second to test.</summary>
		private const int BenchmarkFps = 100;

		/// <summary>Picture sizes to test (SD and HD).</summary>
		private static readonly Size[] Sizes = new[] { new Size(640, 480), new Size(1920, 1080) };

		/// <summary>Concurrency levels to test.</summary>
		private static readonly int[] Concurrencies = new[] { 1, 2 };

		public VideoEncoderBenchmarkDialogVM(
			IVideoEncodingSettingsModel model,
			IVideoEncoderPerformanceTesterFactory factory,
			ISchedulers schedulers)
		{
			_model = model ?? throw new ArgumentNullException(nameof(model));
			_factory = factory ?? throw new ArgumentNullException(nameof(factory));

			// Successful results
			_cd.Add(_results.Connect()
				.Filter(r => r.Exception == null)
				.ObserveOn(schedulers.UiDispatcher)
				.Bind(out _resultsView)
				.Subscribe());

			// Failed results
			_cd.Add(_results.Connect()
				.Filter(r => r.Exception != null)
				.ObserveOn(schedulers.UiDispatcher)
				.Bind(out _errorsView)
				.Subscribe());

			PlotModel = CreatePlotModel();
		}

		public bool IsBenchmarkRunning
		{
			get => _isBenchmarkRunning;
			private set => this.RaiseAndSetIfChanged(ref _isBenchmarkRunning, value);
		}

		public double Progress
		{
			get => _progress;
			private set => this.RaiseAndSetIfChanged(ref _progress, value);
		}

		public string StatusMessage
		{
			get => _statusMessage;
			private set => this.RaiseAndSetIfChanged(ref _statusMessage, value);
		}

		public bool HasResults
		{
			get => _hasResults;
			private set => this.RaiseAndSetIfChanged(ref _hasResults, value);
		}

		public string RecommendationSummary
		{
			get => _recommendationSummary;
			private set => this.RaiseAndSetIfChanged(ref _recommendationSummary, value);
		}

		public PlotModel PlotModel { get; }

		public ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> Results => _resultsView;
		public ReadOnlyObservableCollection<VideoEncodingBenchmarkResult> Errors => _errorsView;

		/// <summary>
		/// Lazily created; the can-execute delegates make Start and Cancel mutually exclusive
		/// through IsBenchmarkRunning.
		/// </summary>
		public ICommand StartBenchmarkCommand => _startBenchmarkCommand ??= new DelegateCommand(
				StartBenchmark,
				() => !IsBenchmarkRunning);

		public ICommand CancelBenchmarkCommand => _cancelBenchmarkCommand ??= new DelegateCommand(
				CancelBenchmark,
				() => IsBenchmarkRunning);

		public ICommand CloseCommand => _closeCommand ??= new DelegateCommand(Close);

		private void StartBenchmark()
		{
			var newCts = new CancellationTokenSource();
			// The exchange publishes the new source before the old one is disposed, so Cancel and
			// Close, which read _cts, always reach the run that is starting.
			var oldCts = Interlocked.Exchange(ref _cts, newCts);
			oldCts.Dispose();  // Clean up previous if exists (e.g., after cancel)

			// Fire-and-forget: RunBenchmarkAsync handles its own exceptions. If the token is
			// already cancelled when Task.Run schedules, the delegate never runs and the cancelled
			// task is discarded.
			_ = RunBenchmarkAsync(newCts.Token);
		}

		private void CancelBenchmark()
		{
			var cts = Volatile.Read(ref _cts);
			cts.Cancel();
		}

		private void Close()
		{
			var cts = Volatile.Read(ref _cts);
			// Cancelling before raising close lets a running loop stop at its next cancellation
			// check.
			cts.Cancel();  // Cancel any running work
			RaiseCloseDialog();
		}

		private async Task RunBenchmarkAsync(CancellationToken ct)
		{
			await Task.Run(async () =>
			{
				try
				{
					IsBenchmarkRunning = true;
					Progress = 0;
					_results.Clear();
					HasResults = false;

					// Only enabled profiles are tested, and any profile whose codec name is
					// "rawvideo" is left out.
					var profilesToTest = _model.EncoderProfiles.Items
						.Where(p => p.IsEnabled)
						.Where(p => p.EncoderOptions.VideoAvCodecName != "rawvideo")
						.ToArray();

					// Total jobs = profiles × sizes × concurrencies
					var totalJobs = profilesToTest.Length * Sizes.Length * Concurrencies.Length;

					var progress = new Progress<double>();
					progress.ProgressChanged += (_, d) =>
						Progress = d;

					// Use composite job collator to aggregate progress from multiple sub-jobs
					var collator = new JobProgressCollator<double, double>(
						progress,
						l => l.Values.Sum() / totalJobs,
						MathHelper.Max);

					// Collect benchmark entries for plot model updates
					var benchmarkEntries = new List<VideoEncodingBenchmarkEntry>();

					// Create testers - one per size since they encompass multiple concurrency levels
					using var testers = new DisposableGroup();
					// Entry order is size first, then profile, then concurrency. With profiles A
					// and B, for instance, the order is SD-A-1, SD-A-2, SD-B-1, SD-B-2, then the
					// HD ones.
					foreach (var size in Sizes)
					{
						// Each tester is kept alive until the run loop below has finished,
						// because every entry built here keeps a reference to it.
						var tester = _factory.Create(BenchmarkFps, BenchmarkSeconds, size);
						testers.Add(tester);

						// Generate images (shared across all profiles/concurrency)
						await tester.GenerateImages(ct);

						foreach (var profile in profilesToTest)
						{
							foreach (var concurrency in Concurrencies)
							{
								ct.ThrowIfCancellationRequested();

								benchmarkEntries.Add(new VideoEncodingBenchmarkEntry(tester, profile, concurrency, BenchmarkSeconds, BenchmarkFps));
							}
						}
					}

					// Run benchmarks
					using var benchmarkDisposables = new DisposableGroup(benchmarkEntries);
					foreach (var benchmarkEntry in benchmarkEntries)
					{
						try
						{
							// An OperationCanceledException thrown here after cancellation is not
							// caught by the per-entry catch below, so the loop stops.
							ct.ThrowIfCancellationRequested();

							StatusMessage = $"Testing {benchmarkEntry.Profile.ProfileName} - {benchmarkEntry.Category}...";

							// Each entry gets its own sub-progress, keyed by its category text
							// joined to the profile name.
							var progressSub = collator.CreateProgress(benchmarkEntry.Category + benchmarkEntry.Profile.Name);
							var result = await benchmarkEntry.Run(
								subProgress: progressSub,
								ct: ct);

							_results.Add(result);

							// Update plot model incrementally
							UpdatePlotModel(benchmarkEntries);
						}
						catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
						{
							Log.VM.Warn(ex, $"Failed to test encoder profile {benchmarkEntry.Profile.Name}");
							_results.Add(new VideoEncodingBenchmarkResult(
								benchmarkEntry.Category,
								benchmarkEntry.Profile,
								ex));
						}
					}

					// Generate recommendation summary
					GenerateRecommendationSummary();

					HasResults = true;
					StatusMessage = "Benchmark complete!";
				}
				catch (OperationCanceledException)
				{
					StatusMessage = "Benchmark cancelled.";
				}
				catch (Exception ex)
				{
					Log.VM.Error(ex, "Benchmark failed");
					StatusMessage = $"Benchmark failed: {ex.Message}";
				}
				finally
				{
					IsBenchmarkRunning = false;
					// Progress is set to 1 on completion, cancellation and failure alike.
					Progress = 1;
				}
			}, ct);
		}

		private void GenerateRecommendationSummary()
		{
			var successfulResults = _results.Items.Where(r => r.Exception == null).ToList();
			if (successfulResults.Count == 0)
			{
				RecommendationSummary = "No valid results. All encoders failed.";
				return;
			}

			// Find best encoder for common scenarios
			var recommendations = new List<string>
			{
				"Recommended encoder by scenario:"
			};

			// Best for each category
			foreach (var group in successfulResults.GroupBy(r => r.Category).OrderBy(g => g.Key))
			{
				// MaxBy keeps the first result on an FPS tie. A category with results of 240 and
				// 310 FPS therefore yields "  • category: name (310 FPS)".
				var best = group.MaxBy(r => r.FPS);
				recommendations.Add($"  • {group.Key}: {best.Profile.ProfileName} ({best.FPS:F0} FPS)");
			}

			// Warn about any failures
			var failures = _results.Items.Where(r => r.Exception != null).ToList();
			// The failure count covers every entry that threw, so the summary can list successes
			// and still report failures.
			if (failures.Count > 0)
			{
				recommendations.Add("");
				recommendations.Add($"{failures.Count} test(s) failed - see warnings below.");
			}

			RecommendationSummary = string.Join(Environment.NewLine, recommendations);
		}

		/// <summary>
		/// Ten colours in series order; OxyPlot cycles through DefaultColors when there are more
		/// series than colours.
		/// </summary>
		private static readonly string[] ColorHexValues = ["#4C72B0", "#DD8452", "#55A868", "#C44E52", "#8172B3", "#937860", "#DA8BC3", "#8C8C8C", "#CCB974", "#64B5CD"];

		private PlotModelSafeReuse CreatePlotModel()
		{
			var textColor = OxyColor.FromRgb(220, 220, 220);
			var strokeColor = OxyColor.FromRgb(BenchmarkFps, BenchmarkFps, BenchmarkFps);

			var model = new PlotModelSafeReuse
			{
				Title = "Video Encoder Performance",
				TitleFontSize = 14,
				TitleColor = textColor,
				TextColor = textColor,
				PlotAreaBorderColor = strokeColor,
				PlotMargins = new OxyThickness(double.NaN),
			};

			model.Legends.Add(new Legend
			{
				LegendPlacement = LegendPlacement.Outside,
				LegendPosition = LegendPosition.BottomCenter,
				LegendOrientation = LegendOrientation.Horizontal,
				LegendBorderThickness = 0,
				LegendPadding = 0,
				LegendMargin = 0,
				LegendFontSize = 11,
				LegendTextColor = textColor,
			});

			// Convert WPF colors to OxyColors
			var colors = ColorHexValues
				.Select(ColorConverter.ConvertFromString)
				.Cast<Color>()
				.Select(c => OxyColor.FromArgb(c.A, c.R, c.G, c.B))
				.ToList();

			model.DefaultColors = colors;

			return model;
		}

		private void UpdatePlotModel(
			List<VideoEncodingBenchmarkEntry> benchmarkEntries)
		{
			// Series and axes are rebuilt from scratch on every call instead of being patched.
			PlotModel.Series.Clear();
			PlotModel.Axes.Clear();

			var textColor = OxyColor.FromRgb(220, 220, 220);
			var strokeColor = OxyColor.FromRgb(BenchmarkFps, BenchmarkFps, BenchmarkFps);

			var successfulResults = _results.Items.Where(r => r.Exception == null).ToList();
			// With no successes, the method returns after clearing and before InvalidatePlot,
			// leaving the model without series or axes.
			if (successfulResults.Count == 0)
				return;

			var categories = benchmarkEntries.Select(e => e.Category).Distinct().ToList();
			// Profiles are deduplicated by display name, and bars are looked up by that same name.
			var profiles = benchmarkEntries.Select(e => e.Profile).DistinctBy(p => p.ProfileName).ToList();

			var categoryAxis = new CategoryAxis
			{
				Position = AxisPosition.Left,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				MaximumPadding = 0.02,
				TextColor = textColor,
				TicklineColor = strokeColor,
				AxislineColor = strokeColor,
			};
			foreach (var category in categories)
			{
				categoryAxis.Labels.Add(category);
			}

			foreach (var profile in profiles)
			{
				var series = new BarSeries
				{
					Title = profile.ProfileName,
					IsStacked = false,
					LabelFormatString = "{0:F0} FPS",
					LabelPlacement = LabelPlacement.Outside,
					BarWidth = 25,
				};

				foreach (var category in categories)
				{
					// One bar per category is added in axis order, so bar position matches the
					// axis label index.
					var result = successfulResults.FirstOrDefault(
						r => r.Category == category &&
							 r.Profile.ProfileName == profile.ProfileName);

					var fps = result?.FPS ?? double.NaN;
					// A category index of -1 makes OxyPlot place the item by its position in
					// Items, which matches the category order above.
					series.Items.Add(new BarItem(fps, -1));
				}

				PlotModel.Series.Add(series);
			}

			var linearAxis = new LinearAxis
			{
				Position = AxisPosition.Bottom,
				Title = "FPS",
				MinimumPadding = 0,
				MaximumPadding = 0.06,
				AbsoluteMinimum = 0,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				TextColor = textColor,
				TitleColor = textColor,
				TicklineColor = strokeColor,
				AxislineColor = strokeColor,
				MajorGridlineStyle = LineStyle.Dot,
				MajorGridlineColor = strokeColor,
			};

			PlotModel.Axes.Add(categoryAxis);
			PlotModel.Axes.Add(linearAxis);

			// updateData: true makes the plot re-read the rebuilt series and axes.
			PlotModel.InvalidatePlot(updateData: true);
		}

		public void Dispose()
		{
			// The flag is set in finally, so a throwing Dispose call is not retried on a second
			// call.
			if (_isDisposed) return;
			try
			{
				_cts.Dispose();
				_results.Dispose();
				_cd.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}
