using System.ComponentModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace MelraLin.WpfFramework.VM;

/// <summary>
/// The dialog state both dialog view-model bases share: loaded/visible flags, the close request
/// and the hide-instead-of-close rule. Property changes are reported through the owner.
/// </summary>
internal sealed class DialogState
{
    private readonly object _owner; // the close command goes through the owner's (virtual) RaiseCloseDialog
    private readonly Action<string> _raisePropertyChanged;
    private bool _isDialogLoaded;
    private bool _isVisible;

    public DialogState(object owner, Action<string> raisePropertyChanged)
    {
        _owner = owner;
        _raisePropertyChanged = raisePropertyChanged;
        CloseDialogCommand = new DelegateCommand(() => ((IDialogVM)_owner).RaiseCloseDialog());
        ToggleVisibleCommand = new DelegateCommand(() => IsVisible = !IsVisible);
    }

    public event Action? CloseDialog;
    public event Action? DialogLoaded;
    public event Action? DialogUnloaded;

    public ICommand CloseDialogCommand { get; }
    public ICommand ToggleVisibleCommand { get; }

    public bool HideOnClose { get; set; }

    public bool IsDialogLoaded => _isDialogLoaded;

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value) return;
            _isVisible = value;
            _raisePropertyChanged(nameof(IsVisible));
        }
    }

    public void NotifyDialogLoaded(bool loaded)
    {
        if (_isDialogLoaded == loaded) return;
        _isDialogLoaded = loaded;
        _raisePropertyChanged(nameof(IsDialogLoaded));
        if (loaded)
        {
            IsVisible = true;
            DialogLoaded?.Invoke();
        }
        else
        {
            IsVisible = false;
            DialogUnloaded?.Invoke();
        }
    }

    public void RaiseCloseDialog() => CloseDialog?.Invoke();

    /// <summary>
    /// A dialog that hides on close keeps its window: the close is cancelled and the dialog
    /// becomes invisible.
    /// </summary>
    public void OnClosing(CancelEventArgs e)
    {
        if (!HideOnClose) return;
        e.Cancel = true;
        IsVisible = false;
    }
}
