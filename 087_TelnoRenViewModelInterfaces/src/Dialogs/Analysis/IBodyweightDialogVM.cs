/*
 * Weighing dialog state: read-only progress as a double, the student name and a WeighingStageEnum
 * stage. It has override-and-close and exit-capture commands and is disposable.
 */
using System;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;

public interface IBodyweightDialogVM : IDialogVM, IDisposable
{
    double WeighingProgress { get; }

    string StudentName { get; }

    WeighingStageEnum WeighingStage { get; }

    ICommand CloseDialogAndOverrideCommand { get; }
    ICommand ExitCaptureCommand { get; }
}
