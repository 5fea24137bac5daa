/*
 * Captures, clears and reports the zero-set baseline of a chosen pressure pad device for a debug
 * view. The constructor first binds the device list on the UI scheduler. It then sets up change
 * notifications for the computed text properties, and only after that applies the defaults.
 * Commands are built lazily. Their handlers build a BaselineConfig from the settings properties,
 * call the selected device's ZeroSetCapture, and then refresh the baseline texts. The baseline
 * texts are recomputed from the device's ZeroSetBaseline grid on every read, and every
 * subscription is kept in one disposable group that Dispose releases.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

public sealed partial class PressureZeroSetDebugViewVM
    : ReactiveObject, IPressureZeroSetDebugViewVM, IDisposable
{

    #region Baseline

    /// <summary>
    /// These are the selection and capture-mode inputs. The source generator supplies their change
    /// notifications, and the constructor's subscriptions depend on them.
    /// </summary>
    [Reactive] public partial IPressurePadDevice? SelectedPressurePadDevice { get; set; }
    [Reactive] public partial BaselineCaptureMode SelectedBaselineType { get; set; }
    [Reactive] public partial double BaselineDurationSeconds { get; set; }
    [Reactive] public partial bool UseManualConfig { get; set; }

    /// <summary>
    /// These parameters are copied into BaselineCorrectionParameters only when UseManualConfig is
    /// true, but editing them still refreshes ConfigSummary and ConfigAnalysis.
    /// </summary>
    [Reactive] public partial BaselineCalculationMethod CalculationMethod { get; set; }
    [Reactive] public partial double StabilityThreshold { get; set; }
    [Reactive] public partial bool AllowNegativeCorrection { get; set; }
    [Reactive] public partial double BaselineOffset { get; set; }
    [Reactive] public partial int MinSamplesOverride { get; set; }
    [Reactive] public partial double UnloadedSensorRangeThreshold { get; set; }

    #endregion

    /// <summary>
    /// This is a read-only view over the bound device list, which the DynamicData binding in the
    /// constructor fills.
    /// </summary>
    public ReadOnlyObservableCollection<IPressurePadDevice> PressurePadDevices => _pressurePadDevices;


    public PressureZeroSetDebugViewVM(IPressurePadDevicesModel pressurePadDevicesModel)
    {
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);

        // Mirrors the model's device cache into _pressurePadDevices on the UI scheduler so the
        // view can bind to it. The out parameter is what assigns the readonly field, and the
        // subscription is added to _disposables for Dispose.
        _ = pressurePadDevicesModel.Devices
            .Connect()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .WhereNotNull()
            .Bind(out _pressurePadDevices)
            .SubCatchLog()
            .AddTo(_disposables);

        // Update the analysis when the selected device changes

        this.WhenAnyValue(x => x.SelectedPressurePadDevice)
            .Subscribe(_ => 
            {
                // BaselineAnalysis and DynamicRangeImpact have no backing field, so the view
                // re-reads them only when told to. WhenAnyValue also emits the current value when
                // subscribed, so these are raised once during construction.
                this.RaisePropertyChanged(nameof(BaselineAnalysis));
                this.RaisePropertyChanged(nameof(DynamicRangeImpact));
            })
            .AddTo(_disposables);

        // A change to any of these seven inputs re-raises the two configuration texts.
        // SelectedBaselineType and BaselineDurationSeconds are left out because neither text reads
        // them.
        this.WhenAnyValue(x => x.UseManualConfig, x => x.CalculationMethod, x => x.StabilityThreshold,
                         x => x.AllowNegativeCorrection, x => x.BaselineOffset, x => x.MinSamplesOverride, 
                         x => x.UnloadedSensorRangeThreshold)
            .Subscribe(_ => 
            {
                this.RaisePropertyChanged(nameof(ConfigSummary));
                this.RaisePropertyChanged(nameof(ConfigAnalysis));
            })
            .AddTo(_disposables);

        // Initialize with default settings
        SelectedBaselineType = BaselineCaptureMode.Manual;
        // These assignments come after the subscriptions, so the defaults also push fresh
        // notifications. The duration matters only when CreateBaselineConfigFromSettings builds an
        // Auto config.
        BaselineDurationSeconds = 2.0;
        InitializeAggressiveConfigDefaults();
    }


    private readonly ReadOnlyObservableCollection<IPressurePadDevice> _pressurePadDevices;
    private readonly DisposableGroup _disposables = [];

    /// <summary>
    /// These are backing fields for the lazily built commands. Each one is created on the first
    /// read of its ICommand property and reused afterwards.
    /// </summary>
    private ReactiveCommand<Unit, Unit>? _captureBaselineCommand;
    private ReactiveCommand<Unit, Unit>? _captureManualBaselineCommand;
    private ReactiveCommand<Unit, Unit>? _clearBaselineCommand;
    private ReactiveCommand<Unit, Unit>? _loadDefaultAggressiveCommand;
    private ReactiveCommand<Unit, Unit>? _loadAggressivePresetCommand;
    private ReactiveCommand<Unit, Unit>? _loadVeryAggressivePresetCommand;

    public string BaselineAnalysis
    {
        get
        {
            // The value is null when no device is selected or when the device holds no baseline,
            // and both cases show the same text.
            if (SelectedPressurePadDevice?.ZeroSetCapture.ZeroSetBaseline == null)
                return "No baseline captured";

            var stats = CalculateBaselineStatistics(SelectedPressurePadDevice.ZeroSetCapture.ZeroSetBaseline);
            // Min, Max and Range print with no decimals and the mean with one. For example, a grid
            // of 10, 20, 30, 40 gives Min=10, Max=40, Avg=25.0.
            return $"Baseline: Min={stats.min:F0}, Max={stats.max:F0}, Avg={stats.avg:F1}, Range={stats.range:F0}";
        }
    }

    public string DynamicRangeImpact
    {
        get
        {
            if (SelectedPressurePadDevice?.ZeroSetCapture.ZeroSetBaseline == null)
                return "No baseline - full dynamic range available";

            // The maximum is truncated to int and compared with a full scale of 100000 counts. For
            // example, a max of 12500.7 becomes 12500, which leaves 87500 counts and reports 12.5%
            // consumed.
            var baselineMax = (int)CalculateBaselineStatistics(SelectedPressurePadDevice.ZeroSetCapture.ZeroSetBaseline).max;
            var availableRange = 100000 - baselineMax;
            var percentageUsed = (double)baselineMax / 100000.0 * 100.0;

            return $"Dynamic range: {percentageUsed:F1}% consumed by baseline, {availableRange} counts available";
        }
    }

    /// <summary>
    /// The commands are created without a can-execute condition, so each handler checks for a
    /// selected device itself and returns silently when none is chosen.
    /// </summary>
    public ICommand CaptureBaselineCommand =>
        _captureBaselineCommand ??= ReactiveCommand.Create(CaptureBaseline);

    public ICommand CaptureManualBaselineCommand =>
        _captureManualBaselineCommand ??= ReactiveCommand.Create(CaptureManualBaseline);

    public ICommand ClearBaselineCommand =>
        _clearBaselineCommand ??= ReactiveCommand.Create(ClearBaseline);

    // Configuration commands
    public ICommand LoadDefaultManualConfigCommand => 
        _loadDefaultAggressiveCommand ??= ReactiveCommand.Create(LoadDefaultAggressive);
    
    /// <summary>
    /// Each preset command turns UseManualConfig on and overwrites all six parameters, so earlier
    /// manual edits are replaced.
    /// </summary>
    public ICommand LoadAggressivePresetCommand => 
        _loadAggressivePresetCommand ??= ReactiveCommand.Create(LoadAggressivePreset);
    
    public ICommand LoadVeryAggressivePresetCommand => 
        _loadVeryAggressivePresetCommand ??= ReactiveCommand.Create(LoadVeryAggressivePreset);

    public string ConfigSummary
    {
        get
        {
            if (!UseManualConfig)
                return "Using standard configuration";

            // Numbers use fixed decimals here. For example, a StabilityThreshold of 0.15 shows as
            // 0.15 and a BaselineOffset of 5 shows as 5.0.
            return $"Aggressive: {CalculationMethod}, Stability={StabilityThreshold:F2}, " +
                   $"NegativeCorr={AllowNegativeCorrection}, Offset={BaselineOffset:F1}, " +
                   $"MinSamples={MinSamplesOverride}, Range={UnloadedSensorRangeThreshold:F1}";
        }
    }

    public string ConfigAnalysis
    {
        get
        {
            if (!UseManualConfig)
                return "Standard configuration: Median baseline calculation, no negative correction, default stability thresholds.";

            // The text is built with AppendLine, so the result ends with a newline.
            var analysis = new StringBuilder();
            analysis.AppendLine("Aggressive Configuration Active:");
            analysis.AppendLine($"• Calculation Method: {CalculationMethod} - {CalculationMethod switch
            {
                BaselineCalculationMethod.Median => "Robust against outliers (recommended)",
                BaselineCalculationMethod.Mean => "Sensitive to all values, good for stable environments",
                BaselineCalculationMethod.Percentile25 => "More aggressive noise removal",
                BaselineCalculationMethod.Percentile10 => "Very aggressive noise removal (use with caution)",
                _ => "Unknown method"
            }}");
            // Below 0.1 reads Very strict, 0.1 up to just under 0.2 reads Strict, and 0.2 or more
            // reads Moderate. For example, 0.15 reads Strict.
            analysis.AppendLine($"• Stability Threshold: {StabilityThreshold:F2} - {(StabilityThreshold < 0.1 ? "Very strict" : StabilityThreshold < 0.2 ? "Strict" : "Moderate")}");
            analysis.AppendLine($"• Negative Correction: {(AllowNegativeCorrection ? "Allowed" : "Disabled")} - {(AllowNegativeCorrection ? "May improve accuracy but can introduce noise" : "Prevents negative values")}");
            analysis.AppendLine($"• Baseline Offset: {BaselineOffset:F1} counts - {(BaselineOffset > 0 ? "Adds buffer to prevent false negatives" : "No additional offset")}");
            // An override of zero or less prints as Default. Only values above 100 count as high
            // precision, so exactly 100 reads Standard precision.
            analysis.AppendLine($"• Minimum Samples: {(MinSamplesOverride > 0 ? MinSamplesOverride.ToString() : "Default")} - {(MinSamplesOverride > 100 ? "High precision baseline" : "Standard precision")}");
            // A threshold of exactly 3.0 already falls in the moderate band.
            analysis.AppendLine($"• Unloaded Threshold: {UnloadedSensorRangeThreshold:F1} counts - {(UnloadedSensorRangeThreshold < 3.0 ? "Very sensitive to noise" : "Moderate noise tolerance")}");

            return analysis.ToString();
        }
    }

    public void Dispose()
    {
        // Releases the device binding and both notification subscriptions together.
        _disposables.Dispose();
    }

    /// <summary>
    /// Sets the same values as LoadDefaultAggressive but leaves UseManualConfig off. Construction
    /// therefore starts on the standard configuration while the manual fields already hold the
    /// default parameters.
    /// </summary>
    private void InitializeAggressiveConfigDefaults()
    {
        var defaults = BaselineCorrectionParameters.Default;
        UseManualConfig = false; // Start with standard config by default
        CalculationMethod = defaults.CalculationMethod;
        StabilityThreshold = defaults.StabilityThreshold;
        AllowNegativeCorrection = defaults.AllowNegativeCorrection;
        BaselineOffset = defaults.BaselineOffset;
        MinSamplesOverride = defaults.MinSamplesOverride;
        UnloadedSensorRangeThreshold = defaults.UnloadedSensorRangeThreshold;
    }

    /// <summary>
    /// Differs from the startup defaults only by turning UseManualConfig on, which makes the
    /// capture handlers pass these values to the device.
    /// </summary>
    private void LoadDefaultAggressive()
    {
        var defaults = BaselineCorrectionParameters.Default;
        UseManualConfig = true;
        CalculationMethod = defaults.CalculationMethod;
        StabilityThreshold = defaults.StabilityThreshold;
        AllowNegativeCorrection = defaults.AllowNegativeCorrection;
        BaselineOffset = defaults.BaselineOffset;
        MinSamplesOverride = defaults.MinSamplesOverride;
        UnloadedSensorRangeThreshold = defaults.UnloadedSensorRangeThreshold;

        Log.VM.Trace("Loaded default aggressive zero set configuration");
    }

    private void LoadAggressivePreset()
    {
        var aggressive = BaselineCorrectionParameters.Aggressive;
        UseManualConfig = true;
        CalculationMethod = aggressive.CalculationMethod;
        StabilityThreshold = aggressive.StabilityThreshold;
        AllowNegativeCorrection = aggressive.AllowNegativeCorrection;
        BaselineOffset = aggressive.BaselineOffset;
        MinSamplesOverride = aggressive.MinSamplesOverride;
        UnloadedSensorRangeThreshold = aggressive.UnloadedSensorRangeThreshold;

        Log.VM.Trace("Loaded aggressive baseline configuration preset");
    }

    private void LoadVeryAggressivePreset()
    {
        var veryAggressive = BaselineCorrectionParameters.VeryAggressive;
        UseManualConfig = true;
        CalculationMethod = veryAggressive.CalculationMethod;
        StabilityThreshold = veryAggressive.StabilityThreshold;
        AllowNegativeCorrection = veryAggressive.AllowNegativeCorrection;
        BaselineOffset = veryAggressive.BaselineOffset;
        MinSamplesOverride = veryAggressive.MinSamplesOverride;
        UnloadedSensorRangeThreshold = veryAggressive.UnloadedSensorRangeThreshold;

        Log.VM.Trace("Loaded very aggressive baseline configuration preset");
    }

    /// <summary>
    /// Maps the capture mode and the manual flag to a single BaselineConfig.
    /// BaselineDurationSeconds is used only in Auto mode, and any mode other than Auto or Manual
    /// yields BaselineConfig.None.
    /// </summary>
    private BaselineConfig CreateBaselineConfigFromSettings()
    {
        // Use aggressive configuration if enabled
        if (UseManualConfig)
        {
            // The six manual fields are passed by position, so their order here must match the
            // constructor's parameter order.
            var aggressiveConfig = new BaselineCorrectionParameters(
                CalculationMethod,
                StabilityThreshold,
                AllowNegativeCorrection,
                BaselineOffset,
                MinSamplesOverride,
                UnloadedSensorRangeThreshold);

            return SelectedBaselineType switch
            {
                BaselineCaptureMode.Auto => BaselineConfig.AutoAggressive(BaselineDurationSeconds, aggressiveConfig),
                BaselineCaptureMode.Manual => BaselineConfig.Manual(aggressiveConfig),
                _ => BaselineConfig.None
            };
        }

        // Fall back to standard configuration
        return SelectedBaselineType switch
        {
            BaselineCaptureMode.Auto => BaselineConfig.Auto(BaselineDurationSeconds),
            BaselineCaptureMode.Manual => BaselineConfig.Manual(),
            _ => BaselineConfig.None
        };
    }

    private bool CanExecuteDeviceCommand()
    {
        return SelectedPressurePadDevice != null;
    }

    /// <summary>
    /// Starts a baseline run on the selected device. In Manual mode the samples are taken later by
    /// CaptureManualBaseline.
    /// </summary>
    private void CaptureBaseline()
    {
        if (SelectedPressurePadDevice == null)
            return;

        try
        {
            // ConfigSummary is read here only to build the log text.
            var configDescription = UseManualConfig ? $" with aggressive config: {ConfigSummary}" : " with standard config";
            Log.VM.Debug($"Starting zero set baseline capture{configDescription}");
            
            // Create and apply the configuration
            if (UseManualConfig)
            {
                // The duration is passed through the built config, and only in Auto mode. The
                // standard branch builds its config the same way.
                var aggressiveConfig = CreateBaselineConfigFromSettings();
                SelectedPressurePadDevice.ZeroSetCapture.StartZeroSetBaseline(aggressiveConfig);
                Log.VM.Info($"Applied aggressive baseline configuration: {ConfigSummary}");
            }
            else
            {
                // Both branches start the device with the same built config. The manual branch
                // differs only by its extra Info log.
                SelectedPressurePadDevice.ZeroSetCapture.StartZeroSetBaseline(CreateBaselineConfigFromSettings());
            }
            
            if (SelectedBaselineType == BaselineCaptureMode.Manual)
            {
                Log.VM.Debug("Manual baseline - call CaptureZeroSetBaseline() when ready");
            }

            // Update the analysis display
            UpdateAnalysisDisplay();
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so the command keeps working. When the start
            // throws, the analysis refresh is skipped.
            Log.VM.Error(ex, "Failed to start zero set baseline capture");
        }
    }

    /// <summary>
    /// Takes the baseline immediately with a fixed 100 samples, whatever MinSamplesOverride holds.
    /// The built config is passed to the device only when UseManualConfig is on.
    /// </summary>
    private void CaptureManualBaseline()
    {
        if (SelectedPressurePadDevice == null)
            return;

        try
        {
            var configDescription = UseManualConfig ? $" with aggressive config: {ConfigSummary}" : " with standard config";
            Log.VM.Debug($"Capturing manual zero set baseline{configDescription}");
            
            // Create and apply aggressive configuration if enabled
            if (UseManualConfig)
            {
                var aggressiveConfig = CreateBaselineConfigFromSettings();
                // A manual capture takes 100 samples.
                SelectedPressurePadDevice.ZeroSetCapture.CaptureZeroSetBaseline(sampleCount: 100, aggressiveConfig);
            }
            else
            {
                SelectedPressurePadDevice.ZeroSetCapture.CaptureZeroSetBaseline(sampleCount: 100);
            }

            // Update the analysis display
            UpdateAnalysisDisplay();
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Failed to capture manual zero set baseline");
        }
    }

    private void ClearBaseline()
    {
        if (SelectedPressurePadDevice == null)
            return;

        try
        {
            Log.VM.Debug("Clearing zero set baseline");
            // After the reset, UpdateAnalysisDisplay makes the two baseline texts re-read the
            // device's current state.
            SelectedPressurePadDevice.ZeroSetCapture.ResetZeroSetBaseline();

            // Update the analysis display
            UpdateAnalysisDisplay();
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Failed to clear zero set baseline");
        }
    }

    /// <summary>
    /// Cast&lt;int&gt; walks every cell of the 2D grid row by row, so a 2x3 grid yields six values.
    /// Analyze is called before Result is read.
    /// </summary>
    private static (double min, double max, double avg, double range) CalculateBaselineStatistics(int[,] data)
    {
        // Convert 2D int array to double sequence
        var flattenedValues = data.Cast<int>().Select(x => (double)x);

        var stats = new DescriptiveStatistics(flattenedValues);
        stats.Analyze();
        var results = stats.Result;

        return (results.Min, results.Max, results.Mean, results.Range);
    }

    /// <summary>
    /// Capture and reset change the device's state, and nothing in this class observes that state.
    /// The handlers therefore call this method to raise the same two notifications that a device
    /// change raises.
    /// </summary>
    private void UpdateAnalysisDisplay()
    {
        // Force property change notifications to update the UI
        this.RaisePropertyChanged(nameof(BaselineAnalysis));
        this.RaisePropertyChanged(nameof(DynamicRangeImpact));
    }

}
