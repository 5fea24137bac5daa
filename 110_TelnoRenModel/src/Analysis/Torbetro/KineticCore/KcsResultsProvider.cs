/*
 * Base for the activity-specific KCS results providers, where each subclass names its sport mode
 * and turns the configured analysis model factory plus timestamps into AnalysisResults. The static
 * helpers do the shared conversions. They wrap KCS force, moment and centre-of-pressure series in
 * BaseStatistic entries keyed by the recording's timestamps. They also rank repetitions by metric
 * value and turn raw float results into UnitsNet quantities in metric or imperial units. Front
 * series are read from the algorithms or torque calculations, while back and aggregate series are
 * read from the dual-plate data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using KineticCore.DataTypes;
using KineticCore.Math;
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MoreLinq;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore;

public abstract class KcsResultsProvider : IKcsResultsProvider
{
	/// <summary>
	/// The plate providers copy this value onto the model factory before extraction begins.
	/// </summary>
	public abstract SportMode SportMode { get; }

	/// <summary>
	/// This receives the results object created by the plate provider, and its return value is what
	/// AnalyzePlayback returns.
	/// </summary>
	public abstract AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel);

	/// <summary>
	/// The front force is read from the algorithms' data rather than from the dual-plate data that
	/// the back and total helpers use.
	/// </summary>
	protected static BaseStatistic ExtractForcesFront(Algorithms algorithms, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(algorithms.Data.Force.ToDictionaryXyzForce(timestamps), AnalysisResultTypeEnum.ForcesFront);
	}

	protected static BaseStatistic ExtractForcesBack(IDualPlateData plateData, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(plateData.ForceRear.ToDictionaryXyzForce(timestamps), AnalysisResultTypeEnum.ForcesBack);
	}

	protected static BaseStatistic ExtractForcesTotal(IDualPlateData plateData, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(plateData.ForceAggregate.ToDictionaryXyzForce(timestamps), AnalysisResultTypeEnum.ForcesAggregated);
	}

	/// <summary>
	/// Like the front force, the front moment is read from the algorithms' data, not from
	/// IDualPlateData.
	/// </summary>
	protected static BaseStatistic ExtractTorqueFront(Algorithms algorithms, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(algorithms.Data.Moment.ToDictionaryXyzTorque(timestamps), AnalysisResultTypeEnum.MomentFront);
	}

	protected static BaseStatistic ExtractTorqueBack(IDualPlateData plateData, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(plateData.MomentRear.ToDictionaryXyzTorque(timestamps), AnalysisResultTypeEnum.MomentBack);
	}

	protected static BaseStatistic ExtractTorqueTotal(IDualPlateData plateResults, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(plateResults.MomentAggregate.ToDictionaryXyzTorque(timestamps), AnalysisResultTypeEnum.MomentAggregated);
	}

	protected static BaseStatistic ExtractCopFront(TorqueCalculations torque, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(torque.FrontCOPX.ToDictionaryLength2d(torque.FrontCOPY, timestamps), AnalysisResultTypeEnum.CopFront);
	}

	protected static BaseStatistic ExtractCopBack(TorqueDualCalculations torque, List<TimeSpan> timestamps)
	{
		// The back centre of pressure pairs the rear X series with the rear Y series.
		return new BaseStatistic(torque.RearCOPX.ToDictionaryLength2d(torque.RearCOPY, timestamps), AnalysisResultTypeEnum.CopBack);
	}

	protected static BaseStatistic ExtractCopTotal(TorqueCalculations torque, List<TimeSpan> timestamps)
	{
		return new BaseStatistic(torque.TotalCOPX.ToDictionaryLength2d(torque.TotalCOPY, timestamps), AnalysisResultTypeEnum.CopAggregated);
	}

	/// <summary>
	/// The index must fall inside timestamps, and the time of that sample becomes the statistic.
	/// </summary>
	protected static QuantityStatistic ExtractTime(IReadOnlyList<TimeSpan> timestamps, int index, AnalysisResultTypeEnum resultType)
	{
		return timestamps[index].FromTimeSpan(resultType);
	}

	/// <summary>
	/// Each result keeps its original index, results are sorted by value, then rep 0 is optionally
	/// dropped, and the first numOfRepsToUse indices are kept. Dropping happens after sorting, so
	/// the discarded rep never uses up a slot. A missing or non-float result sorts as 0. For
	/// example, values [5, 9, 7] sorted descending with 2 taken give [1, 2]. Sorted ascending with
	/// discardFirstRep they give 0, 2, 1, then [2, 1].
	/// </summary>
	protected static IList<int> GetXBestPerformingReps(IList<BaseResults> metrics, int numOfRepsToUse, OrderByDirection direction, bool discardFirstRep = false)
	{
		return metrics.Select((BaseResults res, int index) => (res, index))
			.OrderBy(((BaseResults res, int index) v) => (v.res.Result as float?).GetValueOrDefault(), direction)
			.Where(((BaseResults res, int index) v) => !discardFirstRep || v.index != 0)
			.Select(((BaseResults res, int index) v) => v.index)
			.Take(numOfRepsToUse)
			.ToList();
	}

	protected static IList<T> WithSelection<T>(IList<BaseResults> metrics, IEnumerable<int> indexesToUse, Func<BaseResults, T> selector)
	{
		// Values come out in the order of indexesToUse, such as the ranking order from
		// GetXBestPerformingReps, not in rep order.
		return indexesToUse.Select((int i) => selector(metrics[i])).ToList();
	}

	protected static Force ToForce(BaseResults result, UnitSystemType unitSystemType)
	{
		// The result is taken as newtons. Any unit system other than Metric converts to
		// pound-force, so 100 N becomes about 22.48 lbf.
		Force force = Force.FromNewtons((float)result.Result);
		if (unitSystemType != UnitSystemType.Metric)
		{
			return force.ToUnit(ForceUnit.PoundForce);
		}
		return force;
	}

	protected static ForceChangeRate ToForceChangeRate(BaseResults res, UnitSystemType unitSystemType)
	{
		// As in ToForce, any non-metric system gets pound-force per second.
		ForceChangeRate forceChangeRate = ForceChangeRate.FromNewtonsPerSecond((float)res.Result);
		if (unitSystemType != UnitSystemType.Metric)
		{
			return forceChangeRate.ToUnit(ForceChangeRateUnit.PoundForcePerSecond);
		}
		return forceChangeRate;
	}

	protected static Impulse ToImpulse(BaseResults res)
	{
		// Impulse stays in newton-seconds whatever the unit system.
		return Impulse.FromNewtonSeconds((float)res.Result);
	}

	protected static Length ToLengthFromInch(BaseResults result, UnitSystemType unitSystemType)
	{
		return ToLength(result, unitSystemType, LengthUnit.Inch);
	}

	protected static Length ToLength(BaseResults result, UnitSystemType unitSystemType, LengthUnit originalUnit)
	{
		// The value is read in originalUnit and always converted, to inches outside Metric and to
		// centimetres in Metric, so 10 in from ToLengthFromInch becomes 25.4 cm.
		Length length = Length.From((float)result.Result, originalUnit);
		if (unitSystemType != UnitSystemType.Metric)
		{
			return length.ToUnit(LengthUnit.Inch);
		}
		return length.ToUnit(LengthUnit.Centimeter);
	}

	protected static Duration ToDuration(BaseResults res, DurationUnit unit)
	{
		// The caller supplies the unit, and no unit-system conversion is applied.
		return Duration.From((float)res.Result, unit);
	}

	protected static Scalar ToAmount(BaseResults res)
	{
		// The result is a plain count with no unit.
		return Scalar.FromAmount((float)res.Result);
	}
}
