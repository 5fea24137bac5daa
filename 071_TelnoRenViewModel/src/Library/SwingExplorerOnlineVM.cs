/*
 * The constructor only checks its argument for null, builds five commands that share one
 * always-false CanExecute, and wraps an empty collection for Videos. The six entered texts start
 * null and, like CurrentState, are plain notifying properties that nothing here reads. IsLoggedIn
 * and LoggedInUserFullName are constants, so they never raise a change, and the four drag-and-drop
 * members have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library;

/// <summary>
/// The explorer's online tab (ISwingExplorerVM.SwingExplorerOnline). No online account service is handed to it, so
/// it stays logged out: its account commands can never execute, it lists no videos and its drop targets accept
/// nothing. The entered texts are kept for the view.
/// </summary>
public sealed class SwingExplorerOnlineVM : ReactiveObject, ISwingExplorerOnlineVM
{
    private string _existingUsername;
    private string _existingPassword;
    private string _existingEmail;
    private string _newPassword;
    private string _newEmail;
    private string _newUsername;
    private SwingExplorerOnlineStates _currentState = SwingExplorerOnlineStates.Default;

    public SwingExplorerOnlineVM(ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(schedulers);
        // Observable.Return emits false once and completes, so each command's CanExecute stays
        // false for its whole life. The empty actions would do nothing even if run.
        var never = Observable.Return(false);
        SignUpCommand = ReactiveCommand.Create(() => { }, never);
        LogOutCommand = ReactiveCommand.Create(() => { }, never);
        LostPasswordCommand = ReactiveCommand.Create(() => { }, never);
        LoginCommand = ReactiveCommand.Create(() => { }, never);
        ReadMoreCommand = ReactiveCommand.Create(() => { }, never);
        // The wrapped collection is kept nowhere else, so nothing can add to it and Videos stays
        // empty.
        Videos = new ReadOnlyObservableCollection<IOnlineVideoVM>(new ObservableCollection<IOnlineVideoVM>());
    }

    public bool IsLoggedIn => false;

    public string ExistingUsername
    {
        get => _existingUsername;
        set => this.RaiseAndSetIfChanged(ref _existingUsername, value);
    }

    public string ExistingPassword
    {
        get => _existingPassword;
        set => this.RaiseAndSetIfChanged(ref _existingPassword, value);
    }

    public string ExistingEmail
    {
        get => _existingEmail;
        set => this.RaiseAndSetIfChanged(ref _existingEmail, value);
    }

    public string NewPassword
    {
        get => _newPassword;
        set => this.RaiseAndSetIfChanged(ref _newPassword, value);
    }

    public string NewEmail
    {
        get => _newEmail;
        set => this.RaiseAndSetIfChanged(ref _newEmail, value);
    }

    public string NewUsername
    {
        get => _newUsername;
        set => this.RaiseAndSetIfChanged(ref _newUsername, value);
    }

    public string LoggedInUserFullName => string.Empty;

    public ICommand SignUpCommand { get; }

    public ICommand LogOutCommand { get; }

    public ICommand LostPasswordCommand { get; }

    public ICommand LoginCommand { get; }

    public ICommand ReadMoreCommand { get; }

    public ReadOnlyObservableCollection<IOnlineVideoVM> Videos { get; }

    /// <summary>
    /// Lessons and Swings start as empty lists and are plain settable properties, so assigning a
    /// new list raises no notification.
    /// </summary>
    public List<object> Lessons { get; set; } = new();

    public List<object> Swings { get; set; } = new();

    /// <summary>
    /// Starts at Default. Only an outside caller can change it, and each change notifies.
    /// </summary>
    public SwingExplorerOnlineStates CurrentState
    {
        get => _currentState;
        set => this.RaiseAndSetIfChanged(ref _currentState, value);
    }

    /// <summary>
    /// Drag start and stop are accepted and ignored; no state here follows a drag.
    /// </summary>
    public void DragStarted(IDragInfo dragInfo)
    {
    }

    public void DragStopped(IDragInfo dragInfo)
    {
    }

    /// <summary>
    /// Leaves the drop effects unset, so nothing can be dropped here.
    /// </summary>
    public void DragOver(IDropInfo dropInfo)
    {
    }

    public void Drop(IDropInfo dropInfo)
    {
    }
}
