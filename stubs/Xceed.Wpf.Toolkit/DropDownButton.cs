// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): a plain button that opens a popup holding
// its DropDownContent (with the button's data context) below itself; clicking it toggles IsOpen, and Opened/Closed are raised as IsOpen changes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
  public class DropDownButton : ContentControl
  {
    public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
      "DropDownContent", typeof( object ), typeof( DropDownButton ), new PropertyMetadata( null, ( d, e ) => ( ( DropDownButton )d )._popupHost.Content = e.NewValue ) );

    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
      "IsOpen", typeof( bool ), typeof( DropDownButton ), new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ( d, e ) => ( ( DropDownButton )d ).OnIsOpenChanged( ( bool )e.NewValue ) ) );

    public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent(
      "Opened", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( DropDownButton ) );

    public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
      "Closed", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( DropDownButton ) );

    private readonly Popup _popup;
    private readonly ContentPresenter _popupHost = new ContentPresenter();

    public DropDownButton()
    {
      _popup = new Popup { Child = _popupHost, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
      _popup.Closed += ( s, e ) => IsOpen = false;
      // The popup is not in this control's tree, so its content gets the button's data context from here.
      _popupHost.SetBinding( DataContextProperty, new System.Windows.Data.Binding( nameof( DataContext ) ) { Source = this } );
    }

    public object DropDownContent
    {
      get { return GetValue( DropDownContentProperty ); }
      set { SetValue( DropDownContentProperty, value ); }
    }

    public bool IsOpen
    {
      get { return ( bool )GetValue( IsOpenProperty ); }
      set { SetValue( IsOpenProperty, value ); }
    }

    public event RoutedEventHandler Opened
    {
      add { AddHandler( OpenedEvent, value ); }
      remove { RemoveHandler( OpenedEvent, value ); }
    }

    public event RoutedEventHandler Closed
    {
      add { AddHandler( ClosedEvent, value ); }
      remove { RemoveHandler( ClosedEvent, value ); }
    }

    /// <summary>
    /// A release of the left button anywhere over the control toggles IsOpen. Xceed's
    /// DropDownButton is also an ICommandSource, with Command, CommandParameter and CommandTarget.
    /// This stub has none of these, so a click runs no command.
    /// </summary>
    protected override void OnMouseLeftButtonUp( System.Windows.Input.MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonUp( e );
      IsOpen = !IsOpen;
      e.Handled = true;
    }

    private void OnIsOpenChanged( bool isOpen )
    {
      _popup.IsOpen = isOpen;
      RaiseEvent( new RoutedEventArgs( isOpen ? OpenedEvent : ClosedEvent, this ) );
    }
  }
}
