/*
 * Keeps two filter expressions in step, with a delay before edits are applied: a non-null
 * UIFilterExpression is copied into DataSourceFilterExpression only when a DispatcherTimer ticks,
 * while a null one is copied at once. A change made directly to DataSourceFilterExpression is
 * copied back into UIFilterExpression, so both properties end on the same value. The lazily built
 * ClearFilterCommand is enabled while DataSourceFilterExpression is non-null, and a change to
 * either expression re-raises its CanExecuteChanged. Loaded and Unloaded refresh the licensing
 * visual states, and Loaded also queues a license check on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Data;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.Controls
{
  [TemplateVisualState( GroupName = "LicensingStates", Name = "Licensed" )]
  [TemplateVisualState( GroupName = "LicensingStates", Name = "NotLicensed" )]
  public class FilterControl : Control
  {
    /// <summary>
    /// Delay between a non-null UIFilterExpression edit and its copy into
    /// DataSourceFilterExpression; the default is 700 ms.
    /// </summary>
    public static readonly DependencyProperty ApplyFilterIntervalProperty = DependencyProperty.Register( "ApplyFilterInterval", typeof( TimeSpan ), typeof( FilterControl ), new PropertyMetadata( TimeSpan.FromMilliseconds( 700d ), OnApplyFilterIntervalChanged ) );
    public static readonly DependencyProperty ClearFilterButtonVisibilityProperty = DependencyProperty.Register( "ClearFilterButtonVisibility", typeof( Visibility ), typeof( FilterControl ), new PropertyMetadata( Visibility.Visible ) );
    /// <summary>
    /// The expression being edited; it reaches DataSourceFilterExpression after the timer delay, or
    /// at once when it is null.
    /// </summary>
    public static readonly DependencyProperty UIFilterExpressionProperty = DependencyProperty.Register( "UIFilterExpression", typeof( FilterExpressionBase ), typeof( FilterControl ), new PropertyMetadata( null, OnUIFilterExpressionChanged ) );
    /// <summary>
    /// The applied expression; any change to it is written back into UIFilterExpression.
    /// </summary>
    public static readonly DependencyProperty DataSourceFilterExpressionProperty = DependencyProperty.Register( "DataSourceFilterExpression", typeof( FilterExpressionBase ), typeof( FilterControl ), new PropertyMetadata( null, OnDataSourceFilterExpressionChanged ) );

    private Command m_clearFilterCommand;

    private bool m_isLicensed = true;
    /// <summary>
    /// Latest UIFilterExpression value waiting for the timer; the tick applies it and then resets
    /// it to null.
    /// </summary>
    private FilterExpressionBase m_lastFilterExpressionBase;
    private DispatcherTimer m_dispatcherTimer;

    public FilterControl()
    {
      this.DefaultStyleKey = typeof( FilterControl );

      this.Loaded += new RoutedEventHandler( OnLoaded );
      this.Unloaded += new RoutedEventHandler( OnUnloaded );

      // One timer per control, reused for every edit; its Tick handler stops it, so each Start
      // gives a single tick.
      m_dispatcherTimer = new DispatcherTimer();
      m_dispatcherTimer.Tick += new EventHandler( OnApplyDataSourceFilterExpressionTimerTick );
      // Takes the property's current value (the 700 ms default for a new control); later changes
      // reach the timer through OnApplyFilterIntervalChanged.
      m_dispatcherTimer.Interval = this.ApplyFilterInterval;
    }

    #region ApplyFilterInterval Dependency Property

    public TimeSpan ApplyFilterInterval
    {
      get
      {
        return ( TimeSpan )this.GetValue( ApplyFilterIntervalProperty );
      }
      set
      {
        this.SetValue( ApplyFilterIntervalProperty, value );
      }
    }

    private static void OnApplyFilterIntervalChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      FilterControl filterControl = sender as FilterControl;
      if( filterControl == null )
        return;

      // Guards against a change arriving while the timer field is still null, before the
      // constructor has created it.
      if( filterControl.m_dispatcherTimer == null )
        return;

      filterControl.m_dispatcherTimer.Interval = ( TimeSpan )e.NewValue;
    }

    #endregion

    #region ClearFilterButtonVisibility Dependency Property

    public Visibility ClearFilterButtonVisibility
    {
      get
      {
        return ( Visibility )this.GetValue( ClearFilterButtonVisibilityProperty );
      }
      set
      {
        this.SetValue( ClearFilterButtonVisibilityProperty, value );
      }
    }

    #endregion

    #region ClearFilterCommand Property

    public ICommand ClearFilterCommand
    {
      get
      {
        // Built on first access, so the change handlers raise CanExecuteChanged only once a
        // consumer has read this property.
        if( m_clearFilterCommand == null )
        {
          m_clearFilterCommand = new Command(
              new Action<object>( this.ClearFilterExcecute ),
              new Func<object, bool>( this.ClearFilterCanExecute ) );
        }

        return m_clearFilterCommand;
      }
    }

    protected virtual bool ClearFilterCanExecute( object parameter )
    {
      return this.DataSourceFilterExpression != null;
    }

    protected virtual void ClearFilterExcecute( object parameter )
    {
      // Clearing the data source first also writes null into UIFilterExpression through
      // OnDataSourceFilterExpressionChanged; the next line covers a UI value that differs from it.
      this.DataSourceFilterExpression = null;
      this.UIFilterExpression = null;
    }

    #endregion

    #region UIFilterExpression Dependency Property

    public FilterExpressionBase UIFilterExpression
    {
      get
      {
        return ( FilterExpressionBase )this.GetValue( UIFilterExpressionProperty );
      }
      set
      {
        this.SetValue( UIFilterExpressionProperty, value );
      }
    }

    private static void OnUIFilterExpressionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      FilterControl filterControl = sender as FilterControl;
      if( filterControl == null )
        return;

      filterControl.OnUIFilterExpressionChanged( e.OldValue as FilterExpressionBase, e.NewValue as FilterExpressionBase );
    }

    #endregion

    #region DataSourceFilterExpression Dependency Property

    public FilterExpressionBase DataSourceFilterExpression
    {
      get
      {
        return ( FilterExpressionBase )this.GetValue( DataSourceFilterExpressionProperty );
      }
      set
      {
        this.SetValue( DataSourceFilterExpressionProperty, value );
      }
    }

    private static void OnDataSourceFilterExpressionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      FilterControl filterControl = sender as FilterControl;
      if( filterControl == null )
        return;

      filterControl.OnDataSourceFilterExpressionChanged( e.OldValue as FilterExpressionBase, e.NewValue as FilterExpressionBase );
    }

    #endregion

    #region PROTECTED METHODS
    protected void ChangeVisualState()
    {
      this.ChangeVisualState( true );
    }

    /// <summary>
    /// Licensing states are set first, then the overridable hook adds any states a derived class
    /// defines.
    /// </summary>
    protected void ChangeVisualState( bool useTransitions )
    {
      this.UpdateLicensingStates( useTransitions );
      this.ChangeVisualStateCore( useTransitions );
    }

    protected internal virtual void ChangeVisualStateCore( bool useTransitions )
    {
    }
    #endregion

    #region PRIVATE METHODS
    protected virtual void OnUIFilterExpressionChanged( FilterExpressionBase oldValue, FilterExpressionBase newValue )
    {
      // Stored for the timer tick, so after several quick edits the tick applies only the latest
      // value.
      this.m_lastFilterExpressionBase = newValue;

      // Clearing is not delayed: null goes straight to DataSourceFilterExpression, and any later
      // tick finds the same null and changes nothing.
      if( newValue == null )
      {
        OnApplyDataSourceFilterExpressionFromUIFilterExpressionBase( m_lastFilterExpressionBase );
      }
      else
      {
        m_dispatcherTimer.Start();
      }

      if( m_clearFilterCommand != null )
      {
        m_clearFilterCommand.RaiseCanExecuteChanged();
      }
    }

    protected virtual void OnDataSourceFilterExpressionChanged( FilterExpressionBase oldValue, FilterExpressionBase newValue )
    {
      // Mirrors an outside change into the UI. If the UI value changes, this starts the timer, and
      // the tick then finds the two values equal and sets nothing.
      this.UIFilterExpression = this.DataSourceFilterExpression;
      if( m_clearFilterCommand != null )
      {
        m_clearFilterCommand.RaiseCanExecuteChanged();
      }
    }

    protected virtual void OnApplyDataSourceFilterExpressionFromUIFilterExpressionBase( FilterExpressionBase filterExpressionBase )
    {
      // Reference comparison; skipping an equal value avoids a needless write and the change
      // callback it would raise.
      if( DataSourceFilterExpression != filterExpressionBase )
      {
        DataSourceFilterExpression = filterExpressionBase;
      }
    }

    private void OnApplyDataSourceFilterExpressionTimerTick( object sender, EventArgs e )
    {
      // Applies the pending value, then stops the timer so it fires only once per Start.
      this.OnApplyDataSourceFilterExpressionFromUIFilterExpressionBase( this.m_lastFilterExpressionBase );
      m_dispatcherTimer.Stop();

      m_lastFilterExpressionBase = null;
    }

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
    #endregion

    private void OnUnloaded( object sender, RoutedEventArgs e )
    {
      this.ChangeVisualState( false );
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      // The license check is queued to run later on the dispatcher, after the states have been
      // applied without transitions.
      this.Dispatcher.BeginInvoke( new Action( LicenseChecker.CheckLicense ) );
      this.ChangeVisualState( false );
    }
  }
}
