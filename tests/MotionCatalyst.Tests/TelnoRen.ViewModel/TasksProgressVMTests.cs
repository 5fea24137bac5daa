using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// A task that fails (TaskModel hands the failure to the task progress dialog) is listed with Open Settings: an e-mail
/// opens the mail settings the dialog holds; a kind that has no settings offers none.
/// </summary>
public sealed class TasksProgressVMTests
{
    [Fact]
    public void A_failed_email_opens_the_mail_settings_and_a_failed_download_offers_none()
    {
        VmTestEnvironment.Init();
        var taskModel = new TaskModel();
        var mailSettings = Fake.Of<IMailSettingsVM>();
        using var vm = new TasksProgressVM(taskModel, mailSettings, Fake.Of<IGoogleSettingsVM>(), Fake.Of<IDialogsVM>(),
                                           Fake.Of<IApplicationModel>(), Fake.Of<IToastVM>(), new ImmediateSchedulers());
        IMailSettingsVM? shown = null;
        vm.ShowMailSettingsDialog += s => shown = s;

        var email = Fake.Of<ITask>(("Type", TaskType.Email));
        var download = Fake.Of<ITask>(("Type", TaskType.DownloadRecording));
        taskModel.AddTask(email);
        taskModel.AddTask(download);
        Fake.Of(email).Raise("TaskFailed", email, "Sending failed", "");
        Fake.Of(download).Raise("TaskFailed", download, "Download failed", "");

        var failedEmail = vm.FinishedTasks.Single(t => t.Task == email);
        var failedDownload = vm.FinishedTasks.Single(t => t.Task == download);
        Assert.False(failedDownload.OpenSettingsCommand.CanExecute(null));
        Assert.True(failedEmail.OpenSettingsCommand.CanExecute(null));
        failedEmail.OpenSettingsCommand.Execute(null);
        Assert.Same(mailSettings, shown);
    }

    /// <summary>Keeping the pending tasks blocks the exit, also when another exit handler throws.</summary>
    [Fact]
    public void Keeping_the_pending_tasks_blocks_the_exit_even_when_another_exit_handler_throws()
    {
        VmTestEnvironment.Init();
        var app = new ApplicationModel(null);
        Func<object?[], object?> throws = _ => throw new InvalidOperationException("broken handler");
        app.AddExitRequestHandler(Fake.Of<IApplicationExitRequestHandler>(("ApproveApplicationExitRequest", throws)));
        var taskModel = new TaskModel();
        // The dialog asking whether to cancel the pending tasks is answered with no OK.
        using var vm = new TasksProgressVM(taskModel, Fake.Of<IMailSettingsVM>(), Fake.Of<IGoogleSettingsVM>(),
                                           Fake.Of<IDialogsVM>(), app, Fake.Of<IToastVM>(), new ImmediateSchedulers());
        taskModel.AddTask(Fake.Of<ITask>(("Type", TaskType.Email)));
        var exited = false;

        var blockers = app.RequestExit(this, () => exited = true);

        Assert.False(exited);
        Assert.False(Assert.Single(blockers).IsApproved);
    }
}
