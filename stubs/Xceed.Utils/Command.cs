// Stand-in for Xceed.Utils (Xceed's shared utility library): the delegate command the controls expose.
using System;
using System.Windows.Input;

namespace Xceed.Wpf.Utils
{
  /// <summary>
  /// A command that runs an action, enabled while its predicate holds (always, without one).
  /// </summary>
  public class Command : ICommand
  {
    private readonly Action<object> m_execute;
    private readonly Func<object, bool> m_canExecute;

    public Command( Action<object> execute, Func<object, bool> canExecute )
    {
      if( execute == null )
        throw new ArgumentNullException( "execute" );

      m_execute = execute;
      m_canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute( object parameter )
    {
      return ( m_canExecute == null ) || m_canExecute( parameter );
    }

    public void Execute( object parameter )
    {
      m_execute( parameter );
    }

    public void RaiseCanExecuteChanged()
    {
      EventHandler handler = this.CanExecuteChanged;
      if( handler != null )
        handler( this, EventArgs.Empty );
    }
  }
}
