using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace MelraLin.WpfFramework.VM;

/// <summary>
/// Base of the dialog view models built on ReactiveUI (RaiseAndSetIfChanged, WhenAnyValue,
/// ToProperty). Same dialog contract as <see cref="ViewModelDialogBase"/>.
/// </summary>
public abstract class ViewModelDialogReactiveBase : ReactiveObject, IDialogVM
{
    private readonly DialogState _dialog;

    protected ViewModelDialogReactiveBase()
    {
        _dialog = new DialogState(this, name => this.RaisePropertyChanged(name));
    }

    public event Action? CloseDialog
    {
        add => _dialog.CloseDialog += value;
        remove => _dialog.CloseDialog -= value;
    }

    public event Action? DialogLoaded
    {
        add => _dialog.DialogLoaded += value;
        remove => _dialog.DialogLoaded -= value;
    }

    public event Action? DialogUnloaded
    {
        add => _dialog.DialogUnloaded += value;
        remove => _dialog.DialogUnloaded -= value;
    }

    public ICommand CloseDialogCommand => _dialog.CloseDialogCommand;

    public ICommand ToggleVisibleCommand => _dialog.ToggleVisibleCommand;

    public bool IsDialogLoaded => _dialog.IsDialogLoaded;

    public bool IsVisible
    {
        get => _dialog.IsVisible;
        set => _dialog.IsVisible = value;
    }

    public bool HideOnClose
    {
        get => _dialog.HideOnClose;
        protected set => _dialog.HideOnClose = value;
    }

    public void NotifyDialogLoaded(bool loaded) => _dialog.NotifyDialogLoaded(loaded);

    public virtual void RaiseCloseDialog() => _dialog.RaiseCloseDialog();

    public virtual void OnClosing(object? sender, CancelEventArgs e) => _dialog.OnClosing(e);

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        IReactiveObjectExtensions.RaisePropertyChanged(this, propertyName);
    }

    protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
    {
        RaisePropertyChanged(property.GetMemberName());
    }
}
