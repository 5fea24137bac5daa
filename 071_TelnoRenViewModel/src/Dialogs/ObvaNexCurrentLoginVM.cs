/*
 * Exposes the online login state to the UI and opens the online explorer dialog and the login
 * dialog. The constructor reads the current profile and login flag from the login model, then
 * subscribes to its three change events so UserProfileVM, IsLoggedIn and IsLoginFailed keep
 * following it. The commands are created lazily on first read. They open dialogs by building a
 * fresh dialog view model and raising ShowObvaNexDialog or ShowLoginDialogAsync, which the view
 * has to handle. Most of the injected services are held only to be passed on to the explorer
 * dialog view model.
 */
using System.Reactive;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Dialogs;

public sealed partial class ObvaNexCurrentLoginVM : ReactiveObject, IObvaNexCurrentLoginVM
{
    #region IObvaNexExplorerVM
    private readonly TelnoRenOnlineModel _onlineModel;
    private readonly IImportVideoVM _importVideoVM;
    private readonly PersistenceModel _persistenceModel;
    private readonly OnlineCacheModel _onlineCacheModel;
    private readonly ILicensedProductModel _productModel;
    private readonly IWorkModel _workModel;
    private readonly GeneralSettings _settings;
    private readonly ICreateOrEditStudentVM _createOrEditStudentVM;
    private readonly ISportActivityModel _sportActivityModel;
    public event Action<IObvaNexDialogVM>? ShowObvaNexDialog;
    private ReactiveCommand<Unit, Unit>? _showObvaNexDialogCommand;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IActiveStudentService _activeStudentService;

    public ObvaNexCurrentLoginVM(IWorkModel workModel, GeneralSettings settings,
        TelnoRenOnlineModel onlineModel, IImportVideoVM importVideoVM,
        PersistenceModel persistenceModel, OnlineCacheModel onlineCacheModel,
        ILicensedProductModel productModel, IStudentsAndGroupsModel studentsAndGroupsModel,
        IUnitOfWork unitOfWork, IActiveStudentService activeStudentService, ICreateOrEditStudentVM createOrEditStudentVM,
        ISportActivityModel sportActivityModel, IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _settings = settings;
        _onlineModel = onlineModel;
        _importVideoVM = importVideoVM;
        _persistenceModel = persistenceModel;
        _onlineCacheModel = onlineCacheModel;
        _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
        _studentsAndGroupsModel = studentsAndGroupsModel;
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _createOrEditStudentVM = createOrEditStudentVM;
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        
        // Initialize
        if (_onlineModel.LoginModel.UserProfile is not null)
        {
            UserProfileVM = new ObvaNexUserProfileVM(_onlineModel.LoginModel.UserProfile);
        }
        IsLoggedIn = _onlineModel.LoginModel.IsLoggedIn;

        // Handle initial profile state
        if (_onlineModel.LoginModel.IsLoggedIn && _onlineModel.LoginModel.UserProfile is not null)
        {
            UserProfileVM = new ObvaNexUserProfileVM(_onlineModel.LoginModel.UserProfile);
        }

        // These handlers stay attached to the login model for as long as it raises events. A null
        // profile clears UserProfileVM, and any other profile replaces it with a new wrapper.
        _onlineModel.LoginModel.UserProfileChanged += (UserProfileDto? userProfileDto) =>
        {
            UserProfileVM = userProfileDto is not null ? new ObvaNexUserProfileVM(userProfileDto) : null;
        };

        _onlineModel.LoginModel.IsLoggedInChanged += v => IsLoggedIn = v;
        _onlineModel.LoginModel.IsLoginFailedChanged += v => IsLoginFailed = v;
    }

    public ICommand ShowObvaNexDialogCommand
    {
        get
        {
            // The command is created once and cached in the field, so every read of the property
            // returns the same command instance.
            return _showObvaNexDialogCommand ??= ReactiveCommand.Create(HandleShowObvaNexDialog);
        }
    }

    private void HandleShowObvaNexDialog()
    {
        // The dialog VM is disposed when this method returns, so ShowObvaNexDialog handlers must
        // finish using it before they return, for example by showing the dialog modally. With no
        // handler attached, nothing is shown and the VM is disposed straight away.
        using var obvaNexDialogVM = new ObvaNexDialogVM(_workModel, _settings, _onlineModel, _importVideoVM,
            _persistenceModel, _onlineCacheModel, _productModel, _unitOfWork, _studentsAndGroupsModel, _sportActivityModel, _activeStudentService, _createOrEditStudentVM, _messageDialogService);
        ShowObvaNexDialog?.Invoke(obvaNexDialogVM);
    }
    #endregion IObvaNexExplorerVM

    #region IObvaNexCurrentLoginVM
    /// <summary>
    /// LoginAsync awaits this handler. The login VM it receives is disposed once the returned task
    /// completes.
    /// </summary>
    public event Func<IObvaNexLoginDialogVM, Task>? ShowLoginDialogAsync;
    [Reactive]
    public partial IObvaNexUserProfileVM? UserProfileVM { get; private set; }
    private ReactiveCommand<Unit, Unit>? _loginCommand;
    private ReactiveCommand<Unit, Unit>? _logoutCommand;

    public ICommand LoginCommand
    {
        get
        {
            return _loginCommand ??= ReactiveCommand.Create(() =>
                {
                    // ReactiveCommand.Create takes a synchronous action, so the task is not
                    // awaited here and the command finishes at once. A later failure is handed to
                    // OnError with a callback that logs it.
                    LoginAsync().OnError((Exception x) => Log.VM.Error(x, $"LoginAsync failed"));
                }
            );
        }
    }

    public ICommand LogoutCommand
    {
        get
        {
            return _logoutCommand ??= ReactiveCommand.Create(Logout);
        }
    }

    /// <summary>
    /// Returns without doing anything when no view has subscribed to ShowLoginDialogAsync. The
    /// login result is not read here; it reaches this VM through the login model's events handled
    /// in the constructor.
    /// </summary>
    public async Task LoginAsync()
    {
        if (ShowLoginDialogAsync is not null)
        {
            using var obvaNexLoginDialogVM = new ObvaNexLoginVM(_settings, _onlineModel);
            await ShowLoginDialogAsync(obvaNexLoginDialogVM);
        }
    }

    [Reactive]
    public partial bool IsLoggedIn { get; private set; }

    [Reactive]
    public partial bool IsLoginFailed { get; private set; }

    private void Logout()
    {
        // Only the login model is told. IsLoggedIn and UserProfileVM change afterwards through the
        // model's change events, if it raises them.
        _onlineModel.LoginModel.LogOut();
    }
    #endregion IObvaNexCurrentLoginVM
}
