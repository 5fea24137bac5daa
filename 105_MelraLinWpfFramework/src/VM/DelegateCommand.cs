using System.Windows.Input;

namespace MelraLin.WpfFramework.VM;

/// <summary>
/// ICommand that runs an action; without a canExecute function the command is always enabled.
/// The view asks CanExecute again on RaiseCanExecuteChanged and, as its callers expect (most of
/// them never raise it), on WPF's own requery after input and focus changes.
/// </summary>
public class DelegateCommand : ICommand
{
    private readonly Action<object?> _execute;
    private readonly Func<object?, bool>? _canExecute;

    public DelegateCommand(Action execute) : this(execute, null)
    {
    }

    public DelegateCommand(Action execute, Func<bool>? canExecute)
    {
        ArgumentNullException.ThrowIfNull(execute);
        _execute = _ => execute();
        _canExecute = canExecute == null ? null : _ => canExecute();
    }

    protected DelegateCommand(Action<object?> execute, Func<object?, bool>? canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    private EventHandler? _canExecuteChanged;

    public event EventHandler? CanExecuteChanged
    {
        add
        {
            _canExecuteChanged += value;
            if (_canExecute != null)
                CommandManager.RequerySuggested += value;
        }
        remove
        {
            _canExecuteChanged -= value;
            if (_canExecute != null)
                CommandManager.RequerySuggested -= value;
        }
    }

    public bool CanExecute(object? parameter) => _canExecute == null || _canExecute(parameter);

    /// <summary>
    /// Runs the action only while CanExecute is true.
    /// </summary>
    public void Execute(object? parameter)
    {
        if (CanExecute(parameter))
            _execute(parameter);
    }

    public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// DelegateCommand whose action takes the command parameter as a <typeparamref name="T"/>.
/// </summary>
public class DelegateCommand<T> : DelegateCommand
{
    public DelegateCommand(Action<T> execute) : this(execute, null)
    {
    }

    public DelegateCommand(Action<T> execute, Func<T, bool>? canExecute)
        : base(p => execute((T)p!), canExecute == null ? null : p => canExecute((T)p!))
    {
        ArgumentNullException.ThrowIfNull(execute);
    }
}
