/*
 * Analyses a recording from two synchronized force plates by turning the combined samples into
 * front and back force and moment arrays and handing them, with collection settings, to the shared
 * analysis model factory. AnalyzePlayback rejects short recordings and plate versions that are not
 * dual. In that case it returns a results object that carries only a result code. Otherwise it
 * merges the samples into dual samples, then sets the factory's mode, collection parameters and
 * plate data before the results provider reads that factory. The timestamps gathered during
 * conversion go to the results provider as well, index for index with the arrays.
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

public sealed class KcsAnalysisProviderDualPlate : KcsAnalysisProvider
{
	public KcsAnalysisProviderDualPlate(IKcsResultsProvider resultsProvider, IAnalysisParameters analysisParameters, IAnalysisModelFactory analysisModelFactory)
		: base(resultsProvider, analysisParameters, analysisModelFactory)
	{
	}

	public override AnalysisResults AnalyzePlayback(IEnumerable<IForcePlateView> forcePlateViews, DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion, ISynchronizedForcePlatesView synchronizedForcePlatesView, ISettingsModel settingsModel)
	{
		AnalysisResults analysisResults = new AnalysisResults(base.AnalysisParameters);
		// A recording with fewer than 101 synchronized samples, such as 100, stops here with a
		// result code and a warning, while 101 samples go on.
		if (synchronizedForcePlatesView.Samples.Count < 101)
		{
			analysisResults.ResultCode = $"Too few force samples: {synchronizedForcePlatesView.Samples.Count}";
			Log.Analysis.Warn($"Failed to analyze dual plate playback. {analysisResults.ResultCode}.");
			return analysisResults;
		}
		// The pattern match both checks the version and yields the typed dual version, which is
		// needed to split each synchronized sample into front and back readings.
		if (!(sensorPlateVersion is IDualForceSensorPlateVersion dualForceSensorPlateVersion))
		{
			analysisResults.ResultCode = "Sensor plate version " + sensorPlateVersion.Name + " is not dual";
			Log.Analysis.Warn($"Failed to analyze dual plate playback. {analysisResults.ResultCode}.");
			return analysisResults;
		}
		List<SynchronizedDualForceSample> dualForceSamples = SynchronizedDualForceSample.FromSynchronizedSamples(synchronizedForcePlatesView.Samples, dualForceSensorPlateVersion).ToList();
		// The factory is state handed in through the constructor. These three assignments must
		// come before ExtractAnalysisResults, which reads the factory, and each call overwrites
		// whatever an earlier call left there.
		base.AnalysisModelFactory.Mode = base.ResultsProvider.SportMode;
		base.AnalysisModelFactory.ColParams = GetCollectionParams(base.AnalysisParameters.UserWeight);
		base.AnalysisModelFactory.PlateData = ToDualPlateStatic(dualForceSamples, out var timestamps);
		return base.ResultsProvider.ExtractAnalysisResults(analysisResults, base.AnalysisModelFactory, timestamps, settingsModel);
	}

	private static CollectionParams GetCollectionParams(Mass? userWeight)
	{
		// Weight, sample rate and diagnostic level all start at zero and automatic weight
		// detection is off, so only a supplied user weight changes the result.
		float defaultWeight = 0f;
		float sampleRate = 0f;
		float diagnosticLevel = 0f;
		CollectionParams collectionParams = new CollectionParams(defaultWeight, sampleRate, diagnosticLevel, 0f, 0f, 1000f, doAutodetectWeight: false);
		if (userWeight.HasValue)
		{
			// The mass in kilograms is read as kilograms-force and stored in newtons, so 70 kg
			// becomes about 686.5 N.
			collectionParams.Weight = (float)Force.FromKilogramsForce(userWeight.Value.Kilograms).Newtons;
			collectionParams.AutoDetectWeight = false;
		}
		return collectionParams;
	}

	private static DualPlateStatic ToDualPlateStatic(List<SynchronizedDualForceSample> forces, out List<TimeSpan> timestamps)
	{
		// These are twelve parallel series, six per plate, each pre-sized to the sample count.
		// Position i in every list and in timestamps comes from the same sample.
		ICollection<float> frontFx = new List<float>(forces.Count);
		ICollection<float> frontFy = new List<float>(forces.Count);
		ICollection<float> frontFz = new List<float>(forces.Count);
		ICollection<float> frontMx = new List<float>(forces.Count);
		ICollection<float> frontMy = new List<float>(forces.Count);
		ICollection<float> frontMz = new List<float>(forces.Count);
		ICollection<float> backFx = new List<float>(forces.Count);
		ICollection<float> backFy = new List<float>(forces.Count);
		ICollection<float> backFz = new List<float>(forces.Count);
		ICollection<float> backMx = new List<float>(forces.Count);
		ICollection<float> backMy = new List<float>(forces.Count);
		ICollection<float> backMz = new List<float>(forces.Count);
		timestamps = new List<TimeSpan>();
		foreach (SynchronizedDualForceSample force in forces)
		{
			frontFx.Add((float)force.Front.Fx.Newtons);
			frontFy.Add((float)force.Front.Fy.Newtons);
			frontFz.Add((float)force.Front.Fz.Newtons);
			frontMx.Add((float)force.Front.Mx.NewtonMeters);
			frontMy.Add((float)force.Front.My.NewtonMeters);
			frontMz.Add((float)force.Front.Mz.NewtonMeters);
			backFx.Add((float)force.Back.Fx.Newtons);
			backFy.Add((float)force.Back.Fy.Newtons);
			backFz.Add((float)force.Back.Fz.Newtons);
			backMx.Add((float)force.Back.Mx.NewtonMeters);
			backMy.Add((float)force.Back.My.NewtonMeters);
			backMz.Add((float)force.Back.Mz.NewtonMeters);
			timestamps.Add(force.Time);
		}
		// Front force and front moment come first, then back force and back moment, each as an XYZ
		// of three arrays.
		return new DualPlateStatic(new XYZ(frontFx.ToArray(), frontFy.ToArray(), frontFz.ToArray()), new XYZ(frontMx.ToArray(), frontMy.ToArray(), frontMz.ToArray()), new XYZ(backFx.ToArray(), backFy.ToArray(), backFz.ToArray()), new XYZ(backMx.ToArray(), backMy.ToArray(), backMz.ToArray()));
	}
}
