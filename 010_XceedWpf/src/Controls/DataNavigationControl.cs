/*
 * Shows the navigation keys of an IDataNavigationHost as clickable DataNavigationItem entries.
 * Assigning DataNavigationHost copies the host's keys into Keys and its NavigateToKeyCommand into
 * this control's own property. The Keys change callback then hands the list to ItemsSource. Each
 * generated container binds its Command to the control's command and its CommandParameter to the
 * key itself, and takes its style and template from the host's configuration. Visual states are
 * refreshed on enable, focus and mouse changes, with the licensing group set before the common and
 * focus groups.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.Compatibility;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core.UIAutomation;

namespace Xceed.Wpf.Controls
{
  [TemplateVisualState( GroupName = "CommonStates", Name = "Disabled" )]
  [TemplateVisualState( GroupName = "CommonStates", Name = "Normal" )]
  [TemplateVisualState( GroupName = "CommonStates", Name = "MouseOver" )]
  [TemplateVisualState( GroupName = "FocusStates", Name = "Unfocused" )]
  [TemplateVisualState( GroupName = "FocusStates", Name = "Focused" )]
  [TemplateVisualState( GroupName = "LicensingStates", Name = "Licensed" )]
  [TemplateVisualState( GroupName = "LicensingStates", Name = "NotLicensed" )]
  public class DataNavigationControl : ItemsControl
  {
    #region Private Members

    /// <summary>
    /// Attached property for storing a DataNavigationConfiguration on any element; the containers
    /// prepared here take theirs from DataNavigationHost.Configuration, not from this property.
    /// </summary>
    public static readonly DependencyProperty DataNavigationConfigurationProperty
      = DependencyProperty.RegisterAttached( "DataNavigationConfiguration", typeof( DataNavigationConfiguration ), typeof( DataNavigationControl ), new PropertyMetadata( null ) );

    public static readonly DependencyProperty OrientationProperty
      = DependencyProperty.Register( "Orientation", typeof( Orientation ), typeof( DataNavigationControl ), new PropertyMetadata( Orientation.Vertical ) );

    /// <summary>
    /// Start of the data flow: its change callback derives Keys and NavigateToKeyCommand from the
    /// host, so those two normally follow the host rather than being set on their own.
    /// </summary>
    public static readonly DependencyProperty DataNavigationHostProperty
      = DependencyProperty.Register( "DataNavigationHost", typeof( IDataNavigationHost ), typeof( DataNavigationControl ), new PropertyMetadata( null, OnDataNavigationHostChanged ) );

    public static readonly DependencyProperty NavigateToKeyCommandProperty
      = DependencyProperty.Register( "NavigateToKeyCommand", typeof( ICommand ), typeof( DataNavigationControl ), new PropertyMetadata( null ) );

    /// <summary>
    /// Selects between the Licensed and NotLicensed states in UpdateLicensingStates; it starts out
    /// true.
    /// </summary>
    private bool m_isLicensed = true;

    /// <summary>
    /// Registered with OnGroupsChanged, so every new Keys list becomes the ItemsSource; the setter
    /// is private, which leaves the host callback as the way to change it.
    /// </summary>
    public static readonly DependencyProperty KeysProperty
      = DependencyProperty.Register( "Keys", typeof( IList ), typeof( DataNavigationControl ), new PropertyMetadata( null, OnGroupsChanged ) );

    #endregion

    #region Constructors

    public DataNavigationControl()
    {
      // Standard mode makes the panel create containers for realized items instead of recycling
      // them, so each container is prepared from a new DataNavigationItem.
      VirtualizingPanel.SetVirtualizationMode( this, VirtualizationMode.Standard );

      this.DefaultStyleKey = typeof( DataNavigationControl );

      // The list itself is not a tab stop, so Tab moves between the items instead of stopping on
      // the control.
      this.IsTabStop = false;

      this.Loaded += new RoutedEventHandler( OnLoaded );
      this.Unloaded += new RoutedEventHandler( OnUnloaded );
      this.IsEnabledChanged += new DependencyPropertyChangedEventHandler( this.OnIsEnabledChanged );
    }

    #endregion

    #region Methods

    public static DataNavigationConfiguration GetDataNavigationConfiguration( DependencyObject obj )
    {
      return ( DataNavigationConfiguration )obj.GetValue( DataNavigationConfigurationProperty );
    }

    public static void SetDataNavigationConfiguration( DependencyObject obj, DataNavigationConfiguration value )
    {
      obj.SetValue( DataNavigationConfigurationProperty, value );
    }

    #endregion

    #region Properties

    public Orientation Orientation
    {
      get
      {
        return ( Orientation )this.GetValue( OrientationProperty );
      }
      set
      {
        this.SetValue( OrientationProperty, value );
      }
    }

    public IDataNavigationHost DataNavigationHost
    {
      get
      {
        return ( IDataNavigationHost )this.GetValue( DataNavigationHostProperty );
      }
      set
      {
        this.SetValue( DataNavigationHostProperty, value );
      }
    }

    private static void OnDataNavigationHostChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      DataNavigationControl control = sender as DataNavigationControl;
      if( control == null )
        return;

      IDataNavigationHost host = e.NewValue as IDataNavigationHost;
      if( host != null )
      {
        // Keys are read once, when the host is assigned; GetKeys is called only if the host has a
        // Configuration, otherwise Keys becomes null and the item list empties.
        control.Keys = host.Configuration != null ? host.Configuration.GetKeys() : null;
        // The command is copied at assignment time, not bound, so it keeps the value the host had
        // when it was assigned.
        control.NavigateToKeyCommand = host.NavigateToKeyCommand;
      }
      else
      {
        // Clearing Keys also sets ItemsSource to null through OnGroupsChanged, removing every
        // item.
        control.Keys = null;
        control.NavigateToKeyCommand = null;
      }
    }

    public ICommand NavigateToKeyCommand
    {
      get
      {
        return ( ICommand )this.GetValue( NavigateToKeyCommandProperty );
      }
      set
      {
        this.SetValue( NavigateToKeyCommandProperty, value );
      }
    }

    public IList Keys
    {
      get
      {
        return ( IList )this.GetValue( KeysProperty );
      }
      private set
      {
        this.SetValue( KeysProperty, value );
      }
    }

    private static void OnGroupsChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      DataNavigationControl control = sender as DataNavigationControl;
      if( control == null )
        return;

      // A null Keys value clears ItemsSource, so the control then shows no items.
      control.ItemsSource = e.NewValue as IList;
    }

    protected void ChangeVisualState()
    {
      this.ChangeVisualState( true );
    }

    /// <summary>
    /// The licensing state is set first, then the common and focus groups through the overridable
    /// core.
    /// </summary>
    protected void ChangeVisualState( bool useTransitions )
    {
      this.UpdateLicensingStates( useTransitions );
      this.ChangeVisualStateCore( useTransitions );
    }

    /// <summary>
    /// Overridable hook for derived controls; OnLoaded and OnUnloaded call it directly without
    /// transitions, which skips the licensing group.
    /// </summary>
    protected internal virtual void ChangeVisualStateCore( bool useTransitions )
    {
      this.UpdateCommonStates( useTransitions );
      this.UpdateFocusStates( useTransitions );
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      // Every item is wrapped in a DataNavigationItem, which PrepareContainerForItemOverride
      // relies on when it casts the container.
      return new DataNavigationItem();
    }

    protected override void PrepareContainerForItemOverride( DependencyObject element, object item )
    {
      base.PrepareContainerForItemOverride( element, item );

      DataNavigationItem itm = element as DataNavigationItem;

      // Binds the item's Command to this control's NavigateToKeyCommand, so replacing the command
      // on the control reaches every realized item.
      Binding navigateToKeyCommandBinding = new Binding();
      navigateToKeyCommandBinding.Source = this;
      navigateToKeyCommandBinding.Mode = BindingMode.OneWay;
      navigateToKeyCommandBinding.Path = new PropertyPath( "NavigateToKeyCommand" );

      // With no Source and no Path, this binding resolves to the item's DataContext, which is set
      // to the key just below, so the key becomes the command parameter.
      Binding commandParameterBinding = new Binding();
      commandParameterBinding.Mode = BindingMode.OneWay;

      // DataContext is set to the key explicitly, so the parameter binding has a value and the
      // item's template binds to the key.
      itm.DataContext = item;

      itm.SetBinding( DataNavigationItem.CommandProperty, navigateToKeyCommandBinding );
      itm.SetBinding( DataNavigationItem.CommandParameterProperty, commandParameterBinding );

      // Style and template are read from the host's configuration when each container is prepared;
      // with no host or no configuration both stay null.
      DataNavigationConfiguration configuration = this.DataNavigationHost != null ? this.DataNavigationHost.Configuration : null;

      Style containerStyle = null;
      DataTemplate template = null;
      if( configuration != null )
      {
        containerStyle = configuration.ItemContainerStyle;
        template = configuration.ItemTemplate;
      }

      // Clearing rather than assigning null removes any local value, so the implicit or default
      // style found through DefaultStyleKey applies.
      if( containerStyle == null )
      {
        itm.ClearValue( DataNavigationItem.StyleProperty );
      }
      else
      {
        itm.Style = containerStyle;
      }

      // Same rule for the template: no configured template means no local value on
      // ContentTemplate.
      if( template == null )
      {
        itm.ClearValue( DataNavigationItem.ContentTemplateProperty );
      }
      else
      {
        itm.ContentTemplate = template;
      }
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

    protected override AutomationPeer OnCreateAutomationPeer()
    {
      // Uses the toolkit's own ItemsControlAutomationPeer, qualified in full to tell it apart from
      // the WPF class of the same name.
      return new Xceed.Wpf.Toolkit.Core.UIAutomation.ItemsControlAutomationPeer( this );
    }

    #endregion

    #region Event Handlers

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      // The license check is queued on the dispatcher, so it runs later rather than inside this
      // handler; the visual state is then set without transitions, so the template appears
      // directly in its current state.
      this.Dispatcher.BeginInvoke( new Action( LicenseChecker.CheckLicense ) );
      this.ChangeVisualStateCore( false );
    }

    private void OnUnloaded( object sender, RoutedEventArgs e )
    {
      // Resets the common and focus states without animation when the control leaves the tree.
      this.ChangeVisualStateCore( false );
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Chooses the LicensingStates group from m_isLicensed; reached only through ChangeVisualState,
    /// not from the load handlers.
    /// </summary>
    private void UpdateLicensingStates( bool useTransitions )
    {
      if( m_isLicensed )
      {
        VisualStateManager.GoToState( this, "Licensed", useTransitions );
      }
      else
      {
        VisualStateManager.GoToState( this, "NotLicensed", useTransitions );
      }
    }

    /// <summary>
    /// Disabled takes priority over MouseOver, so a disabled control under the pointer shows
    /// Disabled.
    /// </summary>
    private void UpdateCommonStates( bool useTransitions )
    {
      if( !this.IsEnabled )
      {
        VisualStateManager.GoToState( this, "Disabled", useTransitions );
      }
      else if( this.IsMouseOver )
      {
        VisualStateManager.GoToState( this, "MouseOver", useTransitions );
      }
      else
      {
        VisualStateManager.GoToState( this, "Normal", useTransitions );
      }
    }

    /// <summary>
    /// IsFocused is true only when the control itself has focus; focus moving to an item still
    /// raises OnGotFocus here, but the state remains Unfocused.
    /// </summary>
    private void UpdateFocusStates( bool useTransitions )
    {
      if( this.IsFocused )
      {
        VisualStateManager.GoToState( this, "Focused", useTransitions );
      }
      else
      {
        VisualStateManager.GoToState( this, "Unfocused", useTransitions );
      }
    }

    #endregion
  }
}
