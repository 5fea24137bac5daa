/*
 * Holds the title, message, buttons and dialog kind for a blocking state-change prompt, along with
 * the CancellationTokenSource of the work behind it. Cancel signals that source, and Dispose
 * releases it and then reports completion through OnComplete.
 */
using System;
using System.Threading;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.State;

public sealed class SystemStateBlockingTask : ISystemStateBlockingTask
{
    private readonly CancellationTokenSource _cts;

    public SystemStateBlockingTask(
        string title,
        string message,
        CancellationTokenSource cts,
        StateChangeOperationEnum stateChangeOperation,
        MessageBoxButton buttonType,
        TelnoRenDialogsEnum dialogType)
    {
        _cts = cts;
        Title = title;
        BlockingMessage = message;
        StateChangeOperation = stateChangeOperation;
        ButtonType = buttonType;
        DialogType = dialogType;
    }

    public string Title { get; }

    public string BlockingMessage { get; }

    public StateChangeOperationEnum StateChangeOperation { get; }

    public MessageBoxButton ButtonType { get; }

    public TelnoRenDialogsEnum DialogType { get; }

    public void Cancel()
    {
        // The null-conditional call makes Cancel do nothing when no source was supplied.
        _cts?.Cancel();
    }
    public event Action<ISystemStateBlockingTask>? OnComplete;
    public bool IsComplete { get; private set; }

    public void Dispose()
    {
        _cts?.Dispose();
        // OnComplete is raised before IsComplete is set, so a handler that reads IsComplete on the
        // passed task still sees false.
        OnComplete?.Invoke(this);
        IsComplete = true;
    }
}
