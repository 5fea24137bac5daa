/*
 * Declares how view-model code asks for dialogs. It does so by calling Show… methods or
 * OpenNewDialog, while Open… events carrying typed EventArgs sit alongside them for subscribers to
 * handle. Several Show methods return their answer directly (MessageBoxResult, FileBrowserResult),
 * so the answer has to exist before the call returns. Directory browsing instead returns a Task.
 * Open-dialog state is exposed as a count (OpenDialogs, OpenDialogsChanged) and as pending dialogs
 * that ShowPendingDialogs brings up.
 */
using System;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Content;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataSharing.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Onboarding;
using TelnoRen.ViewModel.Interfaces.Dialogs.Privacy.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings.ConfigurationDialog;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDialogsVM
    {
        event Action<ILicenseDialogVM> OpenLicenseDialog;
        /// <summary>
        /// Carries the new count as an int, so a subscriber does not need to read OpenDialogs
        /// again.
        /// </summary>
        event Action<int> OpenDialogsChanged;
        event Action<INewVersionAvailableDialogVM> OpenNewVersionAvailableDialog;

        /// <summary>
        /// Check this before calling ShowPendingDialogs to see whether anything is waiting.
        /// </summary>
        bool HasPendingDialogs { get; }
        int OpenDialogs { get; }

        /// <summary>
        /// Returns an IDisposable rather than a result, so a caller can wrap the time a dialog of
        /// the given TelnoRenDialogsEnum kind is open in a using block. What disposal does is left
        /// to the implementation.
        /// </summary>
        IDisposable OpenNewDialog(TelnoRenDialogsEnum dialogType);
        void ShowLicenseDialog();
        /// <summary>
        /// The MessageBoxButton argument picks which buttons are offered, and the chosen
        /// MessageBoxResult comes back as the return value.
        /// </summary>
        MessageBoxResult ShowUserChoiceDialog(string header, string text, MessageBoxButton buttons);
        event EventHandler<OpenUserChoiceDialogEventArgs> OpenUserChoiceDialog;
        void ShowLightingControlConfigurationDialog(ILightingConfigureDialogVM vm);
        event EventHandler<OpenLightingControlConfigurationDialogEventArgs> OpenLightingControlConfigurationDialog;
        void ShowSensorPlateConfigurationDialog(ISensorPlateDeviceVM sensorPlateDeviceVM);
        /// <summary>
        /// File browsing is synchronous, while the directory browser below returns a Task that
        /// callers must await to get the BrowseDirectoryResult.
        /// </summary>
        FileBrowserResult ShowBrowseFileDialog();
        Task<BrowseDirectoryResult> ShowBrowseDirectoryDialogAsync();
        event EventHandler<OpenSensorPlateConfigurationDialogEventArgs> OpenSensorPlateConfigurationDialog;
        event EventHandler<OpenFileBrowserDialogEventArgs> OpenFileBrowserDialog;
        /// <summary>
        /// Takes a TelnoRenDialogMessage, while the OpenNewVersionAvailableDialog event hands
        /// subscribers an INewVersionAvailableDialogVM.
        /// </summary>
        void ShowNewVersionAvailableDialog(TelnoRenDialogMessage telnoRenDialogMessage);
        event EventHandler<OpenMessageDialogEventArgs> OpenMessageDialog;
        event EventHandler<OpenQuestionDialogEventArgs> OpenQuestionDialog;
        void ShowPendingDialogs();
        event EventHandler<OpenPleaseWaitDialogEventArgs> OpenPleaseWaitDialog;
        event EventHandler<OpenBrowseDirectoryDialogEventArgs> OpenBrowseDirectoryDialog;
        event EventHandler<OpenNewFileBrowserDialogEventArgs> OpenNewFileBrowserDialog;
        event EventHandler<OpenChooseNewStudentOrGroupDialogEventArgs> OpenChooseNewStudentOrGroupDialog;
        event EventHandler<OpenCreateOrEditStudentDialogEventArgs> OpenCreateOrEditStudentDialog;
        event EventHandler<OpenCreateOrEditGroupDialogEventArgs> OpenCreateOrEditGroupDialog;
        event EventHandler<OpenSelectStudentOrGroupDialogEventArgs> OpenSelectStudentOrGroupDialog;
        event EventHandler<OpenSelectRecordingsToImportDialogEventArgs> OpenSelectRecordingsToImportDialog;
        event EventHandler<OpenProcessImportRecordingsDialogEventArgs> OpenProcessImportRecordingsDialog;
        event EventHandler<OpenSelectStudentImportRecordingsDialogEventArgs> OpenSelectStudentImportRecordingsDialog;
        event EventHandler<OpenKeyMetricsMissingDialogEventArgs> OpenKeyMetricsMissingDialog;
        event EventHandler<OpenExportDataDialogEventArgs> OpenExportDataDialog;
        event EventHandler<OpenBodyweightDialogEventArgs> OpenBodyweightDialog;
        event EventHandler<OpenDataSharingConsentDialogEventArgs> OpenDataSharingConsentDialog;
        event EventHandler<PromoteDownloadableRecordingEventArgs> OpenDownloadableRecordingDialog;
        event EventHandler<OnboardingGuideEventArgs> OpenOnboardingGuideDialog;
        event EventHandler<OpenPrivacyDialogEventArgs> OpenPrivacyDialog;
        /// <summary>
        /// All three parameters are optional, so a caller can name only the one it wants to set.
        /// </summary>
        FileBrowserResult ShowNewFileDialog(string defaultFilename = "", string defaultExtension = "", string helpText = "");
    }
}
