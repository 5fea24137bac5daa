/*
 * A clickable entry that raises Click and runs its Command when the left button is pressed and
 * released over it. Pressing captures the mouse and sets a private pressed flag. Moving while
 * captured keeps that flag true only while the pointer stays inside the element's bounds.
 * Releasing clears the flag and fires the click only if the flag was still set. Visual states
 * follow enable, press, hover and focus, with Disabled taking priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Controls
{
  [TemplateVisualState( GroupName = "CommonStates", Name = "Disabled" )]
  [TemplateVisualState( GroupName = "CommonStates", Name = "Normal" )]
  [TemplateVisualState( GroupName = "CommonStates", Name = "MouseOver" )]
  [TemplateVisualState( GroupName = "CommonStates", Name = "Pressed" )]
  [TemplateVisualState( GroupName = "FocusStates", Name = "Unfocused" )]
  [TemplateVisualState( GroupName = "FocusStates", Name = "Focused" )]
  public class DataNavigationItem : Control
  {
    /// <summary>
    /// DataNavigationControl binds this to its NavigateToKeyCommand when it prepares the item.
    /// </summary>
    public static readonly DependencyProperty CommandProperty
      = DependencyProperty.Register( "Command", typeof( ICommand ), typeof( DataNavigationItem ), new PropertyMetadata( null ) );

    /// <summary>
    /// Bound by DataNavigationControl to the item's DataContext, which is the key the item stands
    /// for.
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty
      = DependencyProperty.Register( "CommandParameter", typeof( object ), typeof( DataNavigationItem ), new PropertyMetadata( null ) );

    /// <summary>
    /// Defined here because Control has no ContentTemplate; DataNavigationControl sets or clears it
    /// from its configuration.
    /// </summary>
    public static readonly DependencyProperty ContentTemplateProperty
      = DependencyProperty.Register( "ContentTemplate", typeof( DataTemplate ), typeof( DataNavigationItem ), new PropertyMetadata( null ) );

    /// <summary>
    /// True while a press that began on this item is still inside its bounds; it decides whether
    /// releasing the button counts as a click.
    /// </summary>
    private bool m_isPressed = false;

    public DataNavigationItem()
    {
      this.DefaultStyleKey = typeof( DataNavigationItem );

      this.Loaded += new RoutedEventHandler( this.OnLoaded );
      this.Unloaded += new RoutedEventHandler( this.OnUnloaded );
      this.IsEnabledChanged += new DependencyPropertyChangedEventHandler( this.OnIsEnabledChanged );
    }

    /// <summary>
    /// Raised before the command runs, with the arguments of the button-up event.
    /// </summary>
    public event MouseButtonEventHandler Click;

    public ICommand Command
    {
      get
      {
        return ( ICommand )this.GetValue( CommandProperty );
      }
      set
      {
        this.SetValue( CommandProperty, value );
      }
    }

    public object CommandParameter
    {
      get
      {
        return this.GetValue( CommandParameterProperty );
      }
      set
      {
        this.SetValue( CommandParameterProperty, value );
      }
    }

    public DataTemplate ContentTemplate
    {
      get
      {
        return ( DataTemplate )this.GetValue( ContentTemplateProperty );
      }
      set
      {
        this.SetValue( ContentTemplateProperty, value );
      }
    }

    private bool IsPressed
    {
      get
      {
        return m_isPressed;
      }
      set
      {
        if( m_isPressed != value )
        {
          m_isPressed = value;
        }
      }
    }

    internal void ChangeVisualState()
    {
      this.ChangeVisualState( true );
    }

    /// <summary>
    /// Returns VisualStateManager's result, which is false when the template has no state of that
    /// name; the callers here ignore it.
    /// </summary>
    internal bool GoToState( bool useTransitions, string stateName )
    {
      return VisualStateManager.GoToState( this, stateName, useTransitions );
    }

    protected internal virtual void ChangeVisualState( bool useTransitions )
    {
      this.UpdateCommonStates( useTransitions );
      this.UpdateFocusStates( useTransitions );
    }

    /// <summary>
    /// Click handlers run first, then the command; the command runs even when no handler is
    /// attached.
    /// </summary>
    protected virtual void OnClick( MouseButtonEventArgs e )
    {
      if( this.Click != null )
        this.Click( this, e );
      this.ExecuteCommand();
    }

    /// <summary>
    /// A missing command is skipped, and Execute runs only when CanExecute accepts the same
    /// parameter.
    /// </summary>
    protected virtual void ExecuteCommand()
    {
      ICommand command = this.Command;
      if( command == null )
        return;

      object parameter = this.CommandParameter;

      if( command.CanExecute( parameter ) )
        command.Execute( parameter );
    }

    /// <summary>
    /// Hooks for derived items, called after the visual state has been set without transitions.
    /// </summary>
    protected virtual void OnLoaded()
    {
    }

    protected virtual void OnUnloaded()
    {
    }

    protected virtual void OnIsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
    {
      this.ChangeVisualState();
    }

    protected override void OnGotFocus( RoutedEventArgs e )
    {
      base.OnGotFocus( e );
      this.ChangeVisualState();
    }

    protected override void OnLostFocus( RoutedEventArgs e )
    {
      base.OnLostFocus( e );
      this.ChangeVisualState();
    }

    protected override void OnMouseEnter( MouseEventArgs e )
    {
      base.OnMouseEnter( e );
      this.ChangeVisualState();
    }

    protected override void OnMouseLeave( MouseEventArgs e )
    {
      base.OnMouseLeave( e );
      this.ChangeVisualState();
    }

    protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonDown( e );

      // A press already handled elsewhere is ignored: no capture and no pressed state.
      if( !e.Handled )
      {
        if( this.IsEnabled )
        {
          e.Handled = true;

          // Capture keeps button-up and move events coming here after the pointer leaves the item;
          // IsPressed follows the actual capture result, so a refused capture leaves the item
          // unpressed.
          this.CaptureMouse();
          this.IsPressed = this.IsMouseCaptured;
        }
        else
        {
          this.IsPressed = false;
        }
      }

      // Runs whether or not the press was taken, so a press on a disabled item still shows
      // Disabled.
      this.ChangeVisualState();
    }

    protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonUp( e );

      if( !e.Handled )
      {
        // The flag is read before release because the finally block clears it; clearing it there
        // keeps the item from staying pressed if releasing capture throws.
        Boolean wasPressed = this.IsPressed;

        try
        {
          this.ReleaseMouseCapture();
        }
        finally
        {
          this.IsPressed = false;
        }

        this.ChangeVisualState();

        // Only an enabled item marks the release handled and can click; if the last move before
        // release was outside the bounds, wasPressed is false and no click fires.
        if( this.IsEnabled )
        {
          e.Handled = true;

          if( wasPressed )
          {
            this.OnClick( e );
          }
        }
      }
    }

    protected override void OnMouseMove( MouseEventArgs e )
    {
      base.OnMouseMove( e );

      // Each move while captured re-evaluates the press, so dragging out and back in restores it.
      if( this.IsMouseCaptured && this.IsEnabled )
      {
        this.IsPressed = this.IsValidMousePosition( e.GetPosition( this ) );
      }
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      // Loaded and Unloaded set the state without transitions before the overridable hooks run.
      this.ChangeVisualState( false );
      this.OnLoaded();
    }

    private void OnUnloaded( object sender, RoutedEventArgs e )
    {
      this.ChangeVisualState( false );
      this.OnUnloaded();
    }

    private void UpdateCommonStates( bool useTransitions )
    {
      // Priority order is Disabled, then Pressed, then MouseOver, then Normal.
      if( !this.IsEnabled )
      {
        this.GoToState( useTransitions, "Disabled" );
      }
      else if( this.IsPressed )
      {
        this.GoToState( useTransitions, "Pressed" );
      }
      else if( this.IsMouseOver )
      {
        this.GoToState( useTransitions, "MouseOver" );
      }
      else
      {
        this.GoToState( useTransitions, "Normal" );
      }
    }

    private void UpdateFocusStates( bool useTransitions )
    {
      if( this.IsFocused )
      {
        this.GoToState( useTransitions, "Focused" );
      }
      else
      {
        this.GoToState( useTransitions, "Unfocused" );
      }
    }

    private bool IsValidMousePosition( Point pos )
    {
      // Bounds are inclusive: with ActualWidth 100 and ActualHeight 20, (100, 20) is inside, while
      // (-1, 5) and (100.5, 5) are outside.
      return ( pos.X >= 0 && pos.X <= this.ActualWidth
          && pos.Y >= 0 && pos.Y <= this.ActualHeight );
    }
  }
}
