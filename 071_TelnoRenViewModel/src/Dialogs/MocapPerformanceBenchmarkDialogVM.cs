/*
 * Runs a grid of mocap inference benchmarks over execution providers, batch sizes and copy
 * strategies. It shows the results in bound collections and a line chart, and stores a
 * per-provider, per-batch winner table as JSON under the app data path. One DynamicData source
 * list holds every result: two filtered views split it into successes and errors for the UI, and
 * the chart and recommendation text are rebuilt from the same items. The constructor loads any
 * earlier cache file so past results show at once. Starting a run swaps in a new cancellation
 * source before a fire-and-forget run; cancel, close and Dispose all stop that run through the
 * same source.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using DynamicData.Binding;
using System.Windows.Media;
using OxyPlot;
using DynamicData;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using ReactiveUI;
using SourceList = DynamicData.SourceList<TelnoRen.ViewModel.Interfaces.MocapBenchmarkResult>;

using MotionCatalyst.Logging;
using System;

using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Text.Json;
using System.Threading;

using System.Threading.Tasks;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class MocapPerformanceBenchmarkDialogVM : ViewModelDialogReactiveBase, IMocapPerformanceBenchmarkDialogVM, IDisposable
{
    /// <summary>
    /// Nine batch sizes, tested in this order for every provider and strategy. Size 1 is labelled
    /// Live and any larger size Processing, and the plot's fixed x axis from 0 to 52 holds the
    /// largest, 48.
    /// </summary>
    private static readonly int[] BatchSizes = [1, 2, 4, 8, 12, 16, 24, 32, 48];

    /// <summary>
    /// Name is the key passed to the benchmark delegate and used by the strategy filter, while
    /// DisplayName is what results, the cache and the chart store. Winner marking maps Name back to
    /// DisplayName through this table, so both columns must stay unique. DisableCache is forwarded
    /// to the delegate.
    /// </summary>
    private static readonly (string Name, string DisplayName, bool IsGpuTensor, bool DisableCache)[] Strategies =
    [
        ("CpuCopy", "CPU Copy", false, false),
        ("ZeroCopy", "Zero-Copy (GPU)", true, false)
    ];

    /// <summary>
    /// Indented JSON for the cache file written by SaveCacheAsync.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    // Muted pastels for GitHub-dark readability
    private static readonly string[] ColorHexValues =
    ["#4C72B0", "#DD8452", "#55A868", "#C44E52"];

    /// <summary>
    /// Single store for every result, whether success or failure, fresh or loaded from cache. The
    /// filtered views, the chart and the summary all read from it, and RunBenchmarkAsync clears it
    /// at the start of each run.
    /// </summary>
    private readonly SourceList _results = new();
    /// <summary>
    /// Filled by the first subscription in the constructor on the UI dispatcher, so it can trail
    /// _results briefly.
    /// </summary>
    private readonly ReadOnlyObservableCollection<MocapBenchmarkResult> _resultsView;
    private readonly ReadOnlyObservableCollection<MocapBenchmarkResult> _errorsView;
    /// <summary>
    /// Holds both view subscriptions so Dispose ends them together.
    /// </summary>
    private readonly DisposableGroup _cd = new();
    /// <summary>
    /// Fixed file name under the given app data path; the same file is read at construction and
    /// overwritten after each run with at least one success.
    /// </summary>
    private readonly string _cachePath;
    /// <summary>
    /// Called once per test with provider, batch size, strategy Name, DisableCache flag and the
    /// run's token; its result is stored as the FPS value. Any exception other than a cancellation
    /// of that token becomes an error result rather than ending the run.
    /// </summary>
    private readonly Func<ExecutionProviderEnum, int, string, bool, CancellationToken, Task<double>> _benchmarkFunc;
    private readonly ExecutionProviderEnum _currentExecutionProvider;
    private readonly ExecutionProviderEnum[] _availableExecutionProviders;

    /// <summary>
    /// Source for the current run; StartBenchmark replaces it atomically, so cancel and close reach
    /// the latest run.
    /// </summary>
    private CancellationTokenSource _cts = new();
    private bool _isBenchmarkRunning;
    private double _progress;
    private string _statusMessage = "Ready to benchmark";
    private string _recommendationSummary = string.Empty;
    private string _gpuName;
    private bool _hasResults;
    private bool _hasCachedResults;
    private DelegateCommand _startBenchmarkCommand;
    private DelegateCommand _cancelBenchmarkCommand;
    private DelegateCommand _closeCommand;
    private bool _isDisposed;
    private bool _testAllExecutionProviders;
    private BenchmarkStrategyFilter _selectedStrategyFilter = BenchmarkStrategyFilter.All;

    public MocapPerformanceBenchmarkDialogVM(
        string appDataPath,
        string gpuName,
        ExecutionProviderEnum currentExecutionProvider,
        ExecutionProviderEnum[] availableExecutionProviders,
        Func<ExecutionProviderEnum, int, string, bool, CancellationToken, Task<double>> benchmarkFunc,
        ISchedulers schedulers)
    {
        _gpuName = gpuName;
        _currentExecutionProvider = currentExecutionProvider;
        _availableExecutionProviders = availableExecutionProviders;
        _benchmarkFunc = benchmarkFunc;
        _cachePath = Path.Combine(appDataPath, "mocap_perf_cache.json");

        // With AUTO as the current provider, only that single entry is tested by default; any
        // other current provider makes the default a sweep over every available provider.
        _testAllExecutionProviders = currentExecutionProvider != ExecutionProviderEnum.AUTO;

        // Success results bound to UI
        _cd.Add(_results
            .Connect()
            .Filter(r => r.IsSuccess)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _resultsView)
            .Subscribe());

        // Error results bound to UI
        _cd.Add(_results
            .Connect()
            .Filter(r => r.Exception != null)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _errorsView)
            .Subscribe());

        // Built once and kept for the dialog's life; UpdatePlotModel only replaces its series and
        // axes, so a binding to PlotModel never needs to change.
        PlotModel = CreatePlotModel();

        // Runs synchronously in the constructor and may already fill _results, the status text,
        // the chart and the summary from a previous run's file.
        LoadCachedResults();
    }

    #region Properties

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

    public string GpuName
    {
        get => _gpuName;
        private set => this.RaiseAndSetIfChanged(ref _gpuName, value);
    }

    public bool HasResults
    {
        get => _hasResults;
        private set => this.RaiseAndSetIfChanged(ref _hasResults, value);
    }

    public bool HasCachedResults
    {
        get => _hasCachedResults;
        private set => this.RaiseAndSetIfChanged(ref _hasCachedResults, value);
    }

    public string RecommendationSummary
    {
        get => _recommendationSummary;
        private set => this.RaiseAndSetIfChanged(ref _recommendationSummary, value);
    }

    public PlotModel PlotModel { get; }

    /// <summary>
    /// Only successful results, as filtered in the constructor.
    /// </summary>
    public ReadOnlyObservableCollection<MocapBenchmarkResult> Results => _resultsView;

    /// <summary>
    /// Only results that carry an exception.
    /// </summary>
    public ReadOnlyObservableCollection<MocapBenchmarkResult> Errors => _errorsView;

    public ExecutionProviderEnum CurrentExecutionProvider => _currentExecutionProvider;

    public ExecutionProviderEnum[] AvailableExecutionProviders => _availableExecutionProviders;

    public bool TestAllExecutionProviders
    {
        get => _testAllExecutionProviders;
        set => this.RaiseAndSetIfChanged(ref _testAllExecutionProviders, value);
    }

    public BenchmarkStrategyFilter SelectedStrategyFilter
    {
        get => _selectedStrategyFilter;
        set => this.RaiseAndSetIfChanged(ref _selectedStrategyFilter, value);
    }

    public bool HasMultipleExecutionProviders => _availableExecutionProviders.Length > 1;

    /// <summary>
    /// Read from the field at each access; for example, with three available providers and the
    /// sweep on, it reads "Testing all 3 execution providers".
    /// </summary>
    public string ExecutionProviderDescription =>
        _testAllExecutionProviders
            ? $"Testing all {_availableExecutionProviders.Length} execution providers"
            : $"Testing {_currentExecutionProvider} only";

    #endregion

    #region Commands

    /// <summary>
    /// Created lazily on first access and then reused; its can-execute test allows a start only
    /// while no run is in progress, and the cancel command uses the opposite test.
    /// </summary>
    public ICommand StartBenchmarkCommand =>
        _startBenchmarkCommand ??= new DelegateCommand(StartBenchmark, () => !IsBenchmarkRunning);

    public ICommand CancelBenchmarkCommand =>
        _cancelBenchmarkCommand ??= new DelegateCommand(CancelBenchmark, () => IsBenchmarkRunning);

    public ICommand CloseCommand =>
        _closeCommand ??= new DelegateCommand(Close);

    /// <summary>
    /// The new source is created before launch, so the run never receives a token that has just
    /// been disposed. The returned task is discarded because RunBenchmarkAsync catches its own
    /// errors and reports them through StatusMessage.
    /// </summary>
    private void StartBenchmark()
    {
        var cts = new CancellationTokenSource();
        // Exchange publishes the new source and hands back the previous one in one step, and that
        // previous one is then disposed.
        Interlocked.Exchange(ref _cts, cts)?.Dispose();
        _ = RunBenchmarkAsync(cts.Token);
    }

    private void CancelBenchmark()
    {
        // The volatile read picks up the source most recently published by StartBenchmark.
        Volatile.Read(ref _cts).Cancel();
    }

    private void Close()
    {
        // Any running benchmark is cancelled before the dialog is asked to close; with nothing
        // running, the cancel has no visible effect.
        Volatile.Read(ref _cts).Cancel();
        RaiseCloseDialog();
    }

    #endregion

    #region Benchmark Execution

    /// <summary>
    /// Iterates providers, then batch sizes, then strategies, running one test at a time. Every
    /// outcome ends in a status message and the finally block, so callers never see an exception
    /// from it. A cancel leaves the results gathered so far in the list, but writes no cache and
    /// builds no new summary.
    /// </summary>
    internal async Task RunBenchmarkAsync(CancellationToken ct)
    {
        try
        {
            IsBenchmarkRunning = true;
            Progress = 0;
            // Clearing drops any cached results loaded at construction, so the views and chart
            // show only the new run.
            _results.Clear();
            HasResults = false;

            // Determine which execution providers to test
            var epsToTest = _testAllExecutionProviders ? _availableExecutionProviders : [_currentExecutionProvider];

            // Filter strategies based on selection
            var strategiesToTest = SelectedStrategyFilter switch
            {
                BenchmarkStrategyFilter.GpuOnly => Strategies.Where(s => s.Name == "ZeroCopy").ToArray(),
                BenchmarkStrategyFilter.CpuOnly => Strategies.Where(s => s.Name == "CpuCopy").ToArray(),
                _ => Strategies,
            };

            // Example: two providers and both strategies give 2 × 9 × 2 = 36 tests; after 9 are
            // done, Progress is 0.25.
            var totalTests = epsToTest.Length * BatchSizes.Length * strategiesToTest.Length;
            var completedTests = 0;

            // Track all results for cache saving
            var allResults = new List<MocapBenchmarkResult>();

            foreach (var ep in epsToTest)
            {
                ct.ThrowIfCancellationRequested();

                foreach (var batchSize in BatchSizes)
                {
                    ct.ThrowIfCancellationRequested();
                    // The summary later splits winners along this same Live and Processing line.
                    var batchMode = batchSize == 1 ? "Live" : "Processing";
                    var epSuffix = epsToTest.Length > 1 ? $" [{ep}]" : "";

                    StatusMessage = $"Testing batch size {batchSize} ({batchMode}){epSuffix}...";

                    // Holds only successful measurements, keyed by strategy Name, so failed tests
                    // never compete for the winner.
                    var batchResults = new List<(string Strategy, double Fps)>();

                    foreach (var (name, displayName, isGpuTensor, disableCache) in strategiesToTest)
                    {
                        // Checked at each loop level, so a cancel stops before the next test
                        // starts even if the delegate ignores the token.
                        ct.ThrowIfCancellationRequested();

                        var label = epsToTest.Length > 1 ? $"{displayName} [{ep}]" : displayName;
                        StatusMessage = $"Testing {label} with batch size {batchSize}...";

                        try
                        {
                            var fps = await _benchmarkFunc(ep, batchSize, name, disableCache, ct);
                            batchResults.Add((name, fps));

                            var result = new MocapBenchmarkResult(
                                executionProvider: ep,
                                strategyName: displayName,
                                batchSize: batchSize,
                                batchMode: batchMode,
                                fps: fps,
                                isWinner: false);

                            allResults.Add(result);
                            _results.Add(result);
                        }
                        catch (OperationCanceledException) when (ct.IsCancellationRequested)
                        {
                            // Only a cancel of this run's own token ends the loop; an
                            // OperationCanceledException with any other cause falls to the next
                            // handler and is recorded as a failed test.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and stored as an error result, so it shows in
                            // the Errors view; SaveCacheAsync later drops it. The loop then moves
                            // on to the next strategy.
                            Log.VM.Warn(ex, $"Benchmark failed for {name} batch {batchSize} EP {ep}");

                            var errorResult = new MocapBenchmarkResult(
                                executionProvider: ep,
                                strategyName: displayName,
                                batchSize: batchSize,
                                batchMode: batchMode,
                                exception: ex);

                            allResults.Add(errorResult);
                            _results.Add(errorResult);
                        }

                        // Runs after every test, failed or not, so the chart grows point by point;
                        // HasResults turns true on the first completed test.
                        completedTests++;
                        Progress = (double)completedTests / totalTests;
                        HasResults = true;
                        UpdatePlotModel();
                    }

                    // Mark the winner for this EP+batch combination
                    if (batchResults.Count > 0)
                    {
                        // MaxBy keeps the first of equal maxima, so on a tie the strategy earlier
                        // in Strategies wins. Example: CpuCopy at 120 FPS and ZeroCopy at 150 FPS
                        // mark only the Zero-Copy result for that provider and batch.
                        var winner = batchResults.MaxBy(r => r.Fps);
                        foreach (var result in allResults.Where(r =>
                            r.ExecutionProvider == ep && r.BatchSize == batchSize &&
                            r.StrategyName == Strategies.First(s => s.Name == winner.Strategy).DisplayName))
                        {
                            // The flag is set on the same objects held in _results, so no
                            // re-adding is needed.
                            result.IsWinner = true;
                        }
                    }
                }
            }

            // Save cache
            var cached = await SaveCacheAsync(allResults, ct);

            // Generate recommendation
            GenerateRecommendationSummary(allResults, cached);

            // A failed save still reports completion, only with a different message;
            // SaveCacheAsync also returns false when no test succeeded.
            StatusMessage = cached
                ? "Benchmark complete! Optimal settings have been saved."
                : "Benchmark complete, but the results could not be saved.";
        }
        catch (OperationCanceledException)
        {
            // Reached from any loop check, from a cancellation rethrown by the delegate, or from a
            // cache write cancelled by the token.
            StatusMessage = "Benchmark cancelled.";
        }
        catch (Exception ex)
        {
            // Handles errors raised outside the per-test handler, such as in winner marking or
            // summary building.
            Log.VM.Error(ex, "Benchmark failed");
            StatusMessage = $"Benchmark failed: {ex.Message}";
        }
        finally
        {
            // Runs on every exit path, so the running flag always clears and Progress is set to 1
            // even after a cancel or failure.
            IsBenchmarkRunning = false;
            Progress = 1;
        }
    }

    /// <summary>
    /// Uses successes only: the best batch-1 result is the Live pick and the best over larger
    /// batches is the Processing pick, with FPS rounded by F0. It is called after a run with the
    /// save outcome and after a cache load with saved set to true.
    /// </summary>
    private void GenerateRecommendationSummary(List<MocapBenchmarkResult> results, bool saved)
    {
        var successResults = results.Where(r => r.IsSuccess).ToList();

        if (successResults.Count == 0)
        {
            RecommendationSummary = "No valid results. Using default settings.";
            return;
        }

        // Provider tags are added to the lines only when successes span more than one provider.
        var hasMultipleEps = successResults.Select(r => r.ExecutionProvider).Distinct().Count() > 1;
        var lines = new List<string>
        {
            $"Recommended settings based on your GPU:"
        };

        // Live mode winner (batch = 1)
        var liveResults = successResults.Where(r => r.BatchSize == 1).ToList();
        if (liveResults.Count > 0)
        {
            // The null-forgiving operator holds because the list was just checked to be non-empty.
            var liveWinner = liveResults.MaxBy(r => r.FPS)!;
            var epLabel = hasMultipleEps ? $" [{liveWinner.ExecutionProvider}]" : "";
            lines.Add($"  • Live mode: {liveWinner.StrategyName}{epLabel} @ {liveWinner.FPS:F0} FPS");
        }

        // Processing mode winner (batch > 1)
        var processingResults = successResults.Where(r => r.BatchSize > 1).ToList();
        if (processingResults.Count > 0)
        {
            var processingWinner = processingResults.MaxBy(r => r.FPS)!;
            var epLabel = hasMultipleEps ? $" [{processingWinner.ExecutionProvider}]" : "";
            lines.Add($"  • Processing mode: {processingWinner.StrategyName}{epLabel} @ batch {processingWinner.BatchSize} ({processingWinner.FPS:F0} FPS)");

            // Per-EP peak throughput breakdown
            if (hasMultipleEps)
            {
                lines.Add("");
                lines.Add("Peak throughput by execution provider:");
                // Example: one provider peaking at 300 FPS and another at 450 FPS list the second
                // first, each with the strategy and batch of its peak.
                foreach (var (ep, peak) in processingResults
                    .GroupBy(r => r.ExecutionProvider)
                    .Select(g => (EP: g.Key, Peak: g.MaxBy(r => r.FPS)!))
                    .OrderByDescending(x => x.Peak.FPS))
                {
                    lines.Add($"  • {ep}: {peak.StrategyName} @ batch {peak.BatchSize} ({peak.FPS:F0} FPS)");
                }
            }
        }

        if (saved)
        {
            lines.Add("");
            lines.Add("The results are saved for reference.");
        }

        RecommendationSummary = string.Join(Environment.NewLine, lines);
    }

    #endregion

    #region Cache

    /// <summary>
    /// Writes one entry per provider and batch pair, holding the winning display name and FPS plus
    /// the best FPS of every strategy in that pair, and returns true only after the file is
    /// written. Other failures are logged and return false, while a cancellation propagates to
    /// RunBenchmarkAsync's cancel handler.
    /// </summary>
    private async Task<bool> SaveCacheAsync(
        List<MocapBenchmarkResult> results,
        CancellationToken ct)
    {
        try
        {
            var cache = new MocapBenchmarkCache
            {
                GpuName = GpuName,
                GpuId = GpuName,
                DriverVersion = "Unknown",
                OrtVersion = "Unknown",
                TestedAt = DateTime.UtcNow
            };

            var successResults = results.Where(r => r.IsSuccess).ToList();
            // With no successful result nothing is written, so any earlier cache file stays as it
            // was.
            if (successResults.Count == 0)
                return false;

            // Example: results for one provider at batch 8 form one group; if CPU Copy reached 120
            // and Zero-Copy 150, the entry records Zero-Copy and 150, along with both values.
            foreach (var epBatchGroup in successResults.GroupBy(r => (r.ExecutionProvider, r.BatchSize)))
            {
                var (ep, batchSize) = epBatchGroup.Key;
                var winner = epBatchGroup.MaxBy(r => r.FPS)!;

                // Grouping by strategy and taking the max collapses repeated strategy names to
                // their best FPS instead of colliding on one dictionary key. LoadCachedResults
                // reads keys back with TryParseKey, so MakeKey and TryParseKey must stay in step.
                cache.Results[MocapBenchmarkCache.MakeKey(ep, batchSize)] = new MocapBenchmarkCacheEntry
                {
                    Winner = winner.StrategyName,
                    FPS = winner.FPS,
                    AllResults = epBatchGroup
                        .GroupBy(r => r.StrategyName)
                        .ToDictionary(g => g.Key, g => g.Max(r => r.FPS))
                };
            }

            var json = JsonSerializer.Serialize(cache, JsonOptions);
            // Overwrites any existing file, and the token lets a cancel abort the write.
            await File.WriteAllTextAsync(_cachePath, json, ct);

            // Set only after the write succeeds.
            HasCachedResults = true;
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.VM.Warn(ex, "Failed to save benchmark cache");
            return false;
        }
    }

    /// <summary>
    /// Turns each cache entry back into one result per stored strategy so the views, chart and
    /// summary show the previous run. A missing file is a normal case; any other failure, including
    /// unreadable JSON, is logged and leaves HasCachedResults false.
    /// </summary>
    private void LoadCachedResults()
    {
        try
        {
            if (!File.Exists(_cachePath))
            {
                HasCachedResults = false;
                return;
            }

            var json = File.ReadAllText(_cachePath);
            var cache = JsonSerializer.Deserialize<MocapBenchmarkCache>(json);

            // A null or empty cache returns without touching the status or HasCachedResults, which
            // keeps its default of false.
            if (cache == null || cache.Results.Count == 0) return;

            // Display cached results
            var displayResults = new List<MocapBenchmarkResult>();
            var skippedEntries = 0;

            foreach (var (key, entry) in cache.Results)
            {
                // Entries with an unreadable key are counted and skipped rather than failing the
                // whole load.
                if (!MocapBenchmarkCache.TryParseKey(key, out var epNullable, out var batchSize))
                {
                    skippedEntries++;
                    continue;
                }

                var batchMode = batchSize == 1 ? "Live" : "Processing";
                // Cache entries may predate the per-EP key format. Those aren't
                // discarded – falling back to the current EP keeps the cached
                // FPS data usable for batch/strategy selection.
                var ep = epNullable ?? _currentExecutionProvider;

                // Only each strategy's best FPS is stored, so the winner flag is rebuilt by
                // matching the stored winner name.
                foreach (var (strategyName, fps) in entry.AllResults)
                {
                    displayResults.Add(new MocapBenchmarkResult(
                        executionProvider: ep,
                        strategyName: strategyName,
                        batchSize: batchSize,
                        batchMode: batchMode,
                        fps: fps,
                        isWinner: strategyName == entry.Winner));
                }
            }

            if (skippedEntries > 0)
            {
                // Every entry failing to parse would otherwise look like an legitimately
                // empty cache - calling attention to it matters if the key format changes again.
                Log.VM.Warn($"Skipped {skippedEntries} of {cache.Results.Count} benchmark cache entries with a key this version cannot read");
            }

            // If every entry was skipped or held no strategy values, the cache counts as absent.
            if (displayResults.Count == 0)
            {
                HasCachedResults = false;
                return;
            }

            HasCachedResults = true;
            // The "g" format shows the stored test time as a short date and time in the current
            // culture.
            StatusMessage = $"Cached results from {cache.TestedAt:g} available. Run benchmark to update.";

            // Added in one call so the views get a single change set; the chart and summary are
            // then built from these items.
            _results.AddRange(displayResults);
            HasResults = true;
            UpdatePlotModel();

            GenerateRecommendationSummary(displayResults, saved: true);
        }
        catch (Exception ex)
        {
            Log.VM.Warn(ex, "Failed to load benchmark cache");
            HasCachedResults = false;
        }
    }

    #endregion

    #region Plot

    /// <summary>
    /// Builds the chart shell once: title, light text on dark colors, a horizontal legend under the
    /// plot, and four series colors that UpdatePlotModel cycles through.
    /// </summary>
    private PlotModelSafeReuse CreatePlotModel()
    {
        var foreground = OxyColor.FromRgb(220, 220, 220);
        var muted = OxyColor.FromRgb(100, 100, 100);

        // NaN margins let OxyPlot size the margins automatically around the axis labels.
        var model = new PlotModelSafeReuse
        {
            Title = "Mocap Inference Performance",
            TitleFontSize = 14,
            TitleColor = foreground,
            TextColor = foreground,
            PlotAreaBorderColor = muted,
            PlotMargins = new OxyThickness(double.NaN)
        };

        // Outside legend below the plot area, like a data legend
        model.Legends.Add(new Legend
        {
            LegendPlacement = LegendPlacement.Outside,
            LegendPosition = LegendPosition.BottomCenter,
            LegendOrientation = LegendOrientation.Horizontal,
            LegendBorderThickness = 0,
            LegendFontSize = 11,
            LegendTextColor = foreground
        });

        // Distinctive series colors (muted pastels for readability on GitHub dark)
        var seriesColors = ColorHexValues
            .Select(h => (System.Windows.Media.Color)ColorConverter.ConvertFromString(h))
            .Select(c => OxyColor.FromArgb(c.A, c.R, c.G, c.B))
            .ToList();

        // The hex strings are parsed through the WPF ColorConverter and copied channel by channel,
        // alpha included, into OxyColor values.
        model.DefaultColors = seriesColors;

        return model;
    }

    /// <summary>
    /// Rebuilds every series and both axes from scratch from the successful items in _results,
    /// after each test and after a cache load. It reads _results.Items directly rather than the UI
    /// views, so the chart does not wait on the dispatcher.
    /// </summary>
    private void UpdatePlotModel()
    {
        PlotModel.Series.Clear();
        PlotModel.Axes.Clear();

        var foreground = OxyColor.FromRgb(220, 220, 220);
        var muted = OxyColor.FromRgb(100, 100, 100);

        var successResults = _results.Items.Where(r => r.IsSuccess).ToList();
        // With no successes, the method stops here and leaves the series and axes empty.
        if (successResults.Count == 0)
            return;

        // Get distinct execution providers that have results
        var executionProviders = successResults
            .Select(r => r.ExecutionProvider)
            .Distinct()
            .ToList();

        var hasMultipleEps = executionProviders.Count > 1;
        var seriesIndex = 0;

        // Create series for each execution provider + strategy combination
        foreach (var ep in executionProviders)
        {
            // Provider order comes from first appearance in the results and strategy order from
            // the Strategies table, so series keep their colors across refreshes of the same run.
            foreach (var (_, displayName, _, _) in Strategies)
            {
                var strategyResults = successResults
                    .Where(r => r.ExecutionProvider == ep && r.StrategyName == displayName)
                    .OrderBy(r => r.BatchSize)
                    .ToList();

                if (strategyResults.Count == 0)
                    continue;

                // Colors cycle by series index: with four colors and two strategies per provider,
                // the first strategy of a third provider reuses the first color.
                var color = PlotModel.DefaultColors[seriesIndex % PlotModel.DefaultColors.Count];
                var seriesLabel = hasMultipleEps
                    ? $"{displayName} [{ep}]"
                    : displayName;

                // In the tracker format, {0} is the series title, {2} the x value and {4} the y
                // value.
                var lineSeries = new LineSeries
                {
                    Title = seriesLabel,
                    Color = color,
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 6,
                    MarkerFill = color,
                    StrokeThickness = 2,
                    TrackerFormatString = "{0}\nBatch: {2:F0}\nFPS: {4:F0}"
                };

                foreach (var result in strategyResults)
                {
                    lineSeries.Points.Add(new DataPoint(result.BatchSize, result.FPS));
                }

                PlotModel.Series.Add(lineSeries);
                seriesIndex++;
            }
        }

        // X-axis: batch sizes as linear axis (spread naturally)
        var xAxis = new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Title = "Batch Size",
            Minimum = 0,
            Maximum = 52,
            MajorStep = 4,
            MinorStep = 2,
            MajorGridlineStyle = LineStyle.Dot,
            MajorGridlineColor = muted,
            IsZoomEnabled = false,
            IsPanEnabled = false,
            TextColor = foreground,
            TitleColor = foreground,
            TicklineColor = muted,
            AxislineColor = muted,
            StringFormat = "0"
        };

        // Starts at zero with no maximum, so its top follows the highest FPS plotted.
        var yAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Title = "Frames per Second",
            Minimum = 0,
            MajorGridlineStyle = LineStyle.Dot,
            MajorGridlineColor = muted,
            IsZoomEnabled = false,
            IsPanEnabled = false,
            TextColor = foreground,
            TitleColor = foreground,
            TicklineColor = muted,
            AxislineColor = muted,
            StringFormat = "0"
        };

        PlotModel.Axes.Add(xAxis);
        PlotModel.Axes.Add(yAxis);
        // Passing true makes OxyPlot reprocess the series data, not only redraw, which the
        // replaced series need.
        PlotModel.InvalidatePlot(true);
    }

    #endregion

    /// <summary>
    /// Cancels any run, then releases the token source, the result list and the view subscriptions.
    /// The flag is set in finally, so a second call returns at once even if the first one threw.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _cts.Cancel();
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
