/*
 * Runs the bodyweight dialog for the active student: progress and stage from the aggregating
 * weight analysis are pushed into bindable properties, and the final weight is saved for viewport
 * A on the default scheduler. Once the stage reaches Done, a one-shot timer closes the dialog
 * after three seconds. The override command finalizes the analysis with zero mass and closes at
 * once. Both paths clear the flag that lets ExitCaptureCommand stop capture.
 */
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using MelraLin.WPF.VM;
using TelnoRen.Utilities;
using MelraLin.Utils.Rx;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;
using System.Windows.Input;
using UnitsNet;

namespace TelnoRen.ViewModel.Dialogs.Analysis;

public sealed class BodyweightDialogVM : ViewModelDialogBase, IBodyweightDialogVM
{
    private readonly IAggregatingPersonWeightAnalysis _personWeightAnalysis;
    /// <summary>
    /// Created with no due time, so it does not fire until HandleStage sets one.
    /// </summary>
    private readonly System.Threading.Timer _exitTimer;
    private readonly DisposableGroup _cd = new();

    private double _weighingProgress;
    private WeighingStageEnum _weighingStage;

    /// <summary>
    /// Starts true; the exit command stops capture only while this is still set and the student has
    /// no stored mass.
    /// </summary>
    private bool _stopCaptureWhenExit = true;

    public BodyweightDialogVM(
            IActiveStudentService activeStudentService,
            IUserWeightModel userWeightModel,
            IControlCaptureStateService controlCaptureStateService,
            IAggregatingPersonWeightAnalysis personWeightAnalysis,
            ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(activeStudentService);
        ArgumentNullException.ThrowIfNull(userWeightModel);
        ArgumentNullException.ThrowIfNull(controlCaptureStateService);

        _personWeightAnalysis = personWeightAnalysis ?? throw new ArgumentNullException(nameof(personWeightAnalysis));

        StudentName = activeStudentService.ActiveStudent.FirstName;
        // The single-argument constructor passes the timer itself as the callback state, which
        // TimerProc relies on.
        _exitTimer = new System.Threading.Timer(TimerProc);

        personWeightAnalysis.Progress.Subscribe(progress => WeighingProgress = progress).AddTo(_cd);
        personWeightAnalysis.WeighingStage.Subscribe(HandleStage).AddTo(_cd);

        personWeightAnalysis.FinalPersonWeight
                            .ObserveOn(schedulers.Default)
                            .Subscribe(weight => userWeightModel.SaveWeightForViewPort(ViewPort.A, weight)).AddTo(_cd);

        // Finalizing with Mass.Zero ends the analysis without a measured weight, and capture is
        // left running on exit.
        CloseDialogAndOverrideCommand = new DelegateCommand(() =>
        {
            _stopCaptureWhenExit = false;
            personWeightAnalysis.Finalize(Mass.Zero);
            RaiseCloseDialog();
        });
        ExitCaptureCommand = new DelegateCommand(() =>
        {
            if (_stopCaptureWhenExit && !userWeightModel.HasMassForActiveStudent())
            {
                controlCaptureStateService.StopCapture();
            }

            // The weight stage is reset to NotStarted on every exit, whether or not capture was
            // stopped.
            userWeightModel.WeightStageChanged(WeighingStageEnum.NotStarted);
        });
    }

    private void HandleStage(WeighingStageEnum stage)
    {
        WeighingStage = stage;
        if (stage == WeighingStageEnum.Done)
        {
            _stopCaptureWhenExit = false;
            // Due time 3000 ms with period 0 makes the timer fire once after three seconds.
            _exitTimer.Change(3 * 1000, 0);
        }
    }

    /// <summary>
    /// Disposes the timer it was given as state, then closes the dialog; it runs on a thread-pool
    /// thread.
    /// </summary>
    private void TimerProc(object? state)
    {
        ((System.Threading.Timer)state!).Dispose();
        RaiseCloseDialog();
    }

    public string StudentName { get; }

    public double WeighingProgress
    {
        get => _weighingProgress;
        private set => SetValue(ref _weighingProgress, value);
    }

    public WeighingStageEnum WeighingStage
    {
        get => _weighingStage;
        private set => SetValue(ref _weighingStage, value);
    }

    public ICommand CloseDialogAndOverrideCommand { get; }

    public ICommand ExitCaptureCommand { get; }

    /// <summary>
    /// Releases the subscriptions, the weight analysis and the timer.
    /// </summary>
    public void Dispose()
    {
        _cd.Dispose();
        _personWeightAnalysis.Dispose();
        _exitTimer.Dispose();
    }
}
