/*
 * Builds the live form of the force-vector decomposition view model. It passes everything except
 * the force model to the base constructor, then seeds the decomposition vectors from the model's
 * live unified force data.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using Autofac;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public sealed class ForceVectorDecompositionLiveVM: ForceVectorDecompositionVM
{
	public ForceVectorDecompositionLiveVM(
		IForceVectorModel forceVectorModel,
		IForceVectorSettingsModel forceVectorSettingsModel,
		ICalibrationViewPortVM calibrationViewPortVM,
		DataVisualViewIdentifier identifier,
		ISchedulers schedulers,
		IObservable<SportEnum> sportObservable,
		TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureViewPortVM? motionCaptureViewPortVM = default)
		: base(forceVectorSettingsModel, calibrationViewPortVM, identifier, schedulers, sportObservable, motionCaptureViewPortVM)
	{
        // Get live unified force data for decomposition
        var unifiedDataA = forceVectorModel.UnifiedForceDataLive;

		// When the live data is null, this constructor sets up no decomposition vectors and leaves
		// the base as it was built.
		if (unifiedDataA != null)
		{
			InitializeUnifiedDecompositionVectors(unifiedDataA);
		}
	}
}
