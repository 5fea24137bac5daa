using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using ConstraintResult = MelraLin.Collect.SensorPlate.ConstraintResult;

namespace MelraLin.Collect.PressurePad;

/// <summary>
/// Zero set helper for pressure pad devices that implements <see cref="IZeroSetHelper{TZero}"/>.
/// 
/// This class manages the zero-set calibration process for pressure sensing mats and devices,
/// handling pressure data collection, validation, baseline frame creation, and integration with
/// the device-specific zero-set processor.
/// 
/// Key features:
/// - Collects pressure data samples during the zero-set period
/// - Validates pressure stability before accepting calibration
/// - Creates baseline pressure frames representing the "zero" or unloaded state
/// - Integrates with device-specific zero-set processors for real-time correction
/// </summary>
public sealed class PressurePadZeroSetHelper : ZeroSetHelper<PressureSample, PressurePadZeroFrame>, IPressurePadZeroSetHelper
{
    private IPressurePadDevice? _device;
    private readonly PressureZeroSetProcessor _processor;
    private readonly CalibrationPressureBuffer _buffer; // Keep a reference to unsubscribe later.
    private IDisposable? _startScope;

    public PressurePadZeroSetHelper(IPressurePadDevice device, BaselineConfig zeroSetConfig)
        : base($"{nameof(PressurePadZeroSetHelper)} {device?.Identifier}")
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _processor = new PressureZeroSetProcessor(zeroSetConfig);
        _buffer = new CalibrationPressureBuffer();
    }

    protected override void OnMeasureZeroLevel()
    {
        if (_device is not null)
        {
            Log.Collect.Debug("Start listening for pressure data during calibration");

            // The handler is attached before the device starts, so the first samples are not
            // missed.
            _buffer.LastDataSample += OnPressureDataReceived;

            // Start listening for pressure data
            _startScope = _device.Start(_buffer); // Stored so the stop process will happen later as well.

            Log.Collect.Debug($"Started pressure pad data streaming for calibration: {_device.Identifier}");
        }

        // In Auto mode, baseline capture is not started here.
        if(_processor.Config.Mode != BaselineCaptureMode.Auto)
            _processor.StartBaselineCapture();

    }

    private void OnPressureDataReceived(PressureSample sample)
    {
        AddSamples([sample]);
    }

    public override void Dispose()
    {
        Log.Collect.Trace("Disposing pressure pad zero set helper");
        // Streaming stops before the handler is removed, so no sample reaches a disposed helper.
        _startScope?.Dispose();
        _startScope = null;
        _buffer.LastDataSample -= OnPressureDataReceived;

        base.Dispose();
    }

    protected override PressurePadZeroFrame? GetZeroFrame(IReadOnlyList<PressureSample> data)
    {
        if (data is null || data.Count == 0)
        {
            Log.Collect.Warn("Cannot create zero frame: no data provided.");
            return null;
        }

        try
        {
            Log.Collect.Info($"Creating zero frame from {data.Count} pressure samples");

            // Calculate statistical baseline from all samples
            var calculatedBaseline = PressureZeroSetProcessor.CalculateStatisticalBaseline(data, BaselineCalculationMethod.Mean);

            if (calculatedBaseline is not null)
            {
                // Convert back to PressurePadZeroFrame format
                var baseline = new PressurePadZeroFrame(calculatedBaseline.ConvertAll(v => (double)v));

                Log.Collect.Trace($"Zero frame created: {baseline}");

                // If we have a device (not a calibration buffer), set it as the baseline in the device's zero set processor
                if (_device is not null)
                {
                    // The processor gets the baseline only when a device is present.
                    _processor.SetBaseline(calculatedBaseline);
                    Log.Collect.Debug($"Updated device zero set processor with calibrated baseline");
                }

                return baseline;
            }
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Failed to create zero frame from pressure data.");
            return null;
        }

        return null;
    }

    protected override ConstraintResult ConstraintCheck(IReadOnlyList<PressureSample> data, PressurePadZeroFrame zeroLevel)
    {
        if (data.Count == 0)
        {
            return new ConstraintResult(false, "No data provided for constraint check");
        }

        if (zeroLevel.Array is null)
        {
            return new ConstraintResult(false, "No zero level provided for constraint check.");
        }

        try
        {
            // Validate pressure data stability
            bool isDataStable = ValidateDataStability(data);
            // Both checks always run before any result is looked at, so an exception in either one
            // makes the whole check fail.
            bool hasReasonableValues = ValidateReasonablePressureRange(data, zeroLevel);

            // Check basic constraints
            bool isWithinLimits = ValidateDimensions(data, zeroLevel);
            bool hasValidReference  = isDataStable;
            bool hasRequiredCoverage  = hasReasonableValues;

            // check sample dimensions match expected pressure pad layout.
            if (!isWithinLimits)
            {
                // The order matters: dimensions come first because the range check indexes the
                // zero frame with the sample's size.
                return new ConstraintResult(false, "Sample dimensions do not match expected pressure pad layout");
            }
            else if (!hasValidReference)
            {
                return new ConstraintResult(false, "Pressure data is not stable enough for calibration. Please ensure the pressure pad is unloaded and stable.");
            }
            else if (!hasRequiredCoverage)
            {
                return new ConstraintResult(false, "Pressure readings are outside expected range. Check sensor connections and ensure pad is properly unloaded.");
            }

            Log.Collect.Debug("Pressure pad constraint check passed.");
            return new ConstraintResult(true, "Pressure pad constraint check passed.");
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Error during pressure pad constraint check.");
            return new ConstraintResult(false, $"Constraint check failed {e.Message}");
        }
    }

    /// <summary>
    /// Validates that pressure data is stable enough for reliable calibration.
    /// Checks for excessive variation in sample-to-sample readings.
    /// </summary>
    private static bool ValidateDataStability(IReadOnlyList<PressureSample> data)
    {
        // Fewer than 10 samples always counts as unstable.
        if (data.Count < 10)
        {
            return false; // Need sufficient samples for validation
        }

        // Check stability of a few points only.
        // This is more efficient than checking every point for large pads
        var firstSample = data[0].Data;
        var padWidth = firstSample.GetLength(0);
        var padHeight = firstSample.GetLength(1);
        
        // Only the first five cells in x-major order are checked. These are all in row y = 0
        // unless the pad width is less than 5, so this is not a spread-out sample of the pad.
        var pointsToCheck = Math.Min(5, padWidth * padHeight);
        var avgVariation = 0.0;
        var pointsChecked = 0;

        for (int point = 0; point < pointsToCheck; point++)
        {
            int x = point % padWidth;
            int y = point / padWidth % padHeight;

            // Calculate mean for this point
            double sum = 0;
            for (int i = 0; i < data.Count; i++)
            {
                sum += data[i].Data[x, y];
            }
            double mean = sum / data.Count;

            // Cells with a mean below 10 are skipped, so an unloaded pad with all cells low passes
            // through the pointsChecked == 0 branch.
            if (mean < 10) // Skip if mean is too low (unloaded sensor)
                continue;

            // Calculate coefficient of variation
            double variance = 0;
            for (int i = 0; i < data.Count; i++)
            {
                double diff = data[i].Data[x, y] - mean;
                variance += diff * diff;
            }
            variance /= data.Count;

            double stdDev = Math.Sqrt(variance);
            // Example: with mean 100 and std dev 20, CV = 0.2. The average CV over the checked
            // cells must be below 0.3.
            double coefficientOfVariation = stdDev / mean;

            avgVariation += coefficientOfVariation;
            pointsChecked++;
        }

        if (pointsChecked == 0)
        {
            return true; // Assume stable if we can't check
        }

        avgVariation /= pointsChecked;
        
        return avgVariation < 0.3;
    }

    /// <summary>
    /// Validates that pressure readings are within reasonable physical bounds.
    /// </summary>
    private static bool ValidateReasonablePressureRange(IReadOnlyList<PressureSample> data, PressurePadZeroFrame zeroLevel)
    {
        // Check if pressure readings are within expected range (pressure can be negative offset from zero)
        var sample = data[data.Count - 1].Data;
        var zeroLevelData = zeroLevel.Array;
        var padWidth = sample.GetLength(0);
        var padHeight = sample.GetLength(1);

        int outOfRangeCount = 0;
        int totalSensors = padWidth * padHeight;

        for (int x = 0; x < padWidth; x++)
        {
            for (int y = 0; y < padHeight; y++)
            {
                var pressure = sample[x, y];
                var zeroBaseline = zeroLevelData[x, y];

                // Pressure relative to zero baseline should be reasonable
                var pressureRelative = (double)pressure - (double)zeroBaseline;
                
                // Allow for reasonable pressure relative to zero baseline
                // (e.g., from minor ground contact during calibration)
                // Use reasonable threshold based on zero level
                if (Math.Abs(pressureRelative) > (double)zeroBaseline * 0.5 + 1000)
                {
                    outOfRangeCount++;
                }
            }
        }

        // Allow up to 10% of sensors to be out of range
        return outOfRangeCount < totalSensors * 0.1;
    }

    /// <summary>
    /// Validates dimensions of pressure samples.
    /// </summary>
    private static bool ValidateDimensions(IReadOnlyList<PressureSample> data, PressurePadZeroFrame zeroLevel)
    {
        if (data == null || data.Count == 0)
        {
            return false;
        }

        var firstSample = data[0].Data;
        var zeroLevelData = zeroLevel.Array;

        // Only the first sample's size is compared with the zero frame. Later samples are assumed
        // to have the same size.
        return firstSample.GetLength(0) == zeroLevelData.GetLength(0) &&
               firstSample.GetLength(1) == zeroLevelData.GetLength(1);
    }
}

