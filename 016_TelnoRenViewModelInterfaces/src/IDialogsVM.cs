/*
 * Central dialog contract. Callers invoke Show methods, and the view subscribes to Open events
 * whose arguments carry the view model to display, as OpenPleaseWaitDialogEventArgs and
 * OpenProcessImportRecordingsDialogEventArgs do. It counts open dialogs and raises a change event
 * when the count moves. It reports whether dialogs are pending and can show them. Results come
 * back directly as MessageBoxResult or FileBrowserResult, or through a Task for directory
 * browsing.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces.Dialogs.Privacy;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings.ConfigurationDialog;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDialogsVM
    {
        /// <summary>
        /// Opens the License dialog in its passive state
        /// </summary>
        event Action<ILicenseDialogVM> OpenLicenseDialog;

        event Action<INewVersionAvailableDialogVM> OpenNewVersionAvailableDialog;
        bool HasPendingDialogs { get; }
        /// <summary>
        /// OpenDialogs is a count, and OpenDialogsChanged passes an int, so listeners can take the
        /// count from the event instead of reading the property back.
        /// </summary>
        int OpenDialogs { get; }
        event Action<int> OpenDialogsChanged;

        /// <summary>
        /// The caller owns the returned IDisposable and must dispose it. The kind of dialog is
        /// chosen by a TelnoRenDialogsEnum value.
        /// </summary>
        IDisposable OpenNewDialog(TelnoRenDialogsEnum dialogType);

        /// <summary>
        /// Sets the LicenseDialog to an active state and then opens the dialog
        /// </summary>
        void ShowLicenseDialog();

        /// <summary>
        /// Opens the dialog in it's active state. If the dialog is already open
        /// it will bring that specific dialog
        /// to the front
        /// </summary>
        /// <param name="header">Header Text</param>
        /// <param name="text">Body Text</param>
        /// <param name="buttons">Buttons to show</param>
        MessageBoxResult ShowUserChoiceDialog(
            string header, string text, MessageBoxButton buttons);

        /// <summary>
        /// ShowUserChoiceDialog returns its MessageBoxResult synchronously, so its caller waits
        /// until the user has chosen. This event carries the request to open that dialog.
        /// </summary>
        event EventHandler<OpenUserChoiceDialogEventArgs> OpenUserChoiceDialog;

        /// <summary>
        /// Takes the ILightingConfigureDialogVM to show. OpenLightingControlConfigurationDialog
        /// carries the request.
        /// </summary>
        void ShowLightingControlConfigurationDialog(
            ILightingConfigureDialogVM vm);
        event EventHandler<OpenLightingControlConfigurationDialogEventArgs> OpenLightingControlConfigurationDialog;

        /// <summary>
        /// Unlike the lighting variant, this takes a device view model rather than a dialog view
        /// model.
        /// </summary>
        void ShowSensorPlateConfigurationDialog(ISensorPlateDeviceVM sensorPlateDeviceVM);


        /// <summary>
        /// Opens the dialog in it's active state. If the dialog is already open
        /// it will bring that specific dialog
        /// to the front
        /// </summary>
        FileBrowserResult ShowBrowseFileDialog();
        /// <summary>
        /// Directory browsing is the only asynchronous Show method and returns
        /// Task&lt;BrowseDirectoryResult&gt;. File browsing returns FileBrowserResult directly.
        /// </summary>
        Task<BrowseDirectoryResult> ShowBrowseDirectoryDialogAsync();

        event EventHandler<OpenSensorPlateConfigurationDialogEventArgs> OpenSensorPlateConfigurationDialog;
        event EventHandler<OpenFileBrowserDialogEventArgs> OpenFileBrowserDialog;

        /// <summary>
        /// Takes a TelnoRenDialogMessage, whereas OpenNewVersionAvailableDialog hands out an
        /// INewVersionAvailableDialogVM.
        /// </summary>
        void ShowNewVersionAvailableDialog(TelnoRenDialogMessage telnoRenDialogMessage);
        event EventHandler<OpenMessageDialogEventArgs> OpenMessageDialog;
        event EventHandler<OpenQuestionDialogEventArgs> OpenQuestionDialog;
        /// <summary>
        /// Works together with HasPendingDialogs. It takes no arguments and returns nothing.
        /// </summary>
        void ShowPendingDialogs();


        /// <summary>
        /// All three parameters default to empty strings, so calling ShowNewFileDialog() with no
        /// arguments is valid.
        /// </summary>
        FileBrowserResult ShowNewFileDialog(string defaultFilename = "", string defaultExtension = "", string helpText = ""); //This is the Save FileBrowser Dialog
        event EventHandler<OpenPleaseWaitDialogEventArgs> OpenPleaseWaitDialog;
        event EventHandler<OpenBrowseDirectoryDialogEventArgs> OpenBrowseDirectoryDialog;
        event EventHandler<OpenNewFileBrowserDialogEventArgs> OpenNewFileBrowserDialog;
        event EventHandler<OpenChooseNewStudentOrGroupDialogEventArgs> OpenChooseNewStudentOrGroupDialog;
        event EventHandler<OpenCreateOrEditStudentDialogEventArgs> OpenCreateOrEditStudentDialog;
        event EventHandler<OpenCreateOrEditGroupDialogEventArgs> OpenCreateOrEditGroupDialog;
        event EventHandler<OpenSelectStudentOrGroupDialogEventArgs> OpenSelectStudentOrGroupDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events.OpenSelectRecordingsToImportDialogEventArgs> OpenSelectRecordingsToImportDialog;
        /// <summary>
        /// Its arguments carry an IProcessingPleaseWaitVM, the same view model type that
        /// ShowLessonSavingDialog on IAnalysisLessonRecordingVM hands out.
        /// </summary>
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events.OpenProcessImportRecordingsDialogEventArgs> OpenProcessImportRecordingsDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events.OpenSelectStudentImportRecordingsDialogEventArgs> OpenSelectStudentImportRecordingsDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes.Events.OpenKeyMetricsMissingDialogEventArgs> OpenKeyMetricsMissingDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Events.OpenExportDataDialogEventArgs> OpenExportDataDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Analysis.Events.OpenBodyweightDialogEventArgs> OpenBodyweightDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.DataSharing.Events.OpenDataSharingConsentDialogEventArgs> OpenDataSharingConsentDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Content.PromoteDownloadableRecordingEventArgs> OpenDownloadableRecordingDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Onboarding.OnboardingGuideEventArgs> OpenOnboardingGuideDialog;
        event EventHandler<TelnoRen.ViewModel.Interfaces.Dialogs.Privacy.Events.OpenPrivacyDialogEventArgs> OpenPrivacyDialog;

    }
}
