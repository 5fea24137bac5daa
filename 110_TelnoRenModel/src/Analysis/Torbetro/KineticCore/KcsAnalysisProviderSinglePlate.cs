/*
 * Analyses a recording from a single force plate by converting the first plate view's samples into
 * force and moment arrays and handing them, with collection settings, to the shared analysis model
 * factory. AnalyzePlayback returns early, with only a result code and a logged warning, when there
 * is no plate view or too few samples. Otherwise it sets the factory's mode, collection parameters
 * and plate data. It then lets the results provider read that factory together with the
 * timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using KineticCore.DataTypes;
using KineticCore.Models;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore;

public sealed class KcsAnalysisProviderSinglePlate : KcsAnalysisProvider
{
	public KcsAnalysisProviderSinglePlate(IKcsResultsProvider resultsProvider, IAnalysisParameters analysisParameters, IAnalysisModelFactory analysisModelFactory)
		: base(resultsProvider, analysisParameters, analysisModelFactory)
	{
	}

	public override AnalysisResults AnalyzePlayback(IEnumerable<IForcePlateView> forcePlateViews, DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion, ISynchronizedForcePlatesView synchronizedForcePlatesView, ISettingsModel settingsModel)
	{
		AnalysisResults analysisResults = new AnalysisResults(base.AnalysisParameters);
		// Only the first view is used, and any further views are ignored.
		IForcePlateView forcePlateView = forcePlateViews.FirstOrDefault();
		if (forcePlateView == null)
		{
			analysisResults.ResultCode = "No forces available";
			Log.Analysis.Warn($"Failed to analyze force plate playback. {analysisResults.ResultCode}.");
			return analysisResults;
		}
		// The same 101-sample minimum applies as on the dual-plate path, counted here on this one
		// view's data.
		if (forcePlateView.Data.Count < 101)
		{
			analysisResults.ResultCode = $"Too few force samples: {forcePlateView.Data.Count}";
			Log.Analysis.Warn($"Failed to analyze force plate playback. {analysisResults.ResultCode}.");
			return analysisResults;
		}
		// These assignments must happen before ExtractAnalysisResults reads the factory, and each
		// call replaces the values left by a previous one.
		base.AnalysisModelFactory.Mode = base.ResultsProvider.SportMode;
		base.AnalysisModelFactory.ColParams = GetCollectionParams(base.AnalysisParameters.UserWeight);
		base.AnalysisModelFactory.PlateData = ToSinglePlateStatic(forcePlateView.Data, out var timestamps);
		return base.ResultsProvider.ExtractAnalysisResults(analysisResults, base.AnalysisModelFactory, timestamps, settingsModel);
	}

	private static CollectionParams GetCollectionParams(Mass? userWeight)
	{
		// This passes six arguments where the dual-plate version passes seven. All are zero except
		// 1000f, and weight autodetection is off unless changed below.
		CollectionParams collectionParams = new CollectionParams(0f, 0f, 0f, 0f, 1000f, doAutodetectWeight: false);
		if (userWeight.HasValue)
		{
			// Kilograms are taken as kilograms-force and stored in newtons, so 80 kg gives about
			// 784.5 N.
			collectionParams.Weight = (float)Force.FromKilogramsForce(userWeight.Value.Kilograms).Newtons;
			collectionParams.AutoDetectWeight = false;
		}
		return collectionParams;
	}

	private static SinglePlateStatic ToSinglePlateStatic(IEnumerable<ForceSample> forces, out List<TimeSpan> timestamps)
	{
		// The lists grow as the enumerable is walked because no count is taken up front. Each
		// sample adds one value to all six series and one timestamp, which keeps them
		// index-aligned.
		ICollection<float> fx = new List<float>();
		ICollection<float> fy = new List<float>();
		ICollection<float> fz = new List<float>();
		ICollection<float> mx = new List<float>();
		ICollection<float> my = new List<float>();
		ICollection<float> mz = new List<float>();
		timestamps = new List<TimeSpan>();
		foreach (ForceSample force in forces)
		{
			fx.Add((float)force.Fx.Newtons);
			fy.Add((float)force.Fy.Newtons);
			fz.Add((float)force.Fz.Newtons);
			mx.Add((float)force.Mx.NewtonMeters);
			my.Add((float)force.My.NewtonMeters);
			mz.Add((float)force.Mz.NewtonMeters);
			timestamps.Add(force.Time);
		}
		// Force components go in the first XYZ and moment components in the second.
		return new SinglePlateStatic(new XYZ(fx.ToArray(), fy.ToArray(), fz.ToArray()), new XYZ(mx.ToArray(), my.ToArray(), mz.ToArray()));
	}
}
