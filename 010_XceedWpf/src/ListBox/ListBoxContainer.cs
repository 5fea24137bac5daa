/*
 * Hosts one list box item as a templated WPF control: it positions the item with its own render
 * transform, sizes it against maximums set from outside, and shows its state through visual state
 * groups. The owning list box and its panel set DataPath, Configuration, the maximum sizes and the
 * absolute offset, rotation, scale and opacity. They attach animations, advance them with
 * UpdateAnimations, then call UpdateLayoutTransform to push base values plus animation deltas into
 * the Translation, Scale and Rotation transforms built in the constructor. Size changes go through
 * MaximumWidth/MaximumHeight and UpdateSize, which re-arranges only when the computed size differs
 * from the last arranged one; BeginSizeUpdateDeferring/EndSizeUpdateDeferring can batch them.
 * Mouse, keyboard, wheel and focus input is forwarded to the parent list box and panel for
 * selection, scrolling and drag preparation, and selection comes back through
 * SetIsSelectedInternal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Data;
using Xceed.Wpf.DragDrop;
using System.Windows.Media.Animation;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Each group below is driven by one Update...States method. A template may omit
  /// SelectedUnfocused, because UpdateSelectionStates falls back to Selected when
  /// VisualStateManager.GoToState returns false.
  /// </summary>
  [TemplateVisualStateAttribute( GroupName = "CommonStates", Name = "Disabled" )]
  [TemplateVisualStateAttribute( GroupName = "CommonStates", Name = "Normal" )]
  [TemplateVisualStateAttribute( GroupName = "CommonStates", Name = "MouseOver" )]
  [TemplateVisualStateAttribute( GroupName = "SelectionStates", Name = "Unselected" )]
  [TemplateVisualStateAttribute( GroupName = "SelectionStates", Name = "Selected" )]
  [TemplateVisualStateAttribute( GroupName = "SelectionStates", Name = "SelectedUnfocused" )]
  [TemplateVisualStateAttribute( GroupName = "FocusStates", Name = "Unfocused" )]
  [TemplateVisualStateAttribute( GroupName = "FocusStates", Name = "Focused" )]
  [TemplateVisualStateAttribute( GroupName = "LoadingStates", Name = "Loaded" )]
  [TemplateVisualStateAttribute( GroupName = "LoadingStates", Name = "Loading" )]
  [TemplateVisualStateAttribute( GroupName = "LayoutModeStates", Name = "Vertical" )]
  [TemplateVisualStateAttribute( GroupName = "LayoutModeStates", Name = "Horizontal" )]
  [TemplateVisualStateAttribute( GroupName = "LayoutModeStates", Name = "Floating" )]
  public class ListBoxContainer : Control, IProvideDraggedContentPresenter
  {
    public static readonly DependencyProperty ContentProperty
      = DependencyProperty.Register( "Content", typeof( object ), typeof( ListBoxContainer ), new PropertyMetadata( null ) );

    public static readonly DependencyProperty ContentTemplateProperty
      = DependencyProperty.Register( "ContentTemplate", typeof( DataTemplate ), typeof( ListBoxContainer ), new PropertyMetadata( null ) );

    /// <summary>
    /// The change callback validates and propagates every change, but the public IsSelected setter
    /// never writes this value. Only SetIsSelectedInternal stores it.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
      "IsSelected", typeof( bool ), typeof( ListBoxContainer ), new PropertyMetadata( false, OnIsSelectedChanged ) );

    /// <summary>
    /// Rotation, Translation and Scale are created once in the constructor and added to
    /// TransformationGroup. UpdateLayoutTransform then mutates those same instances instead of
    /// replacing them.
    /// </summary>
    internal static readonly DependencyProperty RotationProperty
      = DependencyProperty.Register( "Rotation", typeof( RotateTransform ), typeof( ListBoxContainer ), new PropertyMetadata( null ) );

    internal static readonly DependencyProperty TranslationProperty
      = DependencyProperty.Register( "Translation", typeof( TranslateTransform ), typeof( ListBoxContainer ), new PropertyMetadata( null ) );

    internal static readonly DependencyProperty ScaleProperty
      = DependencyProperty.Register( "Scale", typeof( ScaleTransform ), typeof( ListBoxContainer ), new PropertyMetadata( null ) );

    /// <summary>
    /// Every change is mirrored into Panel.ZIndex by OnZOrderChanged, so the panel's drawing order
    /// follows ZOrder.
    /// </summary>
    internal static readonly DependencyProperty ZOrderProperty = DependencyProperty.Register( "ZOrder",
      typeof( int ), typeof( ListBoxContainer ), new PropertyMetadata( 0, OnZOrderChanged ) );

    /// <summary>
    /// Attached so it can be set on any element. Its default, ContainerLayoutMode.Default, is shown
    /// as the Floating state by UpdateLayoutModeStates.
    /// </summary>
    public static readonly DependencyProperty LayoutModeProperty
      = DependencyProperty.RegisterAttached( "LayoutMode", typeof( ContainerLayoutMode ), typeof( ListBoxContainer ), new PropertyMetadata( ContainerLayoutMode.Default, OnLayoutModeChanged ) );

    /// <summary>
    /// Builds the visual used while dragging: it takes the container's transform, keeps rotation
    /// and scale, and drops translation so the presenter's position comes only from Canvas offsets.
    /// The offset is where this container's origin lands in the panel's coordinates, including its
    /// render transform, and the presenter is placed at its negation; for example, an origin mapped
    /// to (40, 120) gives Left -40 and Top -120.
    /// </summary>
    ContentPresenter IProvideDraggedContentPresenter.CreateDraggedContentPresenter()
    {
      ContentPresenter contentPresenter = this.CreateDraggedContentPresenter();
      Transform cloneTransform = TransformHelper.CreateTransformClone( this.RenderTransform );
      // Translations are zeroed on the transform returned by TransformHelper.CreateTransformClone,
      // not on this.RenderTransform, which still drives the container's on-screen position.
      this.CancelTranslateComponentsOfTransform( cloneTransform );
      contentPresenter.RenderTransform = cloneTransform;
      var parentListBox = this.ParentListBox;
      // A container with no parent list box cannot be measured against the panel, so a drag from
      // it is rejected with an exception.
      if( parentListBox == null )
        throw new ListBoxInternalException( "A recycled container was used as drag source." );

      var offset = this.TransformToVisual( parentListBox.Panel ).Transform( new Point( 0, 0 ) );
      Canvas.SetLeft( contentPresenter, -offset.X );
      Canvas.SetTop( contentPresenter, -offset.Y );

      return contentPresenter;
    }

    /// <summary>
    /// Walks nested TransformGroups depth-first and sets X and Y to zero on every
    /// TranslateTransform found. Rotate, scale and other transforms are left untouched, with their
    /// centers unchanged.
    /// </summary>
    private void CancelTranslateComponentsOfTransform( Transform transform )
    {
      if( transform is TransformGroup )
      {
        foreach( Transform child in ( transform as TransformGroup ).Children )
        {
          this.CancelTranslateComponentsOfTransform( child );
        }
      }
      else if( transform is TranslateTransform )
      {
        ( transform as TranslateTransform ).X = 0;
        ( transform as TranslateTransform ).Y = 0;
      }
    }

    void IProvideDraggedContentPresenter.PrepareDraggedContentPresenter( ContentPresenter contentPresenter )
    {
      this.PrepareDraggedContentPresenter( contentPresenter );
    }

    void IProvideDraggedContentPresenter.ClearDraggedContentPresenter( ContentPresenter contentPresenter )
    {
      this.ClearDraggedContentPresenter( contentPresenter );
    }


    /// <summary>
    /// Child order in the group matters: the translation applies first, then scale and rotation,
    /// whose centers UpdateLayoutTransform places at the translated position. IsDirty starts true
    /// so a new container is treated as needing preparation.
    /// </summary>
    protected ListBoxContainer()
    {
      this.DefaultStyleKey = typeof( ListBoxContainer );

      this.Translation = new TranslateTransform();
      this.Rotation = new RotateTransform();
      this.Scale = new ScaleTransform();

      this.TransformationGroup.Children.Add( this.Translation );
      this.TransformationGroup.Children.Add( this.Scale );
      this.TransformationGroup.Children.Add( this.Rotation );

      this.RenderTransform = this.TransformationGroup;
      this.IsDirty = true;

      this.Loaded += this.OnLoaded;
      this.Unloaded += this.OnUnloaded;
      this.IsEnabledChanged += this.OnIsEnabledChanged;
    }

    public object Content
    {
      get
      {
        return this.GetValue( ListBoxContainer.ContentProperty );
      }
      set
      {
        this.SetValue( ListBoxContainer.ContentProperty, value );
      }
    }

    public DataTemplate ContentTemplate
    {
      get
      {
        return ( DataTemplate )this.GetValue( ListBoxContainer.ContentTemplateProperty );
      }
      set
      {
        this.SetValue( ListBoxContainer.ContentTemplateProperty, value );
      }
    }

    /// <summary>
    /// Setting a different path also resyncs IsDataPathLoaded from the path's last child, which can
    /// move the Loading/Loaded state. Assigning the same path again does nothing, so the flag is
    /// not refreshed then.
    /// </summary>
    internal DataPath DataPath
    {
      get
      {
        return m_dataPath;
      }
      set
      {
        if( m_dataPath != value )
        {
          m_dataPath = value;

          if( m_dataPath != null )
          {
            this.IsDataPathLoaded = m_dataPath.LastChild.IsLoaded;
          }
          else
          {
            this.IsDataPathLoaded = false;
          }
        }
      }
    }

    /// <summary>
    /// Fed by FocusChanged. Only a real change triggers a Focused/Unfocused transition.
    /// </summary>
    internal bool IsVisuallyFocused
    {
      get
      {
        return m_isVisuallyFocused;
      }
      set
      {
        if( m_isVisuallyFocused != value )
        {
          m_isVisuallyFocused = value;
          this.UpdateFocusStates( true );
        }
      }
    }

    /// <summary>
    /// A change switches between the Loaded and Loading visual states with transitions.
    /// GetCalculatedCanDrag also requires it to be true before a drag can start.
    /// </summary>
    internal bool IsDataPathLoaded
    {
      get
      {
        return m_isDataPathLoaded;
      }
      set
      {
        if( m_isDataPathLoaded != value )
        {
          m_isDataPathLoaded = value;
          this.UpdateLoadingStates( true );
        }
      }
    }

    /// <summary>
    /// Overridable. When it returns false, OnIsSelectedChanged throws if the container becomes
    /// selected.
    /// </summary>
    internal virtual bool IsSelectable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The setter only asks the parent list box to apply a CodeBehind selection action. Without a
    /// parent list box, or when the value is unchanged, the assignment is silently ignored.
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return ( bool )this.GetValue( ListBoxContainer.IsSelectedProperty );
      }
      set
      {
        if( this.IsSelected != value )
        {
          ListBox listBox = this.ParentListBox;
          if( listBox != null )
          {
            listBox.UpdateSelection( this, SelectionAction.CodeBehind );
          }
        }
      }
    }

    /// <summary>
    /// Writes the dependency property directly, bypassing the list box request made by the
    /// IsSelected setter. It still raises OnIsSelectedChanged.
    /// </summary>
    internal void SetIsSelectedInternal( bool isSelected )
    {
      this.SetValue( ListBoxContainer.IsSelectedProperty, isSelected );
    }

    private static void OnIsSelectedChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ListBoxContainer container = sender as ListBoxContainer;
      if( container == null )
        return;

      container.OnIsSelectedChanged( ( bool )e.OldValue, ( bool )e.NewValue );
    }

    public ListBox ParentListBox
    {
      get
      {
        return ListBox.GetParentListBox( this );
      }
    }

    internal SelectionRange SelectionRange { get; set; }

    internal RotateTransform Rotation
    {
      get
      {
        return ( RotateTransform )this.GetValue( ListBoxContainer.RotationProperty );
      }
      set
      {
        this.SetValue( ListBoxContainer.RotationProperty, value );
      }
    }

    internal TranslateTransform Translation
    {
      get
      {
        return ( TranslateTransform )this.GetValue( ListBoxContainer.TranslationProperty );
      }
      private set
      {
        this.SetValue( ListBoxContainer.TranslationProperty, value );
      }
    }

    internal ScaleTransform Scale
    {
      get
      {
        return ( ScaleTransform )this.GetValue( ListBoxContainer.ScaleProperty );
      }
      set
      {
        this.SetValue( ListBoxContainer.ScaleProperty, value );
      }
    }

    internal int ZOrder
    {
      get
      {
        return ( int )this.GetValue( ListBoxContainer.ZOrderProperty );
      }
      set
      {
        this.SetValue( ListBoxContainer.ZOrderProperty, value );
      }
    }

    /// <summary>
    /// Copies the new value into Panel.ZIndex on the same element.
    /// </summary>
    private static void OnZOrderChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ListBoxContainer container = sender as ListBoxContainer;
      if( container != null )
        container.SetValue( Panel.ZIndexProperty, e.NewValue );
    }

    /// <summary>
    /// Supplies CachedSize for DesiredElementWidth/Height and the CanDrag flag checked by
    /// GetCalculatedCanDrag. When it is null, desired sizes are 0 and dragging is off.
    /// </summary>
    internal ListBoxContainerConfigurationBase Configuration { get; set; }

    /// <summary>
    /// Base opacity. UpdateLayoutTransform adds any OpacityAnimation delta to it before assigning
    /// Opacity.
    /// </summary>
    internal double AbsoluteOpacity { get; set; }

    /// <summary>
    /// The translation last computed by UpdateLayoutTransform, including any PositionAnimation
    /// delta, as opposed to AbsoluteOffset, which is the target without animation.
    /// </summary>
    internal Point CurrentOffset
    {
      get
      {
        return m_currentPosition;
      }
    }

    /// <summary>
    /// Like AbsoluteRotationAngle and AbsoluteOffset below, this only stores the value; nothing is
    /// redrawn until UpdateLayoutTransform runs.
    /// </summary>
    internal double AbsoluteScaleFactor
    {
      get
      {
        return m_absoluteScaleFactor;
      }
      set
      {
        if( value != m_absoluteScaleFactor )
          m_absoluteScaleFactor = value;
      }
    }

    internal double AbsoluteRotationAngle
    {
      get
      {
        return m_absoluteRotationAngle;
      }
      set
      {
        double oldValue = m_absoluteRotationAngle;
        if( value != oldValue )
          m_absoluteRotationAngle = value;
      }
    }

    internal Point AbsoluteOffset
    {
      get
      {
        return m_absoluteOffset;
      }
      set
      {
        Point oldOffset = m_absoluteOffset;
        if( value != oldOffset )
          m_absoluteOffset = value;
      }
    }

    /// <summary>
    /// The Absolute... sizes ignore any running SizeAnimation, while the Actual... sizes include
    /// its deltas and the animated maximum.
    /// </summary>
    internal double AbsoluteElementHeight
    {
      get
      {
        return this.ComputeElementHeight( false );
      }
    }

    internal double ActualElementHeight
    {
      get
      {
        return this.ComputeElementHeight( true );
      }
    }

    internal double AbsoluteElementWidth
    {
      get
      {
        return this.ComputeElementWidth( false );
      }
    }

    internal double ActualElementWidth
    {
      get
      {
        return this.ComputeElementWidth( true );
      }
    }

    /// <summary>
    /// The raw maximum as last set, without the SizeAnimation change that the MaximumHeight getter
    /// adds.
    /// </summary>
    internal double AbsoluteMaximumHeight
    {
      get
      {
        return m_maximumHeight;
      }
    }

    internal double AbsoluteMaximumWidth
    {
      get
      {
        return m_maximumWidth;
      }
    }

    /// <summary>
    /// Height from the configuration's cached size, margins included; ComputeElementHeight
    /// subtracts the margins.
    /// </summary>
    internal double DesiredElementHeight
    {
      get
      {
        if( this.Configuration == null )
          return 0;

        return this.Configuration.CachedSize.Height;
      }
    }

    internal double DesiredElementWidth
    {
      get
      {
        if( this.Configuration == null )
          return 0;

        return this.Configuration.CachedSize.Width;
      }
    }

    /// <summary>
    /// The getter adds the SizeAnimation's maximum-height change, e.g. a stored 200 with a change
    /// of -50 reads as 150. The setter stores the raw value and resizes at once unless deferral is
    /// active, in which case EndSizeUpdateDeferring resizes later.
    /// </summary>
    internal double MaximumHeight
    {
      get
      {
        double returnValue = m_maximumHeight;

        var transition = this.GetAnimation( typeof( SizeAnimation ) ) as SizeAnimation;
        if( transition != null )
          returnValue += transition.ActualMaximumHeightChange;

        m_currentMaximumHeight = returnValue;

        return returnValue;
      }
      set
      {
        if( value != m_maximumHeight )
        {
          m_maximumHeight = value;

          if( m_deferSizeUpdateCount == 0 )
            this.UpdateSize();
        }
      }
    }

    /// <summary>
    /// Width counterpart of MaximumHeight: animated in the getter, and the setter resizes
    /// immediately only when no deferral is active.
    /// </summary>
    internal double MaximumWidth
    {
      get
      {
        double returnValue = m_maximumWidth;

        var transition = this.GetAnimation( typeof( SizeAnimation ) ) as SizeAnimation;
        if( transition != null )
          returnValue += transition.ActualMaximumWidthChange;

        m_currentMaximumWidth = returnValue;

        return returnValue;
      }
      set
      {
        if( value != m_maximumWidth )
        {
          m_maximumWidth = value;

          if( m_deferSizeUpdateCount == 0 )
            this.UpdateSize();
        }
      }
    }

    /// <summary>
    /// The size ArrangeOverride gives the template, with transitions included.
    /// </summary>
    private Size InternalArrangeSize
    {
      get
      {
        return new Size( this.ActualElementWidth, this.ActualElementHeight );
      }
    }

    /// <summary>
    /// Reads the live TranslateTransform, so it reflects the last UpdateLayoutTransform call,
    /// animation included.
    /// </summary>
    internal Point ActualComputedPosition
    {
      get
      {
        return new Point( this.Translation.X, this.Translation.Y );
      }
    }

    internal TransformGroup TransformationGroup
    {
      get
      {
        return m_transformationGroup;
      }
    }

    internal bool IsDirty { get; set; }

    private static void OnLayoutModeChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ListBoxContainer container = sender as ListBoxContainer;
      if( container != null )
        container.UpdateLayoutModeStates( true );
    }

    public static ContainerLayoutMode GetLayoutMode( DependencyObject obj )
    {
      return ( ContainerLayoutMode )obj.GetValue( ListBoxContainer.LayoutModeProperty );
    }

    public static void SetLayoutMode( DependencyObject obj, ContainerLayoutMode value )
    {
      obj.SetValue( ListBoxContainer.LayoutModeProperty, value );
    }

    /// <summary>
    /// Chooses the axis that stretches to the maximum in ComputeElementWidth/Height: Vertical
    /// stretches width, Horizontal stretches height, and Floating uses desired sizes on both axes.
    /// Default is rejected so one of these rules always applies.
    /// </summary>
    internal ContainerLayoutMode PositioningLayoutMode
    {
      get
      {
        return m_positioningLayoutMode;
      }
      set
      {
        if( m_positioningLayoutMode != value )
        {
          if( value == ContainerLayoutMode.Default )
            throw new InvalidOperationException( "PositioningLayoutMode should never be set to ContainerLayoutMode.Default." );

          m_positioningLayoutMode = value;
        }
      }
    }

    /// <summary>
    /// The parent list box is told to defer clearing its container configuration cache. States are
    /// then applied without transitions so the new template shows the current state at once.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      var parentListBox = this.ParentListBox;
      if( parentListBox != null )
        parentListBox.DeferClearContainerConfigurationCache();

      this.ChangeVisualState( false );
    }

    /// <summary>
    /// Forwards key presses to the panel, which handles keyboard navigation between containers.
    /// Parent list box and Panel must both exist for this.
    /// </summary>
    protected override void OnKeyDown( KeyEventArgs e )
    {
      base.OnKeyDown( e );

      if( this.ParentListBox != null )
        this.ParentListBox.Panel.ProcessListBoxContainerKeyDown( this, e );
    }

    /// <summary>
    /// The active view's dragged-element configuration takes precedence over the list box's own.
    /// Selected siblings are gathered only when such a configuration exists, so without one the
    /// drag context carries no siblings.
    /// </summary>
    protected virtual DragDropContext CreateDragDropContextCore()
    {
      var listBox = this.ParentListBox;
      View selectedView = null;
      selectedView = MultiViewPanel.GetActiveView( listBox );

      var draggedElementConfiguration = ( selectedView != null ) ? selectedView.DraggedElementConfiguration : listBox.ContainerConfigurations.DraggedElementConfiguration;
      IEnumerable<FrameworkElement> siblingDraggedElements = null;

      if( draggedElementConfiguration != null )
        siblingDraggedElements = this.GetSiblingDraggedElements();

      return new DragDropContext( this, draggedElementConfiguration, siblingDraggedElements );
    }

    /// <summary>
    /// Returns null rather than an empty list when there is no list box, no panel or no qualifying
    /// sibling. Every panel child is cast to ListBoxContainer by the foreach, so any other child
    /// type throws.
    /// </summary>
    protected virtual IEnumerable<FrameworkElement> GetSiblingDraggedElementsCore()
    {
      var listBox = this.ParentListBox;

      if( listBox == null )
        return null;

      var panel = listBox.Panel;
      if( panel == null )
        return null;

      List<FrameworkElement> siblingDraggedElements = null;

      if( panel != null )
      {
        foreach( ListBoxContainer container in panel.Children )
        {
          if( container != this )
          {
            if( container.IsSelected )
            {
              // A sibling joins the drag only if it is selected and passes the same CanDrag rules
              // as this container.
              if( container.GetCalculatedCanDrag() )
              {
                if( siblingDraggedElements == null )
                  siblingDraggedElements = new List<FrameworkElement>();

                siblingDraggedElements.Add( container );
              }
            }
          }
        }
      }
      return siblingDraggedElements;
    }

    internal void OnIsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
    {
      this.UpdateCommonStates( true );
    }

    /// <summary>
    /// Deselecting is always allowed. Selection states update without transitions before the list
    /// box is notified, so the template already shows the new state when the list box reacts.
    /// </summary>
    internal void OnIsSelectedChanged( bool oldValue, bool newValue )
    {
      if( ( !this.IsSelectable ) && ( newValue ) )
        throw new InvalidOperationException( "Can't select a non-selectable container." );

      this.UpdateSelectionStates( false );

      ListBox listBox = this.ParentListBox;
      if( listBox != null )
        listBox.OnListBoxContainerIsSelectedChanged( this );
    }

    /// <summary>
    /// Extension point, called after visual states are refreshed on Loaded.
    /// </summary>
    protected virtual void OnLoaded()
    {
    }

    protected virtual void OnUnloaded()
    {
    }

    /// <summary>
    /// Focus is recomputed with FocusHelper.HasFocus instead of assumed, because these routed
    /// events also reach the container when focus moves between its descendants.
    /// </summary>
    protected override void OnGotFocus( RoutedEventArgs e )
    {
      base.OnGotFocus( e );

      var hasFocus = FocusHelper.HasFocus( this );
      this.FocusChanged( hasFocus );
    }

    protected override void OnLostFocus( RoutedEventArgs e )
    {
      base.OnLostFocus( e );

      var hasFocus = FocusHelper.HasFocus( this );
      this.FocusChanged( hasFocus );
    }

    /// <summary>
    /// Mouse enter and leave only refresh the CommonStates group. UpdateCommonStates reads
    /// IsMouseOver itself.
    /// </summary>
    protected override void OnMouseEnter( MouseEventArgs e )
    {
      base.OnMouseEnter( e );

      this.UpdateCommonStates( true );
    }

    protected override void OnMouseLeave( MouseEventArgs e )
    {
      base.OnMouseLeave( e );

      this.UpdateCommonStates( true );
    }

    /// <summary>
    /// The order is focus, then selection, then panel processing, then drag preparation. Selection
    /// happens only if focus succeeded and the item's data is loaded. The panel always receives the
    /// press, with the third argument true only when no animation is running. The event is marked
    /// handled so ancestors do not process the same press.
    /// </summary>
    protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonDown( e );

      if( e.Handled )
        return;

      var listBox = this.ParentListBox;
      if( listBox == null )
        return;

      e.Handled = true;

      if( this.Focus() )
      {
        var path = this.DataPath;
        if( ( path != null ) && ( path.LastChild != null ) && ( path.LastChild.IsLoaded ) )
        {
          listBox.UpdateSelection( this, SelectionAction.MouseDown );
        }
      }

      listBox.Panel.ProcessListBoxContainerMouseDown( this, e, !this.GetHasRunningTransitionAnimation() );

      if( this.GetCalculatedCanDrag() )
      {
        var dragContext = this.CreateDragDropContext();

        ////
        //// Let the conductor know that the dragging is starting, so that it can cancel it by setting the new DragDropCancelEventArgs.Cancel property. 
        ////
        dragContext.DragStarting += this.OnDragDropContextDragStarting;

        ////
        //// Let the DragDropManager know that the dragging may (or not) happen and that the conductor will be invoked before starting or canceling the dragging.
        ////
        DragDropManager.PrepareDrag( dragContext, e );
      }
    }

    /// <summary>
    /// With no parent list box the drag is cancelled outright; otherwise the list box decides
    /// through its OnDragStarting.
    /// </summary>
    private void OnDragDropContextDragStarting( object sender, DragDropCancelEventArgs e )
    {
      ////
      //// Let the conductor (ListBox) know that the dragging is about to start, so that he can cancel it if needed.
      ////
      var listBox = this.ParentListBox;

      if( listBox != null )
        listBox.OnDragStarting( e );
      else
        e.Cancel = true;
    }

    /// <summary>
    /// A release ends a MouseUp selection step unless this container is the element currently being
    /// dragged, so finishing a drag does not change the selection.
    /// </summary>
    protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonUp( e );

      var listBox = this.ParentListBox;
      if( listBox == null )
        return;

      var dragContext = DragDropManager.CurrentDragDropContext;
      if( ( dragContext == null ) || ( ( dragContext != null ) && ( dragContext.DraggedElement != this ) ) )
      {
        listBox.UpdateSelection( this, SelectionAction.MouseUp );
      }
    }

    /// <summary>
    /// The panel handles the wheel and the event is marked handled before base runs, so it does not
    /// go on to bubble to ancestors.
    /// </summary>
    protected override void OnMouseWheel( MouseWheelEventArgs e )
    {
      var listBox = this.ParentListBox;
      if( listBox != null )
      {
        var panel = listBox.Panel;
        if( panel != null )
        {
          panel.ProcessMouseWheel( e );
          e.Handled = true;
        }
      }

      base.OnMouseWheel( e );
    }

    /// <summary>
    /// The base arrangement with the layout slot runs only when the slot changes, and its result is
    /// cached as the size reported back. The template is then arranged again at the internal
    /// computed size. For example, a 300x40 slot with an internal size of 250x60 arranges the
    /// content at 250x60 but returns 300x40. The fields start as Size.Empty, so the first call
    /// always takes the first branch.
    /// </summary>
    protected override Size ArrangeOverride( Size finalSize )
    {
      if( finalSize != m_originalArrangeFinalSize )
      {
        m_arrangeReturnSize = base.ArrangeOverride( finalSize );
        m_originalArrangeFinalSize = finalSize;
      }

      Size arrangeSize = this.InternalArrangeSize;

      base.ArrangeOverride( arrangeSize );
      m_lastRealArrangeSize = arrangeSize;

      return m_arrangeReturnSize;
    }

    protected virtual ContentPresenter CreateDraggedContentPresenter()
    {
      return new ContentPresenter();
    }

    /// <summary>
    /// The dragged presenter gets this container's list box as its ParentListBox so that content
    /// inside it can resolve the list box. ClearDraggedContentPresenter removes it again.
    /// </summary>
    protected virtual void PrepareDraggedContentPresenter( ContentPresenter contentPresenter )
    {
      ListBox.SetParentListBox( contentPresenter, this.ParentListBox );
    }

    protected virtual void ClearDraggedContentPresenter( ContentPresenter contentPresenter )
    {
      contentPresenter.ClearValue( ListBox.ParentListBoxProperty );
    }

    internal void ChangeVisualState()
    {
      this.ChangeVisualState( true );
    }

    /// <summary>
    /// Refreshes all five state groups. Loaded, Unloaded and OnApplyTemplate call it with false, so
    /// states snap into place without animation.
    /// </summary>
    protected internal virtual void ChangeVisualState( bool useTransitions )
    {
      this.UpdateLayoutModeStates( useTransitions );
      this.UpdateCommonStates( useTransitions );
      this.UpdateSelectionStates( useTransitions );
      this.UpdateFocusStates( useTransitions );
      this.UpdateLoadingStates( useTransitions );
    }

    internal bool GoToState( bool useTransitions, string stateName )
    {
      return VisualStateManager.GoToState( this, stateName, useTransitions );
    }

    /// <summary>
    /// The path becomes both DataContext and Content, so bindings and ContentTemplate see the same
    /// object.
    /// </summary>
    internal virtual void SetDataContextFromDataPath( DataPath dataPath )
    {
      this.DataContext = dataPath;
      this.Content = dataPath;
    }

    /// <summary>
    /// Only flags the container; nothing is re-prepared here.
    /// </summary>
    internal void InvalidatePrepare()
    {
      this.IsDirty = true;
    }

    /// <summary>
    /// Calls nest: each Begin needs a matching End, and only the outermost End triggers UpdateSize.
    /// </summary>
    internal void BeginSizeUpdateDeferring()
    {
      m_deferSizeUpdateCount++;
    }

    internal void EndSizeUpdateDeferring()
    {
      // An End without a matching Begin is ignored, so the count never goes negative.
      if( m_deferSizeUpdateCount == 0 )
        return;

      m_deferSizeUpdateCount--;

      if( m_deferSizeUpdateCount == 0 )
        this.UpdateSize();
    }

    /// <summary>
    /// Height is desired minus vertical margins, except in Horizontal mode, where it stretches to
    /// the maximum. With transitions, the SizeAnimation delta is added and the animated maximum is
    /// used. The result is then at least desired, at most maximum minus margins, and never
    /// negative. Example: desired 50, margins 5+5, delta +20, maximum 200: 40+20 = 60, within 190,
    /// giving 60. Without transitions it would be 40.
    /// </summary>
    private double ComputeElementHeight( bool includeTransitions )
    {
      double returnValue = 0;
      double margin = this.Margin.Top + this.Margin.Bottom;
      double desiredSize = this.DesiredElementHeight - margin;

      if( this.PositioningLayoutMode != ContainerLayoutMode.Horizontal )
      {
        returnValue = desiredSize;
      }
      else
      {
        // Without transitions, Horizontal mode returns the raw maximum minus margins directly,
        // skipping the clamps. With the default Double.MaxValue maximum, subtracting a small
        // margin still yields Double.MaxValue.
        if( !includeTransitions )
          return m_maximumHeight - margin;

        returnValue = m_maximumHeight - margin;
      }

      double maximumValue = m_maximumHeight;

      if( includeTransitions )
      {
        var animation = this.GetAnimation( typeof( SizeAnimation ) ) as SizeAnimation;

        if( ( animation != null ) && ( !double.IsNaN( animation.ActualHeightChange ) ) )
          returnValue += animation.ActualHeightChange;

        maximumValue = this.MaximumHeight;
      }

      returnValue = Math.Max( returnValue, desiredSize );

      if( returnValue > ( maximumValue - margin ) )
        returnValue = ( maximumValue - margin );

      if( returnValue < 0 )
        returnValue = 0;

      return returnValue;
    }

    /// <summary>
    /// Mirror of ComputeElementHeight for the horizontal axis. Here Vertical mode is the one that
    /// stretches to the maximum width.
    /// </summary>
    private double ComputeElementWidth( bool includeTransitions )
    {
      double returnValue = 0;
      double margin = this.Margin.Left + this.Margin.Right;
      double desiredSize = this.DesiredElementWidth - margin;

      if( this.PositioningLayoutMode != ContainerLayoutMode.Vertical )
      {
        returnValue = desiredSize;
      }
      else
      {
        if( !includeTransitions )
          return m_maximumWidth - margin;

        returnValue = m_maximumWidth - margin;
      }

      double maximumValue = m_maximumWidth;

      if( includeTransitions )
      {
        var animation = this.GetAnimation( typeof( SizeAnimation ) ) as SizeAnimation;

        if( ( animation != null ) && ( !double.IsNaN( animation.ActualWidthChange ) ) )
          returnValue += animation.ActualWidthChange;

        maximumValue = this.MaximumWidth;
      }

      returnValue = Math.Max( returnValue, desiredSize );

      if( returnValue > ( maximumValue - margin ) )
        returnValue = ( maximumValue - margin );

      if( returnValue < 0 )
        returnValue = 0;

      return returnValue;
    }

    /// <summary>
    /// At most one animation per concrete type: a new animation replaces any existing one of
    /// exactly the same type.
    /// </summary>
    internal void AddAnimation( IAnimation newAnimation )
    {
      var existingAnimation = this.GetAnimation( newAnimation.GetType() );

      if( existingAnimation != null )
        m_animationList.Remove( existingAnimation );

      m_animationList.Add( newAnimation );
    }

    internal void RemoveAllAnimations()
    {
      m_animationList.Clear();
    }

    /// <summary>
    /// Removes the animation of that type only if it belongs to the given transition, so an
    /// animation a newer transition already replaced survives.
    /// </summary>
    internal void RemoveAnimation( Type animationType, TransitionAnimation transitionAnimation )
    {
      IAnimation currentAnimation = this.GetAnimation( animationType );

      if( ( currentAnimation != null ) && ( currentAnimation.ParentTransition == transitionAnimation ) )
        m_animationList.Remove( currentAnimation );
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass does not satisfy a lookup for its base type.
    /// </summary>
    internal IAnimation GetAnimation( Type animationType )
    {
      foreach( IAnimation anim in m_animationList )
      {
        if( anim.GetType() == animationType )
        {
          return anim;
        }
      }
      return null;
    }

    internal bool IsAnimatedBy( Type animationType )
    {
      return this.GetAnimation( animationType ) != null;
    }

    /// <summary>
    /// Lists the types of the animations owned by the given transition, in list order.
    /// </summary>
    internal List<Type> GetActiveAnimationsType( TransitionAnimation transition )
    {
      List<Type> currentAnimationsType = new List<Type>();

      foreach( IAnimation anim in m_animationList )
      {
        if( anim.ParentTransition == transition )
        {
          currentAnimationsType.Add( anim.GetType() );
        }
      }

      return currentAnimationsType;
    }

    /// <summary>
    /// Advances every attached animation by the elapsed time. Finished animations are not removed
    /// here, and the list must not change while this loop runs.
    /// </summary>
    internal void UpdateAnimations( double elapsedTime )
    {
      foreach( IAnimation anim in m_animationList )
      {
        anim.ComputeAnimationUpdate( elapsedTime );
      }
    }

    /// <summary>
    /// Combines the absolute values with animation deltas and writes them into the transforms.
    /// Rotation, scale and opacity deltas are ignored when NaN. Scale is centered on the translated
    /// origin, and rotation on the element's middle: an offset (100, 50) with size 80x40 gives a
    /// rotation center of (140, 70).
    /// </summary>
    internal void UpdateLayoutTransform()
    {
      double translationX = this.AbsoluteOffset.X;
      double translationY = this.AbsoluteOffset.Y;
      double rotationAngle = this.AbsoluteRotationAngle;
      double scaleFactor = this.AbsoluteScaleFactor;
      double width = this.ActualElementWidth;
      double height = this.ActualElementHeight;
      double opacity = this.AbsoluteOpacity;

      var animation = this.GetAnimation( typeof( PositionAnimation ) ) as PositionAnimation;
      if( animation != null )
      {
        translationX += animation.ActualXChange;
        translationY += animation.ActualYChange;
      }

      var rotationAnimation = this.GetAnimation( typeof( RotateAnimation ) ) as RotateAnimation;
      if( ( rotationAnimation != null ) && ( !double.IsNaN( rotationAnimation.ActualAngleChange ) ) )
      {
        rotationAngle += rotationAnimation.ActualAngleChange;
      }

      var scaleAnimation = this.GetAnimation( typeof( ScaleAnimation ) ) as ScaleAnimation;
      if( ( scaleAnimation != null ) && ( !double.IsNaN( scaleAnimation.ActualScaleChange ) ) )
      {
        scaleFactor += scaleAnimation.ActualScaleChange;
      }

      m_currentPosition.X = translationX;
      m_currentPosition.Y = translationY;

      this.Translation.X = translationX;
      this.Translation.Y = translationY;

      this.Scale.CenterX = translationX;
      this.Scale.CenterY = translationY;
      this.Scale.ScaleX = scaleFactor;
      this.Scale.ScaleY = scaleFactor;

      // An unbounded size, infinite or Double.MaxValue as produced by the default maximums, would
      // give an unusable center, so the previous center is kept.
      if( ( !Double.IsInfinity( width ) ) && ( width != Double.MaxValue ) )
        this.Rotation.CenterX = translationX + width / 2;

      if( ( !Double.IsInfinity( height ) ) && ( height != Double.MaxValue ) )
        this.Rotation.CenterY = translationY + height / 2;

      this.Rotation.Angle = rotationAngle;

      var opacityAnimation = this.GetAnimation( typeof( OpacityAnimation ) ) as OpacityAnimation;
      if( ( opacityAnimation != null ) && ( !double.IsNaN( opacityAnimation.ActualOpacityChange ) ) )
        opacity += opacityAnimation.ActualOpacityChange;

      this.Opacity = opacity;
    }

    /// <summary>
    /// Re-arranges synchronously, through InvalidateArrange and UpdateLayout, only when the
    /// computed size differs from the size last arranged by ArrangeOverride.
    /// </summary>
    internal void UpdateSize()
    {
      Size size = new Size( this.ActualElementWidth, this.ActualElementHeight );
      if( m_lastRealArrangeSize != size )
      {
        this.InvalidateArrange();
        this.UpdateLayout();
      }
    }

    /// <summary>
    /// Drops any per-container override, so RecycleEvenIfFocused reverts to
    /// DefaultRecycleEvenIfFocused.
    /// </summary>
    internal void OnRecycledAndLayoutedOutOfView()
    {
      m_recycleEvenIfFocused = null;
    }

    /// <summary>
    /// A container with any running animation is never recycled. Otherwise it is recycled if
    /// RecycleEvenIfFocused is true, or else only when it does not hold focus.
    /// </summary>
    internal bool GetIsElligibleForRecycling()
    {
      // Animation are not interruptible yet, we need to set this property when we are recycled.
      if( GetHasRunningTransitionAnimation() )
        return false;

      if( this.RecycleEvenIfFocused )
        return true;

      return ! FocusHelper.HasFocus( this );
    }

    /// <summary>
    /// A null backing field means no explicit value, so the overridable default is used.
    /// </summary>
    internal bool RecycleEvenIfFocused
    {
      get
      {
        if( !m_recycleEvenIfFocused.HasValue )
          return this.DefaultRecycleEvenIfFocused;
        else
          return m_recycleEvenIfFocused.Value;
      }
      set
      {
        m_recycleEvenIfFocused = value;
      }
    }

    internal virtual bool DefaultRecycleEvenIfFocused
    {
      get
      {
        return false;
      }
    }

    private DragDropContext CreateDragDropContext()
    {
      return this.CreateDragDropContextCore();
    }

    private IEnumerable<FrameworkElement> GetSiblingDraggedElements()
    {
      return this.GetSiblingDraggedElementsCore();
    }

    /// <summary>
    /// Dragging needs a configuration that allows it, a list box with AllowDrag, loaded data, and
    /// no running animation from a RemovingItemTransitionAnimation.
    /// </summary>
    private bool GetCalculatedCanDrag()
    {
      var currentConfiguration = this.Configuration;

      if( ( currentConfiguration != null ) && ( currentConfiguration.CanDrag ) && ( this.ParentListBox.AllowDrag ) && ( this.IsDataPathLoaded ) && ( !this.GetHasRunningTransitionAnimation<RemovingItemTransitionAnimation>() ) )
      {
        return true;
      }

      return false;
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      this.ChangeVisualState( false );
      this.OnLoaded();
    }

    private void OnUnloaded( object sender, RoutedEventArgs e )
    {
      this.ChangeVisualState( false );
      this.OnUnloaded();
    }

    private void FocusChanged( bool hasFocus )
    {
      this.IsVisuallyFocused = hasFocus;
    }

    /// <summary>
    /// True when the panel's layout manager has a container for the list box's current data path.
    /// That can be any container, not necessarily this one.
    /// </summary>
    private bool IsParentSelectionActive()
    {
      return ( this.ParentListBox != null ) && ( this.ParentListBox.Panel.LayoutManager.GetContainerFromPath( this.ParentListBox.CurrentDataPath ) != null );
    }

    /// <summary>
    /// Disabled takes precedence over MouseOver, which takes precedence over Normal.
    /// </summary>
    private void UpdateCommonStates( bool useTransitions )
    {
      if( !this.IsEnabled )
        this.GoToState( useTransitions, "Disabled" );
      else if( this.IsMouseOver )
        this.GoToState( useTransitions, "MouseOver" );
      else
        this.GoToState( useTransitions, "Normal" );
    }

    /// <summary>
    /// A selected container shows Selected while the list box's current item has a container;
    /// otherwise it tries SelectedUnfocused and falls back to Selected when the template lacks that
    /// state.
    /// </summary>
    private void UpdateSelectionStates( bool useTransitions )
    {
      if( this.IsSelected )
      {
        if( this.IsParentSelectionActive() )
        {
          this.GoToState( useTransitions, "Selected" );
        }
        else
        {
          if( !this.GoToState( useTransitions, "SelectedUnfocused" ) )
            this.GoToState( useTransitions, "Selected" );
        }
      }
      else
      {
        this.GoToState( useTransitions, "Unselected" );
      }
    }

    private void UpdateLoadingStates( bool useTransitions )
    {
      if( this.IsDataPathLoaded )
        this.GoToState( useTransitions, "Loaded" );
      else
        this.GoToState( useTransitions, "Loading" );
    }

    private void UpdateFocusStates( bool useTransitions )
    {
      if( this.IsVisuallyFocused )
        this.GoToState( useTransitions, "Focused" );
      else
        this.GoToState( useTransitions, "Unfocused" );
    }

    /// <summary>
    /// Reads the attached LayoutMode, not PositioningLayoutMode. Default and any unlisted value
    /// both map to Floating.
    /// </summary>
    private void UpdateLayoutModeStates( bool useTransitions )
    {
      switch( ListBoxContainer.GetLayoutMode( this ) )
      {
        case ContainerLayoutMode.Vertical:
          this.GoToState( useTransitions, "Vertical" );
          break;
        case ContainerLayoutMode.Horizontal:
          this.GoToState( useTransitions, "Horizontal" );
          break;
        case ContainerLayoutMode.Floating:
        default:
          this.GoToState( useTransitions, "Floating" );
          break;
      }
    }

    /// <summary>
    /// Any attached animation counts as running, whatever its transition.
    /// </summary>
    private bool GetHasRunningTransitionAnimation()
    {
      return ( m_animationList.Count > 0 );
    }

    /// <summary>
    /// Uses an is test on each animation's parent transition, so subclasses of T also count.
    /// </summary>
    private bool GetHasRunningTransitionAnimation<T>() where T : TransitionAnimation
    {
      foreach( var animation in m_animationList )
      {
        if( animation.ParentTransition is T )
          return true;
      }

      return false;
    }

    internal void InvalidateMeasureRecursively()
    {
      ListBoxContainer.InvalidateMeasureRecursively( this );
    }

    /// <summary>
    /// Depth-first over the visual tree: descendants are invalidated before their parent. Children
    /// that are not FrameworkElements are skipped along with their subtrees.
    /// </summary>
    private static void InvalidateMeasureRecursively( FrameworkElement parent )
    {
      int childrenCount = VisualTreeHelper.GetChildrenCount( parent );

      for( int i = 0; i < childrenCount; i++ )
      {
        var child = VisualTreeHelper.GetChild( parent, i ) as FrameworkElement;
        if( child != null )
        {
          ListBoxContainer.InvalidateMeasureRecursively( child );
        }
      }

      parent.InvalidateMeasure();
    }

    private DataPath m_dataPath;
    // Visual properties
    private bool m_isVisuallyFocused;
    private bool m_isDataPathLoaded;

    /// <summary>
    /// Null means no explicit value, in which case RecycleEvenIfFocused falls back to
    /// DefaultRecycleEvenIfFocused.
    /// </summary>
    private bool? m_recycleEvenIfFocused;

    private Point m_absoluteOffset;
    private double m_absoluteRotationAngle = 0;
    private double m_absoluteScaleFactor = 1;
    private Point m_currentPosition = new Point( 0, 0 );
    /// <summary>
    /// Double.MaxValue stands for no limit, on both this field and the width below.
    /// </summary>
    private double m_maximumHeight = Double.MaxValue;
    private double m_maximumWidth = Double.MaxValue;
    /// <summary>
    /// Nesting depth of BeginSizeUpdateDeferring calls. While above zero, the maximum size setters
    /// skip UpdateSize.
    /// </summary>
    private int m_deferSizeUpdateCount = 0;
    /// <summary>
    /// Last internal size given to the template, which UpdateSize compares against. The next two
    /// fields cache the layout slot and the size ArrangeOverride reports back.
    /// </summary>
    private Size m_lastRealArrangeSize = Size.Empty;
    private Size m_originalArrangeFinalSize = Size.Empty;
    private Size m_arrangeReturnSize = Size.Empty;

    private double m_currentMaximumWidth;
    private double m_currentMaximumHeight;

    /// <summary>
    /// Starts as Floating, so positioning never sees Default.
    /// </summary>
    private ContainerLayoutMode m_positioningLayoutMode = ContainerLayoutMode.Floating;
    private TranslateTransform m_positionTransform = new TranslateTransform();
    private TransformGroup m_transformationGroup = new TransformGroup();
    /// <summary>
    /// Holds at most one animation per concrete type, as AddAnimation enforces. An empty list means
    /// no transition is running.
    /// </summary>
    private List<IAnimation> m_animationList = new List<IAnimation>();
  }
}
