/*
 * Builds the explorer, inbox and current-login child view models from the same injected services
 * and exposes them to the dialog. When the inbox reports a change in available recordings, the
 * explorer is refreshed. When the dialog loads, it logs in first if needed. After a successful
 * login it refreshes the explorer and then the inbox; otherwise it closes the dialog.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using System.Threading.Tasks;
using MelraLin.Utils;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class ObvaNexDialogVM : ViewModelDialogBase, IObvaNexDialogVM
{
    private readonly TelnoRenOnlineModel _onlineModel;

    public ObvaNexDialogVM(IWorkModel workModel,
        GeneralSettings generalSettings,
        TelnoRenOnlineModel onlineModel,
        IImportVideoVM importVideoVM,
        PersistenceModel persistenceModel,
        OnlineCacheModel onlineCacheModel,
        ILicensedProductModel productModel,
        IStudentsAndGroupsModel studentsAndGroupsModel,
        ISportActivityModel sportActivityModel,
        IDbRepository repository,
        IActiveStudentService activeStudentService,
        ICreateOrEditStudentVM createOrEditStudentVM)
    {
        // Only the active student service is checked for null here; every other argument is handed
        // to the child view models as given.
        ArgumentNullException.ThrowIfNull(activeStudentService);
        _onlineModel = onlineModel;

        ExplorerVM = new ObvaNexExplorerVM
        (
            onlineModel,
            onlineCacheModel,
            productModel,
            studentsAndGroupsModel,
            generalSettings,
            sportActivityModel,
            repository,
            activeStudentService,
            createOrEditStudentVM
        );
        
        InboxVM = new ObvaNexInboxVM
        (
            onlineModel,
            onlineCacheModel,
            studentsAndGroupsModel,
            generalSettings,
            repository,
            activeStudentService,
            createOrEditStudentVM,
            productModel.Features
        );
        // Keeps the explorer in step with the inbox, so recordings that become available in the
        // inbox show up in the explorer without a separate refresh.
        InboxVM.AvailableRecordingsChanged += () => { ExplorerVM.Update(); };

        CurrentLoginVM = new ObvaNexCurrentLoginVM(workModel,
            generalSettings,
            onlineModel,
            importVideoVM,
            persistenceModel,
            onlineCacheModel,
            productModel,
            studentsAndGroupsModel,
            repository,
            activeStudentService,
            createOrEditStudentVM,
            sportActivityModel);
        // Loading work waits for the dialog to appear, so nothing touches the online service
        // during construction.
        DialogLoaded += OnDialogLoaded;
    }

    public IObvaNexCurrentLoginVM CurrentLoginVM { get; set; }
    public IObvaNexExplorerVM ExplorerVM { get; }
    public IObvaNexInboxVM InboxVM { get; }

    private void OnDialogLoaded()
    {
        // The load handler is not awaited, so any exception from the async work is routed to the
        // log here instead of being lost.
        TaskUtils.OnError(HandleDialogLoadedAsync(),
            x => Log.VM.Error(x, "HandleDialogLoadedAsync failed"));
    }

    private async Task HandleDialogLoadedAsync()
    {
        if (!CurrentLoginVM.IsLoggedIn)
        {
            await CurrentLoginVM.LoginAsync();
            // Success is read from the online model's login state after the attempt, not from the
            // login view model.
            if (!_onlineModel.LoginModel.IsLoggedIn)
            {
                RaiseCloseDialog();
            }
        }
        if (_onlineModel.LoginModel.IsLoggedIn)
        {
            // The explorer refresh is synchronous and runs before the inbox update is awaited.
            ExplorerVM.Update();
            await InboxVM.UpdateAsync();
        }
        else
        {
            RaiseCloseDialog();
        }
    }
}
