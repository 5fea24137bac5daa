/*
 * Exposes the online login state to a view and offers commands to log in, log out and open the
 * larger ObvaNex dialog. The constructor copies the login model's profile, logged-in state and
 * login-failed state into reactive properties, and then keeps them in sync through the model's
 * change events. Each command is created on first access. Showing a dialog is handed to whoever
 * subscribes to ShowObvaNexDialog or ShowLoginDialogAsync; with no subscriber, those commands
 * build nothing visible.
 */
namespace TelnoRen.ViewModel.Dialogs;

using MelraLin.Utils;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using Model.Interfaces;
using Model.Interfaces.Persistence.DB;
using Model.Interfaces.State;
using Model.Online;
using Model.Persistence.Cache;
using Model.Persistence.DB;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using System;

public sealed class ObvaNexCurrentLoginVM : ReactiveObject, IObvaNexCurrentLoginVM
{
    public event Action<IObvaNexDialogVM> ShowObvaNexDialog;

    private readonly TelnoRenOnlineModel _onlineModel;
    private readonly IImportVideoVM _importVideoVM;
    private readonly PersistenceModel _persistenceModel;
    private readonly OnlineCacheModel _onlineCacheModel;
    private readonly ILicensedProductModel _productModel;
    private readonly IWorkModel _workModel;
    private readonly GeneralSettings _settings;
    private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
    private readonly IDbRepository _repository;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ICreateOrEditStudentVM _createOrEditStudentVM;
    private readonly ISportActivityModel _sportActivityModel;

    private DelegateCommand _loginCommand;
    private DelegateCommand _logoutCommand;
    private DelegateCommand _showObvaNexDialogCommand;

    public ObvaNexCurrentLoginVM(IWorkModel workModel,
        GeneralSettings settings,
        TelnoRenOnlineModel onlineModel,
        IImportVideoVM importVideoVM,
        PersistenceModel persistenceModel,
        OnlineCacheModel onlineCacheModel,
        ILicensedProductModel productModel,
        IStudentsAndGroupsModel studentsAndGroupsModel,
        IDbRepository repository,
        IActiveStudentService activeStudentService, 
        ICreateOrEditStudentVM createOrEditStudentVM, 
        ISportActivityModel sportActivityModel)
    {
        // Only workModel, productModel, repository, activeStudentService and sportActivityModel
        // are null-checked. The other dependencies are stored as given and later passed on
        // unchanged to each ObvaNexDialogVM.
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _settings = settings;
        _onlineModel = onlineModel;
        _importVideoVM = importVideoVM;
        _persistenceModel = persistenceModel;
        _onlineCacheModel = onlineCacheModel;
        _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
        _studentsAndGroupsModel = studentsAndGroupsModel;
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _createOrEditStudentVM = createOrEditStudentVM;
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));

        // Seeds the profile from the current model state, because the UserProfileChanged handler
        // below only reacts to later changes.
        if (_onlineModel.LoginModel.UserProfile != null)
        {
            UserProfileVM = new ObvaNexUserProfileVM(_onlineModel.LoginModel.UserProfile);
        }

        IsLoggedIn = _onlineModel.LoginModel.IsLoggedIn;

        if (_onlineModel.LoginModel.IsLoggedIn && _onlineModel.LoginModel.UserProfile != null)
        {
            // Make sure UserProfile is available on startup if 
            // we were logged in from the last session
            UserProfileVM = new ObvaNexUserProfileVM(_onlineModel.LoginModel.UserProfile);
        }

        // Every profile change builds a fresh ObvaNexUserProfileVM, and a null profile clears
        // UserProfileVM, so the view never holds a stale profile.
        _onlineModel.LoginModel.UserProfileChanged += userProfileDto =>
            UserProfileVM = userProfileDto != null ? new ObvaNexUserProfileVM(userProfileDto) : null;

        // IsLoggedIn and IsLoginFailed follow the model only through these handlers, which is why
        // Logout does not set them itself.
        _onlineModel.LoginModel.IsLoggedInChanged += v => IsLoggedIn = v;
        _onlineModel.LoginModel.IsLoginFailedChanged += v => IsLoginFailed = v;
    }

    public ICommand ShowObvaNexDialogCommand => _showObvaNexDialogCommand ??= new(HandleShowObvaNexDialog);

    private void HandleShowObvaNexDialog()
    {
        // A new dialog view model is built on every invocation, sharing this instance's
        // dependencies.
        var obvaNexDialogVM = new ObvaNexDialogVM(
            workModel: _workModel,
            settings: _settings,
            onlineModel: _onlineModel,
            importVideoVM: _importVideoVM,
            persistenceModel: _persistenceModel,
            onlineCacheModel: _onlineCacheModel,
            productModel: _productModel,
            studentsAndGroupsModel: _studentsAndGroupsModel,
            sportActivityModel: _sportActivityModel,
            repository: _repository,
            activeStudentService: _activeStudentService,
            createOrEditStudentVM: _createOrEditStudentVM);
        
        // With no subscriber, the dialog view model is built and then dropped.
        ShowObvaNexDialog?.Invoke(obvaNexDialogVM);
    }

    #region Login

    public event Func<IObvaNexLoginDialogVM, Task> ShowLoginDialogAsync;

    [Reactive] public IObvaNexUserProfileVM UserProfileVM { get; private set; }
    [Reactive] public bool IsLoggedIn { get; private set; }
    [Reactive] public bool IsLoginFailed { get; private set; }

    /// <summary>
    /// The command does not await LoginAsync. It hands the task to TaskUtils.OnError with a handler
    /// that logs the exception as "LoginAsync failed".
    /// </summary>
    public ICommand LoginCommand => _loginCommand ??= new DelegateCommand(() => TaskUtils.OnError(LoginAsync(), x => Log.VM.Error(x, "LoginAsync failed")));

    public ICommand LogoutCommand => _logoutCommand ??= new DelegateCommand(Logout);

    #endregion

    public async Task LoginAsync()
    {
        // Copying the event to a local keeps the null check and the call on the same delegate,
        // even if handlers change in between.
        var showLoginDialog = ShowLoginDialogAsync;

        if (showLoginDialog != null)
        {
            // The login view model is disposed as soon as the handler's task completes, which
            // releases its subscriptions. The handler must therefore finish with the dialog before
            // its task ends.
            using (var obvaNexLoginDialogVM = new ObvaNexLoginVM(_settings, _onlineModel))
            {
                await showLoginDialog(obvaNexLoginDialogVM);
            }
        }
    }

    private void Logout()
    {
        // The flag matches the saveSettings argument that ObvaNexLoginVM passes to the same
        // method; the IsLoggedIn property updates through IsLoggedInChanged.
        _onlineModel.LoginModel.LogOut(true);
    }
}
