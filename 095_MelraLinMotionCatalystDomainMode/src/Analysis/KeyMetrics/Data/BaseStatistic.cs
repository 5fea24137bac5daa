/*
 * Wraps one computed metric result, a UnitsNet quantity, with its definition and a settable state,
 * and formats it for display. GetResult throws when the result is not the requested type, while
 * TryGetResult yields default instead. The normalizing GetResultString expresses forces and
 * torques relative to body weight and otherwise defers to the unit-system overload.
 */
using System;
using MelraLin.Utils;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

public record BaseStatistic(IQuantity Result, IMetricDefinition Definition, MetricState State = default): IBaseStatistic
{
	public IQuantity Result { get; init; } = Result;
	public IMetricDefinition Definition { get; } = Definition;

	public MetricState State { get; set; } = State;

	public TResult GetResult<TResult>()
	{
		return Result switch
		{
			TResult typedResult => typedResult,
			
			_ => throw new InvalidCastException($"Failed to get result for statistic {ToString()}: Result is not of provided type {typeof(TResult)}")
		};
	}

	public TResult? TryGetResult<TResult>()
	{
		return Result switch
		{
			TResult typedResult => typedResult,
			
			_ => default
		};
	}

	public string GetResultString(UnitSystemType unitSystem, string format = "s2")
	{
		if(Result is null) return string.Empty;
		
		var unit = unitSystem switch
		{
			UnitSystemType.Imperial => Definition.ImperialUnit,
			UnitSystemType.Metric => Definition.MetricUnit,
			
			_ => throw new ArgumentOutOfRangeException(nameof(unitSystem), unitSystem, null)
		};
		
		// With no unit defined for the chosen system, the quantity keeps its stored unit.
		var converted = unit is not null ? Result.ToUnit(unit.Value) : Result;
		
		return converted.ToString() ?? String.Empty;
	}

	public string GetResultString(
		UnitSystemType unitSystem, 
		Mass? bodyWeight, 
		bool normalize,
		string format = "s2")
	{
		if(Result is null) return string.Empty;

		// Normalization happens only when requested, supported by the definition and given a
		// positive body weight, which also rules out dividing by zero.
		if (normalize
			&& Definition.SupportsBodyWeightNormalization 
			&& bodyWeight is {Kilograms: > 0})
		{
			//Normalize forces to body weight
			if (Result is UnitsNet.Force f)
			{
				double kilogramsForce = f.KilogramsForce;
				double bodyWeightKilograms = bodyWeight.Value.Kilograms;
				// Example: 35 kgf over a 70 kg body gives 0.5, shown as 50 percent.
				return Ratio.FromPercent((kilogramsForce / bodyWeightKilograms) * 100d).ToString();
			}

			if (Result is Torque t)
			{
				return (Scalar.FromAmount(t.NewtonMeters / bodyWeight.Value.Kilograms)).ToString() + " FF";
			}
		}
		
		return GetResultString(unitSystem, format);
	}
}
