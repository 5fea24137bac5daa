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
}
