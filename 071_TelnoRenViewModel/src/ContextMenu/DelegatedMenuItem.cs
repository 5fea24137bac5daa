using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.ContextMenu;

/// <summary>
/// Context menu entry that forwards its action to Command and holds its submenu in Children.
/// The optional shouldShow stream drives IsVisible; without it the item is always shown.
/// </summary>
public class DelegatedMenuItem : ReactiveObject, IDelegatedMenuItem
{
    private readonly IDisposable _shouldShowSubscription;
    private ICommand _command;
    private bool _isChecked;
    private bool _isSelected;
    private bool _isVisible = true;
    private object _parent;
    private object _tag;
    private string _text;
    private bool _isDisposed;

    public DelegatedMenuItem(string text, bool isCheckable = false, IObservable<bool> shouldShow = null)
    {
        _text = text;
        IsCheckable = isCheckable;
        _shouldShowSubscription = shouldShow?.Subscribe(show => IsVisible = show);
    }

    public List<IDelegatedMenuItem> Children { get; } = new();

    public ICommand Command
    {
        get => _command;
        set => this.RaiseAndSetIfChanged(ref _command, value);
    }

    public bool HasChildren => Children.Count > 0;

    /// <summary>
    /// A child counts as enabled when it is shown and its command (if any) can execute with the child's tag.
    /// </summary>
    public bool HasEnabledChildren => Children.Any(c => c.IsVisible && (c.Command == null || c.Command.CanExecute(c.Tag)));

    public bool IsCheckable { get; }

    public bool IsChecked
    {
        get => _isChecked;
        set => this.RaiseAndSetIfChanged(ref _isChecked, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        private set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public object Parent
    {
        get => _parent;
        set => this.RaiseAndSetIfChanged(ref _parent, value);
    }

    public object Tag
    {
        get => _tag;
        set => this.RaiseAndSetIfChanged(ref _tag, value);
    }

    public string Text
    {
        get => _text;
        set => this.RaiseAndSetIfChanged(ref _text, value);
    }

    public void DeSelectAllChildren()
    {
        foreach (var child in Children)
            child.IsSelected = false;
    }

    public void SelectAllChildren()
    {
        foreach (var child in Children)
            child.IsSelected = true;
    }

    public override string ToString() => Text;

    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;
        _shouldShowSubscription?.Dispose();
        foreach (var child in Children)
            child.Dispose();
    }
}
