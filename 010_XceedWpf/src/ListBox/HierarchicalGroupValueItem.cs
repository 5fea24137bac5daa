/*
 * A templated control for one level of a hierarchical group value. Its state in the
 * GroupValueLevelStates group shows whether it is the root level, the leaf level, both, or
 * neither. HierarchicalGroupValueControl sets IsRoot, IsLeaf and ContentTemplate while preparing
 * it. Each flag change moves to the new state with transitions, while construction, template
 * application, loading and unloading re-apply the state without transitions. Subclasses can hook
 * loading and unloading through the virtual OnLoaded and OnUnLoaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.ListBox
{
  [TemplateVisualState( Name = "Leaf", GroupName = "GroupValueLevelStates" )]
  [TemplateVisualState( Name = "Root", GroupName = "GroupValueLevelStates" )]
  [TemplateVisualState( Name = "RootAndLeaf", GroupName = "GroupValueLevelStates" )]
  [TemplateVisualState( Name = "None", GroupName = "GroupValueLevelStates" )]
  public class HierarchicalGroupValueItem : System.Windows.Controls.Control
  {
    public HierarchicalGroupValueItem()
    {
      this.DefaultStyleKey = typeof( HierarchicalGroupValueItem );
      // No template is applied yet at this point, so GoToState finds no states; OnApplyTemplate
      // applies the state again later.
      this.UpdateVisualeStates( false );

      this.Loaded += new RoutedEventHandler( OnLoaded );
      this.Unloaded += new RoutedEventHandler( OnUnLoaded );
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

    public HierarchicalGroupValueControl ParentHierarchicalGroupValueControl
    {
      get
      {
        return HierarchicalGroupValueControl.GetParentHierarchicalGroupValueControl( this );
      }
    }

    public bool IsLeaf
    {
      get
      {
        return m_isleaf;
      }
      internal set
      {
        // Only a real change updates the visual state, so setting the same value again does not
        // restart a transition.
        if( value != m_isleaf )
        {
          m_isleaf = value;
          this.UpdateVisualeStates( true );
        }
      }
    }

    public bool IsRoot
    {
      get
      {
        return m_isRoot;
      }
      internal set
      {
        if( value != m_isRoot )
        {
          m_isRoot = value;
          this.UpdateVisualeStates( true );
        }
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // The template's states exist now, so the current state is applied, without a transition so
      // the correct look shows at once.
      this.UpdateVisualeStates( false );
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      this.OnLoaded();
      this.UpdateVisualeStates( false );
    }

    private void OnUnLoaded( object sender, RoutedEventArgs e )
    {
      this.OnUnLoaded();
      this.UpdateVisualeStates( false );
    }

    protected virtual void OnLoaded()
    {
    }

    protected virtual void OnUnLoaded()
    {
    }

    private void UpdateVisualeStates( bool useTransition )
    {
      this.UpdateGroupValueLevelStates( useTransition );
    }

    private void UpdateGroupValueLevelStates( bool useTransition )
    {
      // Leaf is checked first, so an item that is both root and leaf, as with a single group
      // description, goes to RootAndLeaf and not to Root.
      if( this.IsLeaf )
      {
        if( this.IsRoot )
        {
          VisualStateManager.GoToState( this, "RootAndLeaf", useTransition );
          return;
        }

        VisualStateManager.GoToState( this, "Leaf", useTransition );
        return;

      }

      if( this.IsRoot )
      {
        VisualStateManager.GoToState( this, "Root", useTransition );
        return;
      }

      VisualStateManager.GoToState( this, "None", useTransition );
    }

    #region Private Fields

    /// <summary>
    /// HierarchicalGroupValueControl sets or clears this per item, according to the field name's
    /// matching template.
    /// </summary>
    public static readonly DependencyProperty ContentTemplateProperty =
        DependencyProperty.Register( "ContentTemplate",
                                        typeof( DataTemplate ),
                                        typeof( HierarchicalGroupValueItem ),
                                        new PropertyMetadata( null ) );

    private bool m_isleaf;
    private bool m_isRoot;

    #endregion
  }
}
