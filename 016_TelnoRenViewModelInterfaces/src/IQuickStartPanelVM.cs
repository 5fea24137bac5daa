using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Quick start panel on the analysis screen: start capture, open explorer, import.
/// </summary>
public interface IQuickStartPanelVM
{
    bool CanStartCapture { get; set; }
    
    bool IsVisible { get; }

    ICommand OpenSwingExplorerCommmand { get; }

    ICommand StartCaptureCommand { get; }

    ICommand ImportFileCommand { get; }
    
    IImportVideoVM ImportVideoVM { get; }

    /// <summary>
    /// Consumed here so that library mode can be turned on
    /// </summary>
    INotificationSettingsVM NotificationSettings { get; }
    
    /// <summary>
    /// Requests that a parent shows the select student dialog.
    /// </summary>
    event Action ShowSelectStudentDialog;

    /// <summary>
    /// A null student leaves the choice of target student to the implementer.
    /// </summary>
    IProcessingPleaseWaitVM ProcessImportRecordings(string[] files,
        Student? student = null);

    /// <summary>
    /// Puts an already stored take onto the stack.
    /// </summary>
    void AddSwingToStack(Take swing);

    /// <summary>
    /// Hot keys come from many parts of the application. Some might be archived one day
    /// but have to maintain support for hot keys. Use this event to repoint hot key events
    /// </summary>
    event Action ShowSwitchStudentOrGroupDropdownEvent;
    
    /// <summary>
    /// Drag/Drop in explorer to here, but other times could be any file or folder name... Import!
    /// </summary>
    void RequestImportFiles(string[] files);
}
