/*
 * Dialog model for background tasks and uploads: active and finished uploads, the task list,
 * remaining count and time, progress, and an attention flag. Its commands open mail settings,
 * YouTube settings or upload progress. Events carry the dialog view model for the view to show.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces;

public interface ITasksProgressVM : IDialogVM, IDisposable
{
    ReadOnlyObservableCollection<IUploadTaskVM> ActiveUploads { get; }
    ReadOnlyObservableCollection<IUploadTaskVM> FinishedTasks { get; }
    /// <summary>
    /// Written with global:: so the model-layer ITask resolves from the root namespace, not
    /// relative to TelnoRen.ViewModel.Interfaces.
    /// </summary>
    ReadOnlyObservableCollection<global::TelnoRen.Model.Interfaces.ITask> Tasks { get; }
    bool HasUnresolvedIssues { get; set; }
    string TimeRemaining { get; set; }
    int RemainingTasks { get; set; }
    string RemainingTasksTooltip { get; }
    int CurrentProgress { get; set; }
    bool RequestAttention { get; set; }
    bool UploadActive { get; set; }
    ICommand OpenMailSettingsCommand { get; }
    ICommand OpenYouTubeSettingsCommand { get; }
    ICommand ShowUploadProgressCommand { get; }
    bool AnyRemainingTasks { get; }
    bool AnyTimeRemaining { get; }
    int SelectedTabIndex { get; set; }

    event Action<IMailSettingsVM> ShowMailSettingsDialog;
    event Action<IGoogleSettingsVM> ShowYouTubeSettingsDialog;
    void RequestAttentionCompleted();
    void CancelAllTasks();

    event Action<ITasksProgressVM> ShowTasksProgressDialog;
}

/// <summary>
/// Controls the view mode of the wait dialog.
/// </summary>
public enum WaitDialogViewMode
{
    /// <summary>
    /// As the first member, Status has the value 0 and is the default of the enum; Summary is 1.
    /// </summary>
    Status,
    Summary
}
