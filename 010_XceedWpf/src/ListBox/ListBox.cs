using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Xceed.Wpf.Data;
using Xceed.Wpf.DragDrop;
using Xceed.Wpf.ListBox.Utils;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// A WPF ListBox whose items can also be laid out by the panels of this assembly. With the
  /// standard ListBox template it behaves as the WPF ListBox. A template whose items presenter is
  /// this assembly's ItemsPresenter lays the items out with a PanelBase: the items then come from
  /// a data source over ItemsSource (or Items when unbound), grouped by GroupDescriptions, shown in
  /// containers made by the active view's or ContainerConfigurations' configurations, and selected
  /// as ranges (SelectedRanges).
  /// </summary>
  public class ListBox : System.Windows.Controls.ListBox, IWeakEventListener
  {
    #region ParentListBox Attached Property

    /// <summary>
    /// Inherited by every element under a ListBox, so its panel and containers find it. A panel
    /// that receives it becomes the ListBox's Panel.
    /// </summary>
    public static readonly DependencyProperty ParentListBoxProperty = DependencyProperty.RegisterAttached(
      "ParentListBox",
      typeof( ListBox ),
      typeof( ListBox ),
      new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback( ListBox.OnParentListBoxChanged ) ) );

    public static ListBox GetParentListBox( DependencyObject obj )
    {
      return ( ListBox )obj.GetValue( ListBox.ParentListBoxProperty );
    }

    public static void SetParentListBox( DependencyObject obj, ListBox value )
    {
      obj.SetValue( ListBox.ParentListBoxProperty, value );
    }

    private static void OnParentListBoxChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PanelBase panel = sender as PanelBase;
      if( panel == null )
        return;

      ListBox oldListBox = e.OldValue as ListBox;
      if( ( oldListBox != null ) && ( oldListBox.Panel == panel ) )
        oldListBox.Panel = null;

      ListBox newListBox = e.NewValue as ListBox;
      if( newListBox != null )
        newListBox.Panel = panel;

      panel.OnParentListBoxChanged( panel, e );
    }

    #endregion

    #region AnimationSettings Property

    public static readonly DependencyProperty AnimationSettingsProperty = DependencyProperty.Register(
      "AnimationSettings",
      typeof( ListBoxAnimationSettings ),
      typeof( ListBox ),
      new PropertyMetadata( null ) );

    public ListBoxAnimationSettings AnimationSettings
    {
      get { return ( ListBoxAnimationSettings )this.GetValue( ListBox.AnimationSettingsProperty ); }
      set { this.SetValue( ListBox.AnimationSettingsProperty, value ); }
    }

    #endregion

    #region ContainerConfigurations Property

    public static readonly DependencyProperty ContainerConfigurationsProperty = DependencyProperty.Register(
      "ContainerConfigurations",
      typeof( ContainerConfigurations ),
      typeof( ListBox ),
      new PropertyMetadata( null, new PropertyChangedCallback( ListBox.OnContainerConfigurationsChanged ) ) );

    public ContainerConfigurations ContainerConfigurations
    {
      get { return ( ContainerConfigurations )this.GetValue( ListBox.ContainerConfigurationsProperty ); }
      set { this.SetValue( ListBox.ContainerConfigurationsProperty, value ); }
    }

    private static void OnContainerConfigurationsChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ListBox listBox = ( ListBox )sender;

      ContainerConfigurations oldValue = e.OldValue as ContainerConfigurations;
      if( oldValue != null )
        ContainerConfigurationsInvalidatedManager.RemoveListener( oldValue, listBox );

      ContainerConfigurations newValue = e.NewValue as ContainerConfigurations;
      if( newValue != null )
        ContainerConfigurationsInvalidatedManager.AddListener( newValue, listBox );

      listBox.OnContainerConfigurationsInvalidated();
    }

    #endregion

    #region AllowDrag Property

    public static readonly DependencyProperty AllowDragProperty = DependencyProperty.Register(
      "AllowDrag",
      typeof( bool ),
      typeof( ListBox ),
      new PropertyMetadata( false ) );

    public bool AllowDrag
    {
      get { return ( bool )this.GetValue( ListBox.AllowDragProperty ); }
      set { this.SetValue( ListBox.AllowDragProperty, value ); }
    }

    #endregion

    #region IsLocked Property

    public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
      "IsLocked",
      typeof( bool ),
      typeof( ListBox ),
      new PropertyMetadata( false ) );

    /// <summary>
    /// While true, requests to scroll are ignored.
    /// </summary>
    public bool IsLocked
    {
      get { return ( bool )this.GetValue( ListBox.IsLockedProperty ); }
      set { this.SetValue( ListBox.IsLockedProperty, value ); }
    }

    #endregion

    #region ItemScrollingBehavior Property

    public static readonly DependencyProperty ItemScrollingBehaviorProperty = DependencyProperty.Register(
      "ItemScrollingBehavior",
      typeof( ItemScrollingBehavior ),
      typeof( ListBox ),
      new PropertyMetadata( ItemScrollingBehavior.Immediate ) );

    public ItemScrollingBehavior ItemScrollingBehavior
    {
      get { return ( ItemScrollingBehavior )this.GetValue( ListBox.ItemScrollingBehaviorProperty ); }
      set { this.SetValue( ListBox.ItemScrollingBehaviorProperty, value ); }
    }

    #endregion

    #region ItemsPanel Property

    public static new readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register(
      "ItemsPanel",
      typeof( ItemsPanelTemplate ),
      typeof( ListBox ),
      new PropertyMetadata( null ) );

    /// <summary>
    /// The panel that this assembly's ItemsPresenter creates; its root must derive from PanelBase.
    /// None: the ItemsPresenter's default panel.
    /// </summary>
    public new ItemsPanelTemplate ItemsPanel
    {
      get { return ( ItemsPanelTemplate )this.GetValue( ListBox.ItemsPanelProperty ); }
      set { this.SetValue( ListBox.ItemsPanelProperty, value ); }
    }

    #endregion

    static ListBox()
    {
      System.Windows.Controls.ListBox.SelectionModeProperty.OverrideMetadata(
        typeof( ListBox ),
        new FrameworkPropertyMetadata( new PropertyChangedCallback( ListBox.OnSelectionModeChanged ) ) );
    }

    public ListBox()
    {
      m_selectionManager = new SelectionManager( this );
      m_selectionManager.SelectionChanged += this.OnSelectionManagerSelectionChanged;
      m_selectionManager.UpdateSelectionProperties += this.OnSelectionManagerUpdateSelectionProperties;
      m_selectionManager.SelectionMode = this.SelectionMode;

      m_selectedItemsWrapper = new SelectedItemsWrapper( this );
      m_selectedItemsWrapper.CollectionChanged += this.OnSelectedItemsWrapperCollectionChanged;

      m_groupDescriptions.CollectionChanged += this.OnGroupDescriptionsChanged;

      this.SetValue( ListBox.ParentListBoxProperty, this );
      this.SetCurrentValue( ListBox.AnimationSettingsProperty, new ListBoxAnimationSettings() );
      this.SetCurrentValue( ListBox.ContainerConfigurationsProperty, new ContainerConfigurations() );
    }

    public event EventHandler<PrepareDragEventArgs> PrepareDrag;

    /// <summary>
    /// The panel laying out the items; none with the standard ListBox template.
    /// </summary>
    internal PanelBase Panel
    {
      get
      {
        return m_panel;
      }
      private set
      {
        if( m_panel == value )
          return;

        // The enumerator feeds one panel only.
        this.ClearDataSourceEnumeratorWrapper();
        m_panel = value;
      }
    }

    /// <summary>
    /// The groups of the items, outermost first.
    /// </summary>
    public ObservableCollection<GroupDescription> GroupDescriptions
    {
      get
      {
        return m_groupDescriptions;
      }
    }

    /// <summary>
    /// The selection, as ranges of items in the order they were made.
    /// </summary>
    public IList<SelectionRange> SelectedRanges
    {
      get
      {
        return m_selectedRanges;
      }
    }

    /// <summary>
    /// The item last focused or selected by navigation.
    /// </summary>
    internal DataPath CurrentDataPath
    {
      get;
      set;
    }

    /// <summary>
    /// True when the items come from Items rather than ItemsSource.
    /// </summary>
    internal bool IsUnbound
    {
      get
      {
        return ( this.ItemsSource == null );
      }
    }

    internal bool IsAsyncDataSource
    {
      get
      {
        DataSourceWrapper dataSourceWrapper = this.DataSourceWrapper;

        return ( dataSourceWrapper != null ) && ( dataSourceWrapper.Provider != null ) && dataSourceWrapper.Provider.IsAsynchronous;
      }
    }

    /// <summary>
    /// The data source over ItemsSource, or over Items when unbound; made on first use and again
    /// after ItemsSource changes.
    /// </summary>
    internal DataSourceWrapper DataSourceWrapper
    {
      get
      {
        if( m_dataSourceWrapper == null )
        {
          object source = this.ItemsSource ?? this.Items;
          DataSourceProvider provider = new DataSourceProviderFactory().Create( DataSourceWrapper.ConvertIfNeeded( source ) );

          m_dataSourceWrapper = new DataSourceWrapper( this.Dispatcher, provider );

          foreach( GroupDescription groupDescription in m_groupDescriptions )
          {
            m_dataSourceWrapper.GroupDescriptions.Add( groupDescription );
          }
        }

        return m_dataSourceWrapper;
      }
    }

    /// <summary>
    /// The panel's enumerator over the data source; made on first use, with the panel listening
    /// to its data changes.
    /// </summary>
    internal DataSourceEnumeratorWrapper DataSourceEnumeratorWrapper
    {
      get
      {
        if( m_dataSourceEnumeratorWrapper == null )
        {
          m_dataSourceEnumeratorWrapper = this.DataSourceWrapper.GetSyncDataEnumerator();

          PanelBase panel = this.Panel;
          if( panel != null )
          {
            m_enumeratorPanel = panel;
            m_dataSourceEnumeratorWrapper.DataChanged += panel.OnDataEnumerator_DataChanged;
            panel.InitializeDataSourceEnumerator( m_dataSourceEnumeratorWrapper );
          }
        }

        return m_dataSourceEnumeratorWrapper;
      }
    }

    internal void ClearDataSourceEnumeratorWrapper()
    {
      if( m_dataSourceEnumeratorWrapper == null )
        return;

      if( m_enumeratorPanel != null )
        m_dataSourceEnumeratorWrapper.DataChanged -= m_enumeratorPanel.OnDataEnumerator_DataChanged;

      m_enumeratorPanel = null;
      m_dataSourceEnumeratorWrapper = null;
    }

    /// <summary>
    /// The configuration of the containers of one type: the active view's when it has one, else
    /// ContainerConfigurations' (or the default). Kept until ClearContainerConfigurationCache.
    /// </summary>
    internal ListBoxContainerConfigurationBase GetContainerFactory( ConfigurationType configurationType )
    {
      ListBoxContainerConfigurationBase configuration;
      if( m_containerConfigurationCache.TryGetValue( configurationType, out configuration ) )
        return configuration;

      View activeView = MultiViewPanel.GetActiveView( this );
      if( activeView != null )
        configuration = activeView.GetContainerConfigurationCore( configurationType );

      if( configuration == null )
      {
        ContainerConfigurations containerConfigurations = this.ContainerConfigurations ?? new ContainerConfigurations();
        configuration = containerConfigurations.GetContainerConfiguration( configurationType );
      }

      m_containerConfigurationCache[ configurationType ] = configuration;

      return configuration;
    }

    internal void ClearContainerConfigurationCache()
    {
      m_containerConfigurationCache.Clear();
    }

    /// <summary>
    /// Clears the configuration cache once the current layout work is done (several containers
    /// applying their template ask for one clear).
    /// </summary>
    internal void DeferClearContainerConfigurationCache()
    {
      if( m_isClearContainerConfigurationCachePending )
        return;

      m_isClearContainerConfigurationCachePending = true;
      this.Dispatcher.BeginInvoke( DispatcherPriority.Loaded, new Action( () =>
      {
        m_isClearContainerConfigurationCachePending = false;
        this.ClearContainerConfigurationCache();
      } ) );
    }

    /// <summary>
    /// Shows the item in the container: its configuration's style and template, its data, and
    /// whether it is selected.
    /// </summary>
    internal void PrepareContainerForItem( ListBoxContainer container, DataPath dataPath )
    {
      ConfigurationType configurationType = ( container is ListBoxGroupHeader ) ? ConfigurationType.GroupHeader : ConfigurationType.Item;
      ListBoxContainerConfigurationBase configuration = this.GetContainerFactory( configurationType );

      container.DataPath = dataPath;

      if( configuration != null )
        configuration.PrepareContainerForItem( container, dataPath );

      if( dataPath != null )
        container.SetDataContextFromDataPath( dataPath );

      this.UpdateContainerSelection( container );
    }

    internal void ClearContainerForItem( ListBoxContainer container )
    {
      container.DataPath = null;
      container.SelectionRange = null;
      container.SetIsSelectedInternal( false );
      container.ClearValue( FrameworkElement.DataContextProperty );
      container.ClearValue( System.Windows.Controls.ContentControl.ContentProperty );
    }

    internal void UpdateSelection( ListBoxContainer container, SelectionAction action )
    {
      m_selectionManager.UpdateSelectionHelper( container, action );
    }

    /// <summary>
    /// Changes made to SelectedRanges in the returned scope are notified once, when it ends.
    /// </summary>
    internal IDisposable DeferUpdateSelection()
    {
      return new DeferUpdateSelectionDisposable( this );
    }

    internal void OnListBoxContainerIsSelectedChanged( ListBoxContainer container )
    {
      // A container selected or unselected from outside the selection ranges (a style or a
      // binding) becomes a change of the selection.
      DataPath dataPath = container.DataPath;
      if( ( dataPath == null ) || m_selectionManager.IsUpdatingSelection || ( m_deferUpdateSelectionCount > 0 ) )
        return;

      SelectionRange range = SelectionHelper.FindSelectionRangeForPath( this.DataSourceWrapper.DataHelper, dataPath, m_selectedRanges );
      bool isInSelection = ( range != null ) && ( range.SelectionType == SelectionType.Selection );

      if( isInSelection != container.IsSelected )
        m_selectionManager.UpdateSelectionHelper( container, SelectionAction.CodeBehind );
    }

    /// <summary>
    /// Lets the PrepareDrag handlers cancel the drag of one of the containers.
    /// </summary>
    internal void OnDragStarting( DragDropCancelEventArgs e )
    {
      PrepareDragEventArgs args = new PrepareDragEventArgs( e.DragDropContext );

      EventHandler<PrepareDragEventArgs> handler = this.PrepareDrag;
      if( handler != null )
        handler( this, args );

      e.Cancel = args.Cancel;
    }

    internal void NavigateToNextGroup( object groupDataContext )
    {
      this.NavigateToGroup( groupDataContext, GroupTarget.Next );
    }

    internal void NavigateToPreviousGroup( object groupDataContext )
    {
      this.NavigateToGroup( groupDataContext, GroupTarget.Previous );
    }

    /// <summary>
    /// Lays the items out again from scratch.
    /// </summary>
    internal void Refresh()
    {
      PanelBase panel = this.Panel;
      if( panel != null )
        panel.ResetPanel();
    }

    /// <summary>
    /// With this assembly's panel the item is brought into view by the panel; otherwise as in the
    /// WPF ListBox.
    /// </summary>
    public new void ScrollIntoView( object item )
    {
      PanelBase panel = this.Panel;
      if( panel != null )
      {
        panel.BringItemIntoView( item );
      }
      else
      {
        base.ScrollIntoView( item );
      }
    }

    protected override void OnItemsSourceChanged( System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue )
    {
      base.OnItemsSourceChanged( oldValue, newValue );

      // The data source, its enumerator and the selection belong to the old items.
      m_selectedRanges.Clear();
      this.CurrentDataPath = null;
      this.ClearDataSourceEnumeratorWrapper();
      m_dataSourceWrapper = null;

      this.Refresh();
    }

    bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      if( managerType == typeof( ContainerConfigurationsInvalidatedManager ) )
      {
        this.OnContainerConfigurationsInvalidated();
        return true;
      }

      return false;
    }

    private void OnContainerConfigurationsInvalidated()
    {
      this.ClearContainerConfigurationCache();

      PanelBase panel = this.Panel;
      if( panel != null )
        panel.Refresh();
    }

    private static void OnSelectionModeChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ListBox listBox = ( ListBox )sender;

      if( listBox.m_selectionManager != null )
        listBox.m_selectionManager.SelectionMode = ( System.Windows.Controls.SelectionMode )e.NewValue;
    }

    private void OnGroupDescriptionsChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      if( m_dataSourceWrapper != null )
      {
        ObservableCollection<GroupDescription> groupDescriptions = m_dataSourceWrapper.GroupDescriptions;
        groupDescriptions.Clear();

        foreach( GroupDescription groupDescription in m_groupDescriptions )
        {
          groupDescriptions.Add( groupDescription );
        }
      }

      this.Refresh();
    }

    private void OnSelectionManagerUpdateSelectionProperties( object sender, EventArgs e )
    {
      PanelBase panel = this.Panel;
      if( panel != null )
        panel.UpdateSelectionPropertiesOnContainers();
    }

    private void OnSelectionManagerSelectionChanged( object sender, EventArgs e )
    {
      m_selectedItemsWrapper.UpdateSelectedItems();
    }

    /// <summary>
    /// The WPF selection follows the range selection: SelectedItem is its first item.
    /// </summary>
    private void OnSelectedItemsWrapperCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      object firstSelectedItem = ( m_selectedItemsWrapper.Count > 0 ) ? m_selectedItemsWrapper[ 0 ] : null;

      if( !object.Equals( this.SelectedItem, firstSelectedItem ) )
        this.SetCurrentValue( System.Windows.Controls.Primitives.Selector.SelectedItemProperty, firstSelectedItem );
    }

    private void NavigateToGroup( object groupDataContext, GroupTarget groupTarget )
    {
      GroupDataContext context = groupDataContext as GroupDataContext;
      PanelBase panel = this.Panel;

      if( ( context == null ) || ( context.DataPath == null ) || ( panel == null ) )
        return;

      panel.JumpToPath( context.DataPath, null, groupTarget, false );
    }

    private void UpdateContainerSelection( ListBoxContainer container )
    {
      DataPath dataPath = container.DataPath;
      SelectionRange range = null;

      if( ( dataPath != null ) && dataPath.LastChild.IsLoaded && container.IsSelectable )
        range = SelectionHelper.FindSelectionRangeForPath( this.DataSourceWrapper.DataHelper, dataPath, m_selectedRanges );

      container.SelectionRange = range;
      container.SetIsSelectedInternal( ( range != null ) && ( range.SelectionType == SelectionType.Selection ) );
    }

    private sealed class DeferUpdateSelectionDisposable : IDisposable
    {
      private ListBox m_listBox;

      internal DeferUpdateSelectionDisposable( ListBox listBox )
      {
        m_listBox = listBox;
        m_listBox.m_deferUpdateSelectionCount++;
      }

      public void Dispose()
      {
        if( m_listBox == null )
          return;

        m_listBox.m_deferUpdateSelectionCount--;

        if( m_listBox.m_deferUpdateSelectionCount == 0 )
          m_listBox.m_selectionManager.NotifySelectionChanged();

        m_listBox = null;
      }
    }

    private readonly SelectionManager m_selectionManager;
    private readonly SelectedItemsWrapper m_selectedItemsWrapper;
    private readonly ObservableCollection<GroupDescription> m_groupDescriptions = new ObservableCollection<GroupDescription>();
    private readonly ObservableCollection<SelectionRange> m_selectedRanges = new ObservableCollection<SelectionRange>();
    private readonly Dictionary<ConfigurationType, ListBoxContainerConfigurationBase> m_containerConfigurationCache = new Dictionary<ConfigurationType, ListBoxContainerConfigurationBase>();
    private PanelBase m_panel;
    private PanelBase m_enumeratorPanel;
    private DataSourceWrapper m_dataSourceWrapper;
    private DataSourceEnumeratorWrapper m_dataSourceEnumeratorWrapper;
    private bool m_isClearContainerConfigurationCachePending;
    private int m_deferUpdateSelectionCount;
  }
}
