namespace TelnoRen.Applications.LogSender
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// ICommand that forwards to delegates; a null canExecute means the command is always enabled.
    /// </summary>
    public class RelayCommandCopy : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommandCopy(Action<object> execute) : this(execute, null) { }
        
        /// <summary>
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommandCopy(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejects a null action here instead of failing at the first Execute.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Bound to CommandManager.RequerySuggested, so WPF re-queries CanExecute on input and
        /// focus changes instead of the command raising it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
