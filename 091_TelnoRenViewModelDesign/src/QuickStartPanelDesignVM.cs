/*
 * Design-time quick-start panel that is visible but cannot start capture, since CanStartCapture
 * keeps its default of false. Commands and the import and notification view models are
 * null-forgiven and left null, and events are never raised. All three methods throw
 * NotImplementedException, so the designer can bind to properties but must not call them.
 */
namespace TelnoRen.ViewModel.Design;

using System;
using System.Windows.Input;

using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

#pragma warning disable CS0067 // The event 'event' is never used
public sealed class QuickStartPanelDesignVM : IQuickStartPanelVM
{
    public QuickStartPanelDesignVM()
    {
        // IsVisible has no setter, so it stays true for the object's lifetime.
        IsVisible = true;
    }

    public bool CanStartCapture { get; set; }

    public bool IsVisible { get; }

    public ICommand OpenSwingExplorerCommmand { get; set; } = null!;

    public ICommand StartCaptureCommand { get; set; } = null!;

    public ICommand ImportFileCommand { get; private set; } = null!;

    public IImportVideoVM ImportVideoVM { get; set; } = null!;

    public INotificationSettingsVM NotificationSettings { get; set; } = null!;

    public event Action? ShowSwingExplorerDialog;

    public event Action? ShowFileBrowserDialog;

    public event Action<string[]>? OnImportFiles;

    public event Action? ShowSelectStudentDialog;

    public void AddSwingToStack(Take swing)
    {
        throw new NotImplementedException();
    }

    public event Action? ShowSwitchStudentOrGroupDropdownEvent;

    public void RequestImportFiles(string[] files)
    {
        throw new NotImplementedException();
    }

    public IProcessingPleaseWaitVM ProcessImportRecordings(string[] files, Student? student = null)
    {
        throw new NotImplementedException();
    }
}