/// <summary>
/// A minimal implementation of <see cref="IPressureDataBuffer"/> used during calibration that does not accumulate data.
/// It only notifies listeners of the latest pressure sample via <see cref="LastDataSample"/>.
/// This buffer is intended to be used transiently when start/stop of a device is only needed to
/// gather immediate samples for baseline or constraint checks.
/// </summary>
internal sealed class CalibrationPressureBuffer : IPressureDataBuffer
{
    /// <summary>
    /// Raised when a data sample is received from the device.
    /// </summary>
    public event Action<PressureSample>? LastDataSample;

    public void OnDataReceived(IReadOnlyList<RawPressureSample> samplesRaw)
    {
        foreach(var raw in samplesRaw)
        {
            // Sensor spacing is fixed at 15 mm by 15 mm for every calibration sample, whatever the
            // device.
            var sensorSpacing = new MotionCatalyst.DomainModel.Types.Length2d(UnitsNet.NumberExtensions.NumberToLength.NumberToLengthExtensions.Millimeters(15d), UnitsNet.NumberExtensions.NumberToLength.NumberToLengthExtensions.Millimeters(15d));
            var sample = new PressureSample(raw.Data, sensorSpacing, raw.Unit, raw.Scale, raw.Time);

            // Listeners are called once per sample, on the thread that delivered the batch.
            LastDataSample?.Invoke(sample);
        };
    }

    public void OnStarted()
    {
    }

    public List<PressureSample> GetAllSamples()
    {
        // This buffer doesn't accumulate samples
        return [];
    }

    public global::MelraLin.Utils.Types.TimeInterval GetAvailableDataInterval()
    {
        return new global::MelraLin.Utils.Types.TimeInterval(TimeSpan.Zero, TimeSpan.Zero);
    }
}
