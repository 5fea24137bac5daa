using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace MelraLin.WpfFramework.VM;

/// <summary>
/// Base of the dialog view models that raise PropertyChanged themselves. The window asks to close
/// through CloseDialog and reports loading through NotifyDialogLoaded; with HideOnClose a close
/// from the window only hides the dialog. It is an IReactiveObject too, so the subclasses can use
/// ReactiveUI's this.RaiseAndSetIfChanged / WhenAnyValue on their own properties.
/// </summary>
public abstract class ViewModelDialogBase : INotifyPropertyChanged, IDialogVM, IReactiveObject
{
    private readonly DialogState _dialog;

    protected ViewModelDialogBase()
    {
        _dialog = new DialogState(this, RaisePropertyChanged);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public event PropertyChangingEventHandler? PropertyChanging;

    void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args) => PropertyChanging?.Invoke(this, args);

    void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);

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
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
    {
        RaisePropertyChanged(property.GetMemberName());
    }

    /// <summary>
    /// Stores the value and raises PropertyChanged when it differs from the field, or always when
    /// <paramref name="forceNotify"/> is set. Returns whether the field changed.
    /// </summary>
    protected bool SetValue<T>(ref T field, T value, bool forceNotify = false, [CallerMemberName] string? propertyName = null)
    {
        bool changed = !EqualityComparer<T>.Default.Equals(field, value);
        field = value;
        if (changed || forceNotify)
            RaisePropertyChanged(propertyName);
        return changed;
    }
}
