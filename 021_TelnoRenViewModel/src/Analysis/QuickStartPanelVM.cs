/*
 * Drives the home-screen quick start panel. It shows or hides itself as work sessions start and
 * end and as the system state moves between home, swing explorer and capture, and it offers
 * commands to start capture, open the swing explorer and import recordings. An import starts in
 * ImportFile, which asks through the messenger for files. ValidateImportRecordings then asks for a
 * student only when some file is not a .take file. ProcessImportRecordings builds a
 * DatabaseImportWorker, posts it on the messenger and returns a wait view model over the same
 * worker, and each take the worker completes is pushed onto the stack model.
 */
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Extensions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Win32.Win.MessageBox;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Recordings;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;

namespace TelnoRen.ViewModel.Analysis;

public class QuickStartPanelVM : ReactiveObject, IQuickStartPanelVM
{
    private readonly PersistenceModel _persistenceModel;
    private readonly ISwingExplorerVM _swingExplorerVM;
    private readonly ISystemStateModel _systemStateModel;
    private bool _canStartCapture;
    private string[] _filesToImport;
    private ICommand _importFileCommand;
    private bool _isVisible;
    private DelegateCommand _openSwingExplorerCommand;
    private DelegateCommand _startCaptureCommand;
    private readonly IDbRepository _dbRepository;
    private readonly IToastVM _toastVM;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IStackModel _stackModel;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly ISchedulers _schedulers;
    private readonly ILicensedProductModel _productModel;

    public QuickStartPanelVM(
        IWorkModel workModel,
        IActiveStudentService activeStudentService,
        ISystemStateModel systemStateModel,
        PersistenceModel persistenceModel,
        ISwingExplorerVM swingExplorerVM,
        IDbRepository dbRepository,
        IToastVM toastVM,
        IStackModel stackModel,
        ISportActivityModel sportActivityModel,
        ISchedulers schedulers,
        ILicensedProductModel productModel,
        ISettingsVM settingsVM)
    {
        // workModel is used only to subscribe to its session events, so it is checked but not
        // stored.
        ArgumentNullException.ThrowIfNull(workModel);
        ArgumentNullException.ThrowIfNull(toastVM);

        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        _swingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
        _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
        _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
        NotificationSettings = settingsVM.NotificationSettings;

        // After construction, the panel's visibility is driven only by these three events; the
        // session-started handler also runs the camera check.
        _systemStateModel.SystemStateChanged += WorkspaceSystemStateChanged;
        workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
        workModel.WorkSessionStarted += WorkspaceWorkSessionStarted;

        // Capture starts enabled; only a work session start with zero licensed video cameras turns
        // it off, and nothing in this class turns it back on.
        CanStartCapture = true;
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public bool CanStartCapture
    {
        get => _canStartCapture;
        set => this.RaiseAndSetIfChanged(ref _canStartCapture, value);
    }

    /// <summary>
    /// Commands are built on first read and cached in their fields, so each property returns the
    /// same instance every time.
    /// </summary>
    public ICommand OpenSwingExplorerCommmand => _openSwingExplorerCommand ??= new DelegateCommand(OpenSwingExplorer);

    public ICommand StartCaptureCommand => _startCaptureCommand ??= new DelegateCommand(() =>
    {
        // Without an active student, capture does not start: the user gets a toast, and the event
        // asks the view to open the student or group picker.
        if (_activeStudentService.ActiveStudent is null)
        {
            _toastVM.ShowToast("Please select a student");
            ShowSwitchStudentOrGroupDropdownEvent?.Invoke();
            return;
        }

        _systemStateModel.StartCapture();
    });

    public ICommand ImportFileCommand => _importFileCommand ??= new DelegateCommand(ImportFile);
    public IImportVideoVM ImportVideoVM => _swingExplorerVM.ImportVideo;
    public INotificationSettingsVM NotificationSettings { get; }
    public event Action ShowSelectStudentDialog;

    public void AddSwingToStack(Take swing)
    {
        // Takes reported as null are skipped; otherwise only the take id goes to the stack model.
        if (swing is null) return;
        _stackModel.Add(swing.id);
    }

    public event Action ShowSwitchStudentOrGroupDropdownEvent;

    private void WorkspaceWorkSessionStarted(SessionModeEnum _)
    {
        IsVisible = true;
        CheckIfHasCameraAvailable();
    }

    private void WorkspaceWorkSessionEnding()
    {
        IsVisible = false;
    }

    private void CheckIfHasCameraAvailable()
    {
        if (_productModel.Features.Hardware.NumberOfVideoCameras.Value == 0) CanStartCapture = false;
    }

    private void WorkspaceSystemStateChanged(MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum currentState)
    {
        // States other than the three listed leave visibility as it was.
        switch (currentState)
        {
            case MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Home:
                IsVisible = true;
                break;

            case MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.SwingExplorer:
            case MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Capture:
                IsVisible = false;
                break;
        }
    }

    private static void OpenSwingExplorer() => Messenger.Default.Send(new OpenSwingExplorerWindowMessage(true));

    private void ImportFile()
    {
        // AfterSelectFiles is the callback the file picker invokes with the chosen paths.
        var message = new SelectRecordingsToImportMessage
        {
            Title = "Import recordings",
            AllowMultiple = true,
            AfterSelectFiles = ValidateImportRecordings
        };
        Messenger.Default.Send(message);
    }

    private void ValidateImportRecordings(string[] files)
    {
        _filesToImport = files;
        // The extension comparison is exact and case-sensitive, so ["a.take", "b.csv"] or a file
        // ending in ".TAKE" counts as needing a student, while ["a.take", "c.take"] does not.
        var hasCsvFiles = _filesToImport.Select(fileName => new FileInfo(fileName)).Any(info => info.Extension != ".take");

        if (hasCsvFiles)
        {
            // The callback reads _filesToImport when it runs rather than the files argument, and
            // it loads the chosen student through a read-only repository call before importing.
            var selectStudentMessage = new SelectStudentImportRecordingsMessage(studentId =>
            {
                var student = _dbRepository.DoReadOnly(ctx => ctx.GetStudent(studentId.Value));
                ProcessImportRecordings(_filesToImport, student);
            });

            Messenger.Default.Send(selectStudentMessage);
        }
        else
        {
            // Imports made only of .take files pass no student, so the worker gets null.
            ProcessImportRecordings(_filesToImport);
        }
    }

    public IProcessingPleaseWaitVM ProcessImportRecordings(string[] files, IStudentInfo? student = null)
    {
        // The worker is given the active instructor and the current sport as they are at the
        // moment of this call.
        var databaseImportWorker = new DatabaseImportWorker(_persistenceModel, _dbRepository, _activeStudentService.ActiveInstructorId,
                                                            student, _sportActivityModel.Sport.Value, files);
        // Each finished take is added to the stack as it completes, not after the whole batch.
        databaseImportWorker.ItemComplete += (_, _, take, _) => { AddSwingToStack(take); };

        Messenger.Default.Send(new ProcessImportRecordingsMessage(databaseImportWorker));
        // The returned wait view model observes the same worker that was just sent to the
        // messenger; RequestImportFiles feeds into the same path as the file picker.
        return new ImportPleaseWaitVM(databaseImportWorker, _schedulers);
    }

    public void RequestImportFiles(string[] files) => ValidateImportRecordings(files);
}
