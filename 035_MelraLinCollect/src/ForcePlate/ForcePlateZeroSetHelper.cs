/*
 * Streams raw samples from a force plate device while the plate should be empty, checks the
 * buffered window for load or movement, and averages it into a zero frame. The constructor
 * validates its inputs, hooks a private buffer's raw-data event to OnRawDataReceived and then
 * starts the device. Each batch goes through AddSamples, and the ConstraintCheck and GetZeroFrame
 * overrides supply the load test and the averaging to the base helper. Dispose stops the device
 * scope and unhooks the handler under SyncRoot, then always lets the base dispose.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.SensorPlate;
using MelraLin.Collect.Devices;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using static MelraLin.Utils.Extensions.ExceptionExtensions;
using Math = System.Math;
using static MotionCatalyst.Logging.Log;


namespace MelraLin.Collect.ForcePlate;

using System;
using System.Collections.Generic;
using System.Globalization;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;
using ConstraintResult = MelraLin.Collect.SensorPlate.ConstraintResult;
using IDataTriggerListener = MelraLin.Collect.Core.IDataTriggerListener;
using ForcePlateDeviceSettings = global::MotionCatalyst.Settings.Hardware.ForcePlateDeviceSettings;

public sealed class ForcePlateZeroSetHelper
    : ZeroSetHelper<RawForceSample, RawForceZeroFrame>, IForcePlateZeroSetHelper
{
    /// <summary>
    /// Minimal device buffer that only forwards raw batches through DataRawReceived: its interval
    /// is always zero, start and stop do nothing, DataReceived is never raised, and sample history
    /// and time triggers throw NotSupportedException.
    /// </summary>
    private sealed class ForceBuffer : IForcePlateDataBuffer
    {
        public TimeInterval GetAvailableDataInterval()
        {
            return TimeInterval.Zero;
        }

        public void OnMeasureStart()
        {

        }

        public void OnMeasureStop()
        {

        }

        /// <summary>
        /// The zero sample is ignored and the list is passed on unchanged; with no subscriber the
        /// null-conditional call does nothing.
        /// </summary>
        public void OnDataReceived(RawForceSampleList data, RawForceSample zeroSample)
        {
            DataRawReceived?.Invoke(data);
        }

        public event Action<IReadOnlyList<ForceSample>> DataReceived;

        public IReadOnlyCollection<RawForceSample> GetAllSamples()
        {
            throw new NotSupportedException();
        }

        public IForcePlateVersion ForcePlateVersion { get; set; }
        public Angle RotateCcw { get; set; }
        public IDisposable SetTimeReachedTrigger(IDataTriggerListener triggerListener, TimeSpan end)
        {
            throw new NotSupportedException();
        }

        public event Action<RawForceSampleList>? DataRawReceived;
    }

    /// <summary>
    /// Limit on peak Fz above the stored zero level, in kilograms-force.
    /// </summary>
    private const int MaxLoadKilograms = 4; // kG
    /// <summary>
    /// Limit on half the min-to-max range of any force axis, in kilograms-force.
    /// </summary>
    private const double MaxForceVariationKilograms = 0.5; // kG
    /// <summary>
    /// Limit on half the min-to-max range of any moment axis, in newton-metres.
    /// </summary>
    private const double MaxMomentVariationNewtonMeters = 5; // Nm

    private readonly ForceBuffer _buffer;
    /// <summary>
    /// Scope returned by the device's Start; disposing it ends streaming into _buffer.
    /// </summary>
    private readonly IDisposable? _startScope;
    private readonly IForcePlateVersion _forcePlateVersion;
    private readonly ForcePlateDeviceSettings _forcePlateSettings;

    public ForcePlateZeroSetHelper(
        IForcePlateVersion forcePlateVersion,
        ForcePlateDeviceSettings forcePlateDeviceSettings,
        IForcePlateDevice forcePlateDevice)
        : base("Force Plate", 100)
    {
        ArgumentNullException.ThrowIfNull(forcePlateVersion);
        ArgumentNullException.ThrowIfNull(forcePlateDeviceSettings);
        ArgumentNullException.ThrowIfNull(forcePlateDevice);
        // A device that is already buffering is rejected before anything is subscribed or started.
        if (forcePlateDevice.IsBuffering)
        {
            throw new InvalidOperationException("Device is already started");
        }

        _forcePlateVersion = forcePlateVersion;
        // The version's data format must equal the one derived from the device type; on a mismatch
        // both are attached to the exception.
        if (forcePlateVersion.DataVersion != forcePlateDevice.Identifier.Type.GetVersionFromType())
        {
            throw new ArgumentException("Force plate device is of a type that does not support this force plate version")
                  .AddData(forcePlateDevice.Identifier, nameof(forcePlateDevice.Identifier))
                  .AddData(forcePlateVersion, nameof(forcePlateVersion));
        }

        _forcePlateSettings = forcePlateDeviceSettings;

        _buffer = new ForceBuffer();
        // The handler is attached before Start so the first batch the device sends is not lost.
        _buffer.DataRawReceived += OnRawDataReceived;
        _startScope = forcePlateDevice.Start(_buffer);
    }

    public override void Dispose()
    {
        try
        {
            // Runs under SyncRoot so stopping the device and unhooking the handler cannot
            // interleave with other work holding the same lock.
            using var _ = SyncRoot.EnterScope();
            EnsureNotDisposed();
            _startScope?.Dispose();
            _buffer.DataRawReceived -= OnRawDataReceived;
        }
        finally
        {
            // In finally so base disposal runs even when stopping the device or the earlier checks
            // throw.
            base.Dispose();
        }
    }

    protected override ConstraintResult ConstraintCheck(IReadOnlyList<RawForceSample> data, RawForceZeroFrame zeroLevel)
    {
        // The settings' RotateCcw value is converted to an angle in degrees before the check.
        return IsPersonOrLoadOnForcePlate(data, zeroLevel, _forcePlateVersion, _forcePlateSettings.RotateCcw.Degrees());
    }

    private void OnRawDataReceived(RawForceSampleList data)
    {
        var samples = data.Frames;
        this.AddSamples(samples);
    }

    /// <summary>
    /// Averages each channel over all frames, using the channel list of the first frame for every
    /// frame, so an empty list throws on frames[0]. Sums are kept in double and cast to float only
    /// at the end: channel values 1.0, 2.0 and 3.0 sum to 6.0 and average 2.0.
    /// </summary>
    protected override RawForceZeroFrame GetZeroFrame(IReadOnlyList<RawForceSample> frames)
    {
        var sampleChannelIndices = frames[0].ChannelIndices;
        var averageChannelIndices = sampleChannelIndices.Count;
        var totalCount = frames.Count;
        var totalChannelValues = new double[averageChannelIndices];

        for (var i = 0; i < totalCount; i++)
        {
            var sample = frames[i];
            for (var j = 0; j < averageChannelIndices; j++)
            {
                totalChannelValues[j] += sample[sampleChannelIndices[j]];
            }
        }

        var averageChannelValues = new Dictionary<int, float>(averageChannelIndices);
        for (var j = 0; j < averageChannelIndices; j++)
        {
            averageChannelValues[sampleChannelIndices[j]] = (float)(totalChannelValues[j] / totalCount);
        }

        return new(averageChannelValues);
    }

    /// <summary>
    /// Runs three checks in order and returns the first failure with its detail text. An empty list
    /// throws, but a missing zero level returns a failed result instead.
    /// </summary>
    private static ConstraintResult IsPersonOrLoadOnForcePlate(
        IReadOnlyList<RawForceSample> frames,
        RawForceZeroFrame zeroLevel,
        IForcePlateVersion forcePlateVersion,
        Angle rotateCcw)
    {
        ArgumentNullException.ThrowIfNull(frames);
        if (frames.Count == 0)
        {
            throw new ArgumentException("Cannot be empty.", nameof(frames));
        }

        if (zeroLevel is null)
        {
            return new(false, "No zero level, unable to detect load.");
        }
        // Raw channels are converted to force samples for this plate version and rotated by the
        // configured angle; a null result throws.
        var forceFrames = frames.TryGetForceSamples(forcePlateVersion);
        forceFrames = forceFrames.Rotate(rotateCcw);
        if (forceFrames is null)
        {
            throw new InvalidOperationException("Can't convert to frames V2.");
        }

        // Duration uses the raw frame times and is only logged.
        var bufferDuration = frames[^1].Time - frames[0].Time;
        Log.Collect.Debug($"Buffer count [{frames.Count}], duration [{bufferDuration:ss\\.fff} s].");

        //Convert zero level to force sample
        ForceSample zeroLevelForce = zeroLevel.GetForceSample(forcePlateVersion);

        // Calculate min and max forces and moments
        var firstFrame = forceFrames[0];
        // Min and max start at the first frame, so a single frame gives zero variation on every
        // axis.
        double minFx = firstFrame.Fx.Newtons, maxFx = minFx;
        double minFy = firstFrame.Fy.Newtons, maxFy = minFy;
        double minFz = firstFrame.Fz.Newtons, maxFz = minFz;
        double minMx = firstFrame.Mx.NewtonMeters, maxMx = minMx;
        double minMy = firstFrame.My.NewtonMeters, maxMy = minMy;
        double minMz = firstFrame.Mz.NewtonMeters, maxMz = minMz;

        for (var i = 1; i < forceFrames.Count; i++)
        {
            var frame = forceFrames[i];
            double fx = frame.Fx.Newtons;
            double fy = frame.Fy.Newtons;
            double fz = frame.Fz.Newtons;
            double mx = frame.Mx.NewtonMeters;
            double my = frame.My.NewtonMeters;
            double mz = frame.Mz.NewtonMeters;

            // The else-if is enough because, with min never above max, one value cannot be both
            // below min and above max.
            if (fx < minFx) minFx = fx;
            else if (fx > maxFx) maxFx = fx;

            if (fy < minFy) minFy = fy;
            else if (fy > maxFy) maxFy = fy;

            if (fz < minFz) minFz = fz;
            else if (fz > maxFz) maxFz = fz;

            if (mx < minMx) minMx = mx;
            else if (mx > maxMx) maxMx = mx;

            if (my < minMy) minMy = my;
            else if (my > maxMy) maxMy = my;

            if (mz < minMz) minMz = mz;
            else if (mz > maxMz) maxMz = mz;
        }

        // Check max net Fz of the average in excess of the zero level

        Force netMaxFz = Force.FromNewtons(maxFz) - zeroLevelForce.Fz;
        // Net load is the peak Fz minus the zero level's Fz. For example, a peak of 60 N over a
        // zero of 20 N is 40 N, about 4.08 kgf, which exceeds 4 and fails.
        string constraintDetail = string.Format(CultureInfo.InvariantCulture,
            "Max net load [{0:0.##} of {1:0.##} kg].",
            netMaxFz.KilogramsForce,
            MaxLoadKilograms);
        if (netMaxFz.KilogramsForce > MaxLoadKilograms)
        {
            return new(false, constraintDetail);
        }
        else
        {
            Log.Collect.Debug("Constraint OK: " + constraintDetail);
        }

        // Check min/max Fxyz variations

        var variationFx = Force.FromNewtons((maxFx - minFx) / 2.0);
        // Variation is half the range, read as plus or minus: Fz from 10 N to 19 N gives 4.5 N,
        // about 0.46 kgf, within the 0.5 limit.
        var variationFy = Force.FromNewtons((maxFy - minFy) / 2.0);
        var variationFz = Force.FromNewtons((maxFz - minFz) / 2.0);

        // Only the largest of the three axis variations is compared with the limit.
        var maxVariationKilograms = Math.Max(
            variationFx.KilogramsForce,
            Math.Max(variationFy.KilogramsForce, variationFz.KilogramsForce));

        constraintDetail = string.Format(CultureInfo.InvariantCulture,
            "Max force variation Fxyz: actual [± {0:0.##}, {1:0.##}, {2:0.##} kg], constraint [± {3:0.##} kg].",
            variationFx.KilogramsForce,
            variationFy.KilogramsForce,
            variationFz.KilogramsForce,
            MaxForceVariationKilograms);

        if (maxVariationKilograms > MaxForceVariationKilograms)
        {
            return new(false, constraintDetail);
        }
        else
        {
            Log.Collect.Debug("Constraint OK: " + constraintDetail);
        }

        // Check min/max Mxyz variations

        var variationMx = Torque.FromNewtonMeters((maxMx - minMx) / 2.0);
        var variationMy = Torque.FromNewtonMeters((maxMy - minMy) / 2.0);
        var variationMz = Torque.FromNewtonMeters((maxMz - minMz) / 2.0);

        // Moments are compared directly in newton-metres against the 5 Nm limit.
        var maxVariationNm = Math.Max(
            variationMx.NewtonMeters,
            Math.Max(variationMy.NewtonMeters, variationMz.NewtonMeters));

        constraintDetail = string.Format(CultureInfo.InvariantCulture,
            "Max moment variation Mxyz: actual [± {0:0.##}, {1:0.##}, {2:0.##} Nm], constraint [± {3:0.##} Nm].",
            variationMx.NewtonMeters,
            variationMy.NewtonMeters,
            variationMz.NewtonMeters,
            MaxMomentVariationNewtonMeters);

        if (maxVariationNm > MaxMomentVariationNewtonMeters)
        {
            return new(false, constraintDetail);
        }
        else
        {
            Log.Collect.Debug("Constraint OK: " + constraintDetail);
        }

        // Reached only when load, force variation and moment variation all pass.
        return new(true, "OK");
    }
}
