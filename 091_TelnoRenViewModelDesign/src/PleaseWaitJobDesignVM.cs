/*
 * Gives the designer a please-wait job that looks mid-run: running, cancellable, not
 * indeterminate, with fixed progress, remaining-time text and status message. Only the job name
 * comes from the caller. Dispose and Cancel do nothing, and CancelCommand is null.
 */
namespace TelnoRen.ViewModel.Design;

using System;

using ReactiveUI;

using TelnoRen.ViewModel.Interfaces;

public sealed class PleaseWaitJobDesignVM : ReactiveObject, IPleaseWaitJobVM
{
    public PleaseWaitJobDesignVM(string jobName)
    {
        CanCancel = true;
        IsIndeterminate = false;
        ProgressPercent = 0.5d;
        RemainingTime = "5 seconds";
        StatusMessage = "Some status";
        JobName = jobName;
        IsRunning = true;
    }

    public void Dispose()
    {
    }

    public bool CanCancel { get; }

    public System.Windows.Input.ICommand CancelCommand { get; private set; } = null!;

    public bool IsIndeterminate { get; }

    public bool IsRunning { get; }

    public double ProgressPercent { get; }

    public string RemainingTime { get; }

    public string StatusMessage { get; set; }

    public string JobName { get; }

    public TimeSpan RemainingTimeValue { get; private set; }

    public void Cancel()
    {
    }
}
