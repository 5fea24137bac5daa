/*
 * Runs a debug capture stress test that repeatedly captures takes. The Start command arms the
 * analysis capture and switches it to multi-capture. It then loops: wait until the capture model
 * is ready, fire manual triggers until it reports Capturing, wait for the newest active capture
 * job to finish one way or another, and count the take. The loop ends when Dispose or the
 * work-session-ending event sets a flag. Those flags are read only between steps, so an await
 * already pending keeps waiting until its observable produces a match.
 */
using System;
using System.Reactive.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer2;
using MotionCatalyst.Settings.Capture;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel.Windows.DebugViewer2
{
	public sealed class TakeCaptureStressTestVM : ReactiveObject, ITakeCaptureStressTestVM
	{
		private readonly ICaptureModel _captureModel;
		private readonly IStackVM _stack;
		private readonly IAnalysisCaptureVM _analysisCaptureVM;

		private readonly ReactiveCommand<Unit, Unit> _startCaptureStressTesting;

		private int _takesCaptured = 0;
		private bool _isDisposed;

		private readonly IActiveCaptureModel _activeCaptureModel;
		private readonly IWorkModel _workModel;

		/// <summary>
		/// Set by WorkModel_WorkSessionEnding and read by both loops in
		/// StartCaptureStressTestingAsync, so a running test stops once the work session ends.
		/// </summary>
		private bool _workSessionEnding;

		public TakeCaptureStressTestVM(ICaptureModel captureModel, IActiveCaptureModel activeCaptureModel, IStackVM stack, IAnalysisCaptureVM analysisCaptureVM,
			IWorkModel workModel)
		{
			this._captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
			this._activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));
			this._stack = stack ?? throw new ArgumentNullException(nameof(stack));
			this._analysisCaptureVM = analysisCaptureVM ?? throw new ArgumentNullException(nameof(analysisCaptureVM));
			this._workModel = workModel;
			_workModel.WorkSessionEnding += WorkModel_WorkSessionEnding;

			this._activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));

			// Executing Start runs StartCaptureStressTestingAsync, which keeps looping until
			// _isDisposed or _workSessionEnding becomes true.
			_startCaptureStressTesting = ReactiveCommand.CreateFromTask((Unit a) => StartCaptureStressTestingAsync(a));
		}

		private void WorkModel_WorkSessionEnding()
		{
			_workSessionEnding = true;
		}

		private async Task<Unit> StartCaptureStressTestingAsync(Unit a)
		{
			// Arming and the mode change happen once per run, not once per take. Each later take
			// waits for the model to return to Buffering_ReadyToCapture again.
			_analysisCaptureVM.ToggleArmCommand.Execute(null);
			_analysisCaptureVM.CaptureOptions.CaptureMode = CaptureModeEnum.MultiCapture;

			while (!_isDisposed && !_workSessionEnding)
			{
				// FirstAsync finishes on the first state that equals Buffering_ReadyToCapture, so
				// each cycle starts only after buffering is ready.
				await _captureModel.CurrentState.FirstAsync(state => state == CaptureModelState.Buffering_ReadyToCapture);

				while (!_isDisposed && !_workSessionEnding)
				{
					// The trigger is fired again every 200 ms until Latest() reports Capturing,
					// because one trigger may not start a capture. Both stop flags are checked
					// again on each pass.
					_analysisCaptureVM.ManualTriggerCommand.Execute(null);

					if (_captureModel.CurrentState.Latest() == CaptureModelState.Capturing)
					{
						break;
					}

					await Task.Delay(200);
				}

				// Waits for a non-null active capture, so a job that has not been published yet is
				// not read as null.
				var captureJob = await _activeCaptureModel.LatestActiveCapture.FirstAsync(captureJob => captureJob != null);
				// Any of seven states ends the wait: Completed, Canceled, or one of five failure
				// states. Because of this, failed and canceled takes are counted as well.
				await captureJob.TakeCaptureStateModel.State.FirstAsync
				(
					state => state == TakeCaptureModelStateEnum.Completed
						|| state == TakeCaptureModelStateEnum.Canceled
						|| state == TakeCaptureModelStateEnum.FailedUnknown
						|| state == TakeCaptureModelStateEnum.FailedTimeout
						|| state == TakeCaptureModelStateEnum.FailedToSave
						|| state == TakeCaptureModelStateEnum.FailedToGather
						|| state == TakeCaptureModelStateEnum.FailedToSerialize
				);

				_takesCaptured++;
				// TakesCaptured only reads the field, so the change notification has to be raised
				// by hand after each increment.
				this.RaisePropertyChanged(nameof(TakesCaptured));
			}
			return Unit.Default;
		}

		public void Dispose()
		{
			// Repeat calls do nothing. The finally block sets the flag even if disposing throws,
			// which lets the loop see it and stop.
			if (_isDisposed) return;

			try
			{
				_startCaptureStressTesting.Dispose();
				_workModel.WorkSessionEnding -= WorkModel_WorkSessionEnding;
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public ICommand Start => _startCaptureStressTesting;

		public int TakesCaptured => _takesCaptured;
	}
}
