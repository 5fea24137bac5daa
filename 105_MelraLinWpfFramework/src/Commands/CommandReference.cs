/*
 * Wraps another ICommand held in a bindable Command property. CanExecute and Execute forward to
 * that inner command. When Command is replaced, the change callback moves the CanExecuteChanged
 * subscription from the old command to the new one, and each inner event is raised again with this
 * reference as the sender.
 */
using System.Windows;
using System.Windows.Input;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Commands;

public class CommandReference : Freezable, ICommand
{
    public static readonly DependencyProperty
        CommandProperty = For<CommandReference>.Register( v => v.Command, null, OnCommandChanged );

    public CommandReference() { }

    public ICommand? Command
    {
        get => ( ICommand? )GetValue( CommandProperty );
        set => SetValue( CommandProperty, value );
    }

    /// <summary>
    /// With no inner command set, CanExecute reports false.
    /// </summary>
    public bool CanExecute( object? parameter ) => Command != null && Command.CanExecute( parameter );
    public void Execute( object? parameter ) => Command!.Execute( parameter );

    public event EventHandler? CanExecuteChanged;

    private void OnInnerCanExecuteChanged( object? sender, EventArgs e ) => CanExecuteChanged?.Invoke( this, e );

    private static void OnCommandChanged( CommandReference d, DependencyPropertyChangedEventArgs<ICommand> e )
    {
        // Unsubscribing keeps a replaced command from raising events through this reference.
        if( e.OldValue is not null )
        {
            e.OldValue.CanExecuteChanged -= d.OnInnerCanExecuteChanged;
        }

        if( e.NewValue is not null )
        {
            e.NewValue.CanExecuteChanged += d.OnInnerCanExecuteChanged;
        }
    }

    protected override Freezable CreateInstanceCore() => throw new NotSupportedException();
}
