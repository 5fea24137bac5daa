/*
 * Turns one launch monitor reading into six quantity data sources. Each source is a single-value
 * stream that holds either a unit-typed quantity or a "No … data available" message. IsBusy is
 * always false, because every value is built during construction.
 */
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers;

public sealed class LaunchMonitorMetricProvider : BaseMetricProvider
{
    public override string ProviderId => "LaunchMonitor";
    public override IObservable<bool> IsBusy => Observable.Return(false);

    public LaunchMonitorMetricProvider(LaunchMonitorData launchMonitorData)
    {
        ArgumentNullException.ThrowIfNull(launchMonitorData);

        // The null-conditional access means missing stroke, launch or landing data makes the
        // related values null, which become message values instead of exceptions.
        var launchData = launchMonitorData.StrokeData?.LaunchData;
        var landingData = launchMonitorData.StrokeData?.LandingFlatImpact;

        AddQuantityDataSource("BallSpeed", "Ball speed", launchData?.BallSpeed, v => Speed.FromMetersPerSecond(v));
        AddQuantityDataSource("ClubHeadSpeed", "Club head speed", launchData?.ClubSpeed, v => Speed.FromMetersPerSecond(v));
        AddQuantityDataSource("Carry", "Carry", landingData?.Carry, v => Length.FromMeters(v));
        AddQuantityDataSource("AttackAngle", "Attack angle", launchData?.AttackAngle, v => Angle.FromDegrees(v));
        AddQuantityDataSource("SpinRate", "Spin rate", launchData?.SpinRate, v => RotationalSpeed.FromRevolutionsPerMinute(v));
        // Smash factor is kept as a plain decimal-fraction ratio, so 1.45 stays 1.45.
        AddQuantityDataSource("SmashFactor", "Smash factor", launchData?.SmashFactor, v => new Ratio(v, RatioUnit.DecimalFraction));
    }

    private void AddQuantityDataSource(string name, string displayName, double? value, Func<double, IQuantity> toQuantity)
    {
        // Null, NaN and infinite inputs all count as missing. For example, a BallSpeed of 70.0
        // becomes 70 m/s, while NaN gives "No Ball speed data available from launch monitor."
        IObservable<DataSourceValue<IQuantity>> observable = Observable.Return(
            value.HasValue && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value)
                ? new DataSourceValue<IQuantity>(toQuantity(value.Value))
                : new DataSourceValue<IQuantity>(null, $"No {displayName} data available from launch monitor."));

        AddDataSource(new QuantityDataSource(name, observable));
    }
}
