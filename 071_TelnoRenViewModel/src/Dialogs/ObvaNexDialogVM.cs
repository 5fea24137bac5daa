/*
 * Hosts an online dialog made of a login view model, an explorer and an inbox, all built from the
 * same injected models and services. When the inbox reports a change in available recordings, the
 * explorer is refreshed. Once the dialog has loaded, it logs in if needed and then refreshes the
 * explorer and awaits the inbox update. If no login results, it closes the dialog instead. Dispose
 * detaches the load handler and disposes the explorer and inbox that this class created.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.Utils;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using System;
using System.Threading.Tasks;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class ObvaNexDialogVM : ViewModelDialogBase, IObvaNexDialogVM, IDisposable
{
	private readonly TelnoRenOnlineModel _onlineModel;

	private readonly ObvaNexExplorerVM _explorerVM;

	private readonly ObvaNexInboxVM _inboxVM;

	private bool _isDisposed;
    private readonly IMessageDialogService _messageDialogService;
    public IObvaNexCurrentLoginVM CurrentLoginVM { get; set; }

	public IObvaNexExplorerVM ExplorerVM => _explorerVM;

	public IObvaNexInboxVM InboxVM => _inboxVM;

	public ObvaNexDialogVM(IWorkModel workModel, GeneralSettings generalSettings, TelnoRenOnlineModel onlineModel, IImportVideoVM importVideoVM, PersistenceModel persistenceModel, OnlineCacheModel onlineCacheModel, ILicensedProductModel productModel, IUnitOfWork unitOfWork, IStudentsAndGroupsModel studentsAndGroupsModel, ISportActivityModel sportActivityModel, IActiveStudentService activeStudentService, ICreateOrEditStudentVM createOrEditStudentVM, IMessageDialogService messageDialogService)
    {
        // This is assigned first because the explorer, inbox and login view models below receive
        // this field. Moving it later would hand them null.
        _messageDialogService = messageDialogService;
        ArgumentNullException.ThrowIfNull(activeStudentService);
		_onlineModel = onlineModel;
		_explorerVM = new ObvaNexExplorerVM(onlineModel, onlineCacheModel, productModel, studentsAndGroupsModel, generalSettings, sportActivityModel, unitOfWork, activeStudentService, createOrEditStudentVM, _messageDialogService);
		_inboxVM = new ObvaNexInboxVM(onlineModel, onlineCacheModel, studentsAndGroupsModel, generalSettings, unitOfWork, activeStudentService, createOrEditStudentVM, productModel.Features, _messageDialogService);
		_inboxVM.AvailableRecordingsChanged += delegate
		{
			_explorerVM.Update();
		};
		CurrentLoginVM = new ObvaNexCurrentLoginVM(workModel, generalSettings, onlineModel, importVideoVM, persistenceModel, onlineCacheModel, productModel, studentsAndGroupsModel, unitOfWork, activeStudentService, createOrEditStudentVM, sportActivityModel, _messageDialogService);
		DialogLoaded += OnDialogLoaded;
	}

	private void OnDialogLoaded()
	{
		// The load event handler cannot await, so the async work is started here. The task is
		// passed to TaskUtils.OnError with a delegate that logs any exception.
		TaskUtils.OnError(HandleDialogLoadedAsync(), delegate(Exception x)
		{
        Log.VM.Error(x, "HandleDialogLoadedAsync failed");
        });
	}

	private async Task HandleDialogLoadedAsync()
	{
		if (!CurrentLoginVM.IsLoggedIn)
		{
			await CurrentLoginVM.LoginAsync();
			// Success is read from the online model's login state after the attempt. If that state
			// is still logged out, the dialog closes.
			if (!_onlineModel.LoginModel.IsLoggedIn)
			{
				RaiseCloseDialog();
			}
		}
		if (_onlineModel.LoginModel.IsLoggedIn)
		{
			ExplorerVM.Update();
			await InboxVM.UpdateAsync();
		}
		else
		{
			RaiseCloseDialog();
		}
	}

    public void Dispose()
	{
		// The flag makes repeated Dispose calls do nothing.
		if (_isDisposed)
		{
			return;
		}
		_isDisposed = true;
		DialogLoaded -= OnDialogLoaded;
		_explorerVM.Dispose();
		_inboxVM.Dispose();
	}
}
