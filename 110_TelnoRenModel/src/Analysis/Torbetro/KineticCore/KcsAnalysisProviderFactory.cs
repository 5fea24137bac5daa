/*
 * Builds the KCS analysis provider for a set of analysis parameters. It checks that KCS is
 * available and licensed, picks an activity-specific results provider, and wraps it in a
 * dual-plate or single-plate provider with a new analysis model factory from the KCS API. Failures
 * throw rather than return. Availability and licence problems raise AnalysisFailedException, and
 * activities without a results provider raise NotImplementedException or NotSupportedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Torbetro;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore;

public static class KcsAnalysisProviderFactory
{
	/// <summary>
	/// Invoking this delegate throws, so the switch arms that call it type-check as
	/// IKcsResultsProvider but never produce one.
	/// </summary>
	private static readonly Func<AnalysisParameters, IKcsResultsProvider> NotImplemented = delegate(AnalysisParameters parameters)
	{
		throw new NotImplementedException("KCS analysis not implemented yet for activity: " + parameters.Activity);
	};

	public static IKcsAnalysisProvider CreateAnalysisProvider(AnalysisParameters parameters, ITorbetroKcsApi kcsApi)
	{
		// Availability is checked without forcing a reload; both failed checks throw before any provider is
		// built.
		if (!kcsApi.IsKcsAvailable(force: false))
		{
			throw new AnalysisFailedException($"Analysis failed for parameters {parameters}. KCS instantiation failed");
		}
		if (!kcsApi.IsValidLicensePresent())
		{
			throw new AnalysisFailedException($"Analysis failed for parameters {parameters}. No valid license present");
		}
		// The results provider is created before the plate choice, so an unsupported activity
		// throws before the API is asked for a model factory.
		IKcsResultsProvider resultsProvider = CreateResultsProvider(parameters);
		// Both plate providers take the same results provider; they differ only in how samples
		// become plate data.
		if (parameters.DualPlateSetup)
		{
			return new KcsAnalysisProviderDualPlate(resultsProvider, parameters, kcsApi.CreateAnalysisModelFactory());
		}
		return new KcsAnalysisProviderSinglePlate(resultsProvider, parameters, kcsApi.CreateAnalysisModelFactory());
	}

	public static IKcsResultsProvider CreateResultsProvider(AnalysisParameters parameters)
	{
		// Each listed activity maps to its own results provider. WeightedSquatJump, SinglePlate
		// and Undefined throw NotImplementedException through the delegate, and any other value
		// throws NotSupportedException.
		return parameters.Activity switch
		{
			ActivityEnum.Golf => new KcsResultsProviderGolf(), 
			ActivityEnum.Baseball => new KcsResultsProviderBaseball(), 
			ActivityEnum.CounterMovementJump => new KcsResultsProviderCounterMovementJump(), 
			ActivityEnum.SquatJump => new KcsResultsProviderSquatJump(), 
			ActivityEnum.ImtpTwoFeet => new KcsResultsProviderImtp(), 
			ActivityEnum.RepeatedHops => new KcsResultsProviderRepeatedHops(), 
			ActivityEnum.StaticBalance => new KcsResultsProviderStaticBalance(), 
			ActivityEnum.DynamicBalance => new KcsResultsProviderDynamicBalance(), 
			ActivityEnum.UpperBodyPlank => new KcsResultsProviderUpperBodyPlank(), 
			ActivityEnum.PushUp => new KcsResultsProviderPushUp(), 
			ActivityEnum.PlyometricPushUp => new KcsResultsProviderPlyoPushUp(), 
			ActivityEnum.WeightedSquatJump => NotImplemented(parameters), 
			ActivityEnum.SinglePlate => NotImplemented(parameters), 
			ActivityEnum.Undefined => NotImplemented(parameters), 
			_ => throw new NotSupportedException("KCS analysis not supported for activity: " + parameters.Activity.ToString()), 
		};
	}
}
