/*
 * Bundles the per-take summary shown to the view: an optional sensor plate section, an optional
 * launch monitor section and the golfer's handedness. The constructor derives two presence flags
 * from the sections it receives, so bindings can test a flag instead of checking for null. Every
 * value is a get-only property fixed at construction.
 */
using ReactiveUI;
using UnitsNet;

namespace TelnoRen.ViewModel.Interfaces;

public sealed class TakeDataSummary : ReactiveObject
{
    public TakeDataSummary(LaunchMonitorSummary? launchMonitorSummary, SensorPlateSummary? sensorPlateSummary, bool isGolferLeftHanded)
    {
        this.IsGolferLeftHanded = isGolferLeftHanded;
        this.HasSensorPlateData = sensorPlateSummary is not null;
        // Launch monitor data counts as present only when a summary exists and its type is not the
        // enum's default value. A summary with the default type is still exposed through
        // LaunchMonitor, but HasLaunchMonitorData stays false.
        this.HasLaunchMonitorData = launchMonitorSummary is not null && launchMonitorSummary.LaunchMonitorType != default;
        this.LaunchMonitor = launchMonitorSummary;
        this.SensorPlate = sensorPlateSummary;
    }

    public SensorPlateSummary? SensorPlate { get; }

    public LaunchMonitorSummary? LaunchMonitor { get; }

    public bool IsGolferLeftHanded { get; }

    public bool HasLaunchMonitorData { get; }

    public bool HasSensorPlateData { get; }

    public sealed class SensorPlateSummary : ReactiveObject
    {
        public SensorPlateSummary(IUnitValueVM forceFactor)
        {
            this.ForceFactor = forceFactor;
        }

        public IUnitValueVM ForceFactor { get; }
    }

    public sealed class LaunchMonitorSummary : ReactiveObject
    {
        /// <summary>
        /// Each metric arrives as an already prepared unit value view model and is stored as given,
        /// with no validation or conversion.
        /// </summary>
        public LaunchMonitorSummary(
            IUnitValueVM<Speed> clubSpeed,
            IUnitValueVM<RotationalSpeed> spinRate,
            IUnitValueVM<double> smashFactor,
            IUnitValueVM<Angle> launchAngle,
            IUnitValueVM<Length> carry,
            IUnitValueVM<Speed> ballSpeed,
            MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum launchMonitorType)
        {
            this.ClubSpeed = clubSpeed;
            this.SpinRate = spinRate;
            this.SmashFactor = smashFactor;
            this.LaunchAngle = launchAngle;
            this.Carry = carry;
            this.BallSpeed = ballSpeed;
            this.LaunchMonitorType = launchMonitorType;
        }

        public IUnitValueVM<Speed> ClubSpeed { get; }

        public IUnitValueVM<RotationalSpeed> SpinRate { get; }

        public IUnitValueVM<double> SmashFactor { get; }

        public IUnitValueVM<Angle> LaunchAngle { get; }

        public IUnitValueVM<Length> Carry { get; }

        public IUnitValueVM<Speed> BallSpeed { get; }

        public MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum LaunchMonitorType { get; }
    }
}
