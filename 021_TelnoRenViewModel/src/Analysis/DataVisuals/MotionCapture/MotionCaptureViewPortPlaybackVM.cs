/*
 * Playback motion-capture viewport view model for one view identifier. Each skeleton change from
 * the playback model resets the skeleton on the UI dispatcher. While HasActiveVisuals is true, the
 * frame pose for that identifier, combined with the joint confidence threshold, drives Update.
 * Both subscriptions live in a disposable group, and the pose one is also tracked so it can be
 * dropped when visuals go inactive.
 */
using System;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using ReactiveUI;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using System.Reactive.Linq;
using MelraLin.Video.DirectShow;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Rx;


namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureViewPortPlaybackVM : MotionCaptureViewPortBaseVM
{
	public MotionCaptureViewPortPlaybackVM(IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel, IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel, IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryBaseModel, IMotionCapturePlaybackModel motionCaptureModel, IMotionCaptureSettingsModel motionCaptureSettingsModel, IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel, IMotionCaptureViewPortModel motionCaptureViewPortModel, ISettingsModel settingsModel, ISchedulers schedulers, DataVisualViewIdentifier dataVisualViewIdentifier, VideoSource videoSource)
		: base(motionCaptureCenterOfMassModel, motionCaptureCoMSettingsModel, motionCaptureJointTrajectoryBaseModel, motionCaptureSettingsModel, motionCaptureToolsMenuModel, motionCaptureViewPortModel, schedulers, motionCaptureModel, settingsModel, dataVisualViewIdentifier, motionCaptureSettingsModel.IsMocapAvailableAndChecked)
	{
		ArgumentNullException.ThrowIfNull(motionCaptureModel);
		ArgumentNullException.ThrowIfNull(motionCaptureSettingsModel);
		ArgumentNullException.ThrowIfNull(motionCaptureToolsMenuModel);
		ArgumentNullException.ThrowIfNull(motionCaptureViewPortModel);
		ArgumentNullException.ThrowIfNull(settingsModel);
		ArgumentNullException.ThrowIfNull(schedulers);
		ArgumentNullException.ThrowIfNull(dataVisualViewIdentifier);
		ArgumentNullException.ThrowIfNull(videoSource);

		// Lives for the whole view model lifetime, independent of HasActiveVisuals.
		motionCaptureModel.CurrentSkeleton(dataVisualViewIdentifier)
			.ObserveOn(schedulers.UiDispatcher)
			.Subscribe(_ => ResetSkeleton())
			.AddTo(_cds);

		// WhenAnyValue emits the current value on subscribe, so an already active viewport starts
		// its pose stream at once.
		this.WhenAnyValue(v => v.HasActiveVisuals)
			.Subscribe(hasActiveVisuals =>
			{
				if(hasActiveVisuals && _motionCaptureDataSub == null)
				{
					// Pose and threshold are paired only after each has emitted once; later
					// changes to either re-run Update.
					_motionCaptureDataSub = motionCaptureModel
						.CurrentFramePose(dataVisualViewIdentifier)
						.CombineLatest(settingsModel
							.MotionCaptureSettings
							.GetReactiveProperty(v => v.JointConfidenceThreshold))
						.ObserveLatestOn(schedulers.UiDispatcher)
						.SubCatchLog(v => Update(v.Item1, v.Item2));
				}
				else
				{
					_motionCaptureDataSub?.Dispose();
					_motionCaptureDataSub = null;
				}
			})
			.AddTo(_cds);
	}

	/// <summary>
	/// Field initializers run before the constructor body, so _cds exists when the constructor adds
	/// to it.
	/// </summary>
	private bool _isDisposed;
	IDisposable? _motionCaptureDataSub;
	private readonly DisposableGroup _cds = new DisposableGroup();

	public override void Dispose()
	{
		if (_isDisposed)
			return;

		try
		{
			// The group is disposed first, so the HasActiveVisuals handler cannot start a new pose
			// stream after that stream is disposed.
			_cds.Dispose();
			_motionCaptureDataSub?.Dispose();
		}
		finally
		{
			// Runs even if a disposal above throws.
			base.Dispose();
			_isDisposed = true;
		}
	}
}
