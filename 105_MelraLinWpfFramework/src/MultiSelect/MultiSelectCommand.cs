using System;
using System.Windows.Input;

namespace MelraLin.WpfFramework.MultiSelect;

/// <summary>
/// Command that passes the binding parameter through untyped; a missing canExecute means the
/// command is always enabled.
/// </summary>
public class MultiSelectCommand(Action<object> execute, Func<object, bool>? canExecute = null)
    : ICommand
{
    /// <summary>
    /// Fails at construction rather than on the first Execute when no action is given.
    /// </summary>
    private readonly Action<object> _execute =
        execute ?? throw new ArgumentNullException("execute");

    /// <summary>
    /// Determines whether the command can execute in its current state.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command.
    /// If the command does not require data to be passed, this object can be set to null.
    /// </param>
    /// <returns>true if this command can be executed; otherwise, false.</returns>
    public bool CanExecute(object parameter)
    {
        // With no predicate this returns true for any parameter, null included.
        return canExecute?.Invoke(parameter) ?? true;
    }

    /// <summary>
    /// Defines the method to be called when the command is invoked.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command.
    /// If the command does not require data to be passed, this object can be set to null.
    /// </param>
    public void Execute(object parameter)
    {
        _execute(parameter);
    }

    /// <summary>
    /// Adapts parameterless delegates so callers that ignore the parameter need not take one; a
    /// null canExecute stays null and keeps the always-enabled default.
    /// </summary>
    public MultiSelectCommand(Action execute, Func<bool>? canExecute = null)
        : this(_ => execute(),
            canExecute == null ? null : _ => canExecute()) // Wrap the parameterless funcs
    {
    }

    /// <summary>
    ///     Occurs when changes occur that affect whether or not the command should execute.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        // Relies on WPF's global requery, so CanExecute is re-evaluated on input and focus changes
        // with no explicit raise; handlers are held by CommandManager, not by this instance.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}

/// <summary>
/// Typed variant: a parameter that is not a T, null included when T is a reference type, disables
/// the command and makes Execute do nothing.
/// </summary>
public class MultiSelectCommand<T>(Action<T> execute, Func<T, bool>? canExecute = null) : ICommand
{
    private readonly Action<T> _execute = execute ?? throw new ArgumentNullException("execute");

    /// <summary>
    ///     Occurs when changes occur that affect whether or not the command should execute.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Determines whether the command can execute in its current state.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command.
    /// If the command does not require data to be passed, this object can be set to null.
    /// </param>
    /// <returns>true if this command can be executed; otherwise, false.</returns>
    public bool CanExecute(object parameter)
    {
        // The pattern match rejects null, so a null parameter reaches neither delegate.
        if (parameter is T tParameter)
            return canExecute?.Invoke(tParameter) ?? true;

        return false;
    }

    /// <summary>
    /// Defines the method to be called when the command is invoked.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command.
    /// If the command does not require data to be passed, this object can be set to null.
    /// </param>
    public void Execute(object parameter)
    {
        if (parameter is T tParameter) _execute(tParameter);
    }
}
