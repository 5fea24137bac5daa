/*
 * Backs the body-weight dialog shown while a person is weighed. It mirrors the aggregating
 * analysis's progress and stage into bindable properties and saves the final weight for viewport
 * A. It offers two commands: one finalizes with zero mass and closes the dialog, the other stops
 * capture on exit when no weight is stored. A Success stage arms a one-shot three-second timer
 * that closes the dialog. The _stopCaptureWhenExit flag links these paths, and failures in either
 * command are logged.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;
using UnitsNet;
using UnitsNet.Units;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.ViewModel.Dialogs.Analysis;

public sealed class BodyweightDialogVM : ViewModelDialogBase, IBodyweightDialogVM, IDisposable
{
	private readonly IAggregatingPersonWeightAnalysis _personWeightAnalysis;

	private readonly DisposableGroup _cd = new();

	private readonly Timer _exitTimer;

	private double _weighingProgress;

	private WeighingStageEnum _weighingStage;

	/// <summary>
	/// Cleared by the ready command or by a Success stage; while it is still set, exiting stops
	/// capture if the active student has no stored mass.
	/// </summary>
	private bool _stopCaptureWhenExit = true;

	public string StudentName { get; }

	public double WeighingProgress
	{
		get
		{
			return _weighingProgress;
		}
		private set
		{
			this.RaiseAndSetIfChanged(ref _weighingProgress, value, "WeighingProgress");
		}
	}

	public WeighingStageEnum WeighingStage
	{
		get
		{
			return _weighingStage;
		}
		private set
		{
			this.RaiseAndSetIfChanged(ref _weighingStage, value, "WeighingStage");
		}
	}

	public ICommand CloseDialogAndOverrideCommand { get; }

	public ICommand ExitCaptureCommand { get; }

	public BodyweightDialogVM(IActiveStudentService activeStudentService, IUserWeightModel userWeightModel, IControlCaptureStateService controlCaptureStateService, IAggregatingPersonWeightAnalysis personWeightAnalysis, ISchedulers schedulers)
	{
		ArgumentNullException.ThrowIfNull(activeStudentService, "activeStudentService");
		ArgumentNullException.ThrowIfNull(userWeightModel, "userWeightModel");
		ArgumentNullException.ThrowIfNull(controlCaptureStateService, "controlCaptureStateService");
		_personWeightAnalysis = personWeightAnalysis ?? throw new ArgumentNullException("personWeightAnalysis");
		// A missing active student gives an empty name rather than an exception.
		StudentName = activeStudentService.ActiveStudent?.FirstName ?? string.Empty;
		// Created unarmed; the single-argument Timer constructor passes the timer itself as the
		// callback state, which TimerProc relies on.
		_exitTimer = new Timer(TimerProc);
		personWeightAnalysis.Progress.Subscribe(delegate(double progress)
		{
			WeighingProgress = progress;
		}).AddTo(_cd);
		personWeightAnalysis.WeighingStage.Subscribe(delegate(WeighingStageEnum stage)
		{
			HandleStage(stage);
		}).AddTo(_cd);
		// Each final weight is handed to the default scheduler before being saved for viewport A.
		personWeightAnalysis.FinalPersonWeight.ObserveOn(schedulers.Default).Subscribe(delegate(Mass weight)
		{
			userWeightModel.SaveWeightForViewPort(ViewPort.A, weight);
		}).AddTo(_cd);
		ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> readyCommand = ReactiveCommand.Create(delegate
		{
			// The flag is cleared first, so a later exit leaves capture running.
			_stopCaptureWhenExit = false;
			personWeightAnalysis.Finalize(Mass.Zero);
			RaiseCloseDialog();
		}, null, schedulers.UiDispatcher);
		ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> exitCommand = ReactiveCommand.Create(delegate
		{
			if (_stopCaptureWhenExit && !userWeightModel.HasMassForActiveStudent())
			{
				controlCaptureStateService.StopCapture();
			}
			// NoWeighing is reported on every exit, whether or not capture was stopped.
			userWeightModel.WeightStageChanged(WeighingStageEnum.NoWeighing);
		}, null, schedulers.UiDispatcher);
		CloseDialogAndOverrideCommand = readyCommand;
		ExitCaptureCommand = exitCommand;
		readyCommand.ThrownExceptions.Merge(exitCommand.ThrownExceptions).Subscribe(delegate(Exception ex)
		{
			Log.VM.Error(ex, "Bodyweight dialog command failed");
		}).AddTo(_cd);
	}

	private void HandleStage(WeighingStageEnum stage)
	{
		WeighingStage = stage;
		switch (stage)
		{
		case WeighingStageEnum.Success:
			_stopCaptureWhenExit = false;
			// Due in 3000 ms with period 0, so TimerProc runs once, three seconds after success.
			_exitTimer.Change(3000, 0);
			break;
		}
	}

	private void TimerProc(object state)
	{
		((Timer)state).Dispose();
		// The timer disposes itself before closing the dialog, so it cannot fire again.
		RaiseCloseDialog();
	}

	public void Dispose()
	{
		_cd.Dispose();
		((IDisposable)_personWeightAnalysis).Dispose();
		_exitTimer.Dispose();
	}
}
