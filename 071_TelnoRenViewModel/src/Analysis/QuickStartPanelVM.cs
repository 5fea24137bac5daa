/*
 * Controls when a start panel is shown, what it allows and how it starts capture and recording
 * imports. Work session events and system state changes set IsVisible; state changes are moved
 * onto the WPF dispatcher first. Start capture needs an active student, otherwise it shows a toast
 * and raises an event instead. Import sends a file selection message whose callback checks the
 * chosen files: if any file is not a .take file, the user is asked for a student before the import
 * worker is built. Each take the worker completes is added to the stack.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Recordings;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using UnitsNet.Units;
using TelnoRen.Model.Persistence.DB;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis
{
    public class QuickStartPanelVM : ReactiveObject, IQuickStartPanelVM
    {
        private readonly PersistenceModel _persistenceModel;
        private readonly ISwingExplorerVM _swingExplorerVM;
        private readonly ISystemStateModel _systemStateModel;

        private bool _canStartCapture;
        private string[] _filesToImport;
        private ICommand _importFileCommand;
        private bool _isVisible;
        private ReactiveCommand<Unit, Unit> _openSwingExplorerCommand;
        private ReactiveCommand<Unit, Unit> _startCaptureCommand;
        private readonly IUnitOfWork _unitOfWork;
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
            IUnitOfWork unitOfWork, 
            IToastVM toastVM,
            IStackModel stackModel,
            ISportActivityModel sportActivityModel,
            ISchedulers schedulers,
            ILicensedProductModel productModel,
            ISettingsVM settingsVM)
        {
            // workModel is only used to subscribe to its session events and is not stored.
            ArgumentNullException.ThrowIfNull(workModel);
            ArgumentNullException.ThrowIfNull(toastVM);
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
            _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
            _swingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
            _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
            _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));

            // The settings object is read once here, so if settingsVM later returns a different
            // NotificationSettings instance, this property keeps the old one.
            NotificationSettings = settingsVM.NotificationSettings;

            // Session start also runs the camera check; session end and the Playback and Capture
            // states hide the panel.
            _systemStateModel.SystemStateChanged += WorkspaceSystemStateChanged;
            workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
            workModel.WorkSessionStarted += WorkspaceWorkSessionStarted;
            // Starts enabled. Within this class only CheckIfHasCameraAvailable changes it, and
            // only to false.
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
        /// Built on first read and cached through ??=, so every binding gets the same command
        /// instance.
        /// </summary>
        public ICommand OpenSwingExplorerCommmand => _openSwingExplorerCommand ??= ReactiveCommand.Create(OpenSwingExplorer);

        /// <summary>
        /// With no active student, capture is not started; the toast and the optional dropdown
        /// event let the view prompt for a student.
        /// </summary>
        public ICommand StartCaptureCommand => _startCaptureCommand ??= ReactiveCommand.Create(() =>
        {
            if (_activeStudentService.ActiveStudent == null)
            {
                _toastVM.ShowToast("Please select a student");
                ShowSwitchStudentOrGroupDropdownEvent?.Invoke();
            }
            else
            {
                _systemStateModel.StartCapture();
            }
        });

        public ICommand ImportFileCommand => _importFileCommand ??= ReactiveCommand.Create(ImportFile);

        public IImportVideoVM ImportVideoVM => _swingExplorerVM.ImportVideo;

        public INotificationSettingsVM NotificationSettings { get; }

        public event Action ShowSelectStudentDialog;

        /// <summary>
        /// Null takes are skipped, so a null take from the import worker's ItemComplete never
        /// reaches the stack.
        /// </summary>
        public void AddSwingToStack(Take swing)
        {
            if (swing == null)
                return;

            _stackModel.Add(swing.Id);
        }

        public event Action ShowSwitchStudentOrGroupDropdownEvent;

        private void WorkspaceWorkSessionStarted(SessionModeEnum a)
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
            // A camera count of zero disables capture; any other count leaves CanStartCapture as
            // it was.
            if (_productModel.Features.Hardware.NumberOfVideoCameras.Value == 0)
            {
                CanStartCapture = false;
            }    
        }

        private void WorkspaceSystemStateChanged(SystemStateEnum currentState)
        {
            // Application.Current can be null, for example when no WPF application is running, and
            // then the change is applied inline. On the UI thread it is also applied at once; from
            // any other thread BeginInvoke queues it, so property notifications are raised on the
            // UI thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                ApplyStateChange(currentState);
                return;
            }
            dispatcher.BeginInvoke((Action)(() => ApplyStateChange(currentState)));
        }

        private void ApplyStateChange(SystemStateEnum currentState)
        {
            // States other than Initialized, Playback and Capture leave IsVisible unchanged.
            switch (currentState)
            {
                case SystemStateEnum.Initialized:
                    IsVisible = true;
                    break;
                
                case SystemStateEnum.Playback:
                case SystemStateEnum.Capture:
                    IsVisible = false;
                    break;
            }
        }

        private static void OpenSwingExplorer()
        {
            Messenger.Default.Send(new OpenSwingExplorerWindowMessage(true));
        }

        private void ImportFile()
        {
            // Whoever receives this message shows the file picker and later calls
            // ValidateImportRecordings with the chosen paths.
            var msg = new SelectRecordingsToImportMessage
            {
                Title = "Import recordings",
                AllowMultiple = true,
                AfterSelectFiles = ValidateImportRecordings
            };

            Messenger.Default.Send(msg);
        }

        private void ValidateImportRecordings(string[] files)
        {
            // The field, not the parameter, is what the student callback below reads. A second
            // call made before that callback runs replaces the list it will import.
            _filesToImport = files;

            // Only the extension is compared, and the comparison is case-sensitive. For example,
            // ["a.take", "b.mp4"] has ".mp4", so the student prompt is sent; "X.TAKE" would also
            // count as not .take. An empty array takes the direct branch.
            var filesNamesOnly = _filesToImport.Select(fileName => new FileInfo(fileName));
            if (filesNamesOnly.Any(info => info.Extension != ".take"))
            {
                var msg = new SelectStudentImportRecordingsMessage(studentId =>
                {
                    // Loads the chosen student in a read-only unit of work, then imports every
                    // selected file for that student, including any .take files.
                    var student = _unitOfWork.DoReadOnly(ctx => ctx.GetStudent(studentId.Value));
                    ProcessImportRecordings(_filesToImport, student);
                });
                Messenger.Default.Send(msg);
            }
            else
            {
                // All files are .take files, so no student is passed and the import runs with a
                // null student.
                ProcessImportRecordings(_filesToImport);
            }
        }
        
        /// <summary>
        /// The worker gets the active instructor id, the student (null for .take-only imports), the
        /// current sport and the file list. This method does not run the worker; the
        /// ProcessImportRecordingsMessage hands it to whoever handles the message.
        /// </summary>
        public IProcessingPleaseWaitVM ProcessImportRecordings(string[] files, Student student = null)
        {
            var worker = new DatabaseImportWorker(
                _persistenceModel,
                _unitOfWork,
                _activeStudentService.ActiveInstructorId,
                student,
                _sportActivityModel.Sport.Value,
                files);
            // Of the four handler arguments only the take is used; each finished item is added to
            // the stack.
            worker.ItemComplete += (_, _, take, _) => AddSwingToStack(take);
            Messenger.Default.Send(new ProcessImportRecordingsMessage(worker));

            // The wait view model wraps the same worker. The call from ValidateImportRecordings
            // discards it.
            return new ImportPleaseWaitVM(worker, _schedulers);
        }

        /// <summary>
        /// A public entry point that takes the same validation path as files picked through
        /// ImportFile.
        /// </summary>
        public void RequestImportFiles(string[] files)
        {
            ValidateImportRecordings(files);
        }
    }
}
