/*
 * Backs the quick start panel with capture, explorer and import commands. It has import entry
 * points for file paths and can push a take onto the stack. Events let other code react when the
 * student dialog or the student/group dropdown should show.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IQuickStartPanelVM
    {
        /// <summary>
        /// Settable, so outside code decides whether StartCaptureCommand may run.
        /// </summary>
        bool CanStartCapture { get; set; }

        bool IsVisible { get; }

        ICommand OpenSwingExplorerCommmand { get; }

        ICommand StartCaptureCommand { get; }

        ICommand ImportFileCommand { get; }

        IImportVideoVM ImportVideoVM { get; }

        INotificationSettingsVM NotificationSettings { get; }

        /// <summary>
        /// The below events are primarily for tutorial integration.
        /// </summary>
        event Action ShowSelectStudentDialog;

        /// <summary>
        /// Returns the wait view-model, whose RunAsync performs the import. The student parameter
        /// defaults to null, so it can be omitted.
        /// </summary>
        IProcessingPleaseWaitVM ProcessImportRecordings(string[] files, MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student student = null);

        void AddSwingToStack(Take swing);

        event Action ShowSwitchStudentOrGroupDropdownEvent;

        /// <summary>
        /// Returns nothing, unlike ProcessImportRecordings, so there is no wait view-model to run
        /// or await.
        /// </summary>
        void RequestImportFiles(string[] files);
    }
}
