/*
 * An ItemsControl that shows each level of a grouped value as a HierarchicalGroupValueItem, and
 * whose items must be FieldNameValuePair objects. When a container is prepared, the pair's field
 * name picks a template from GroupValueDataTemplates, and ItemTemplate is used when no template
 * matches. The pair's value becomes the container's DataContext, and its root and leaf flags drive
 * the container's visual state. An attached property links the container back to this control, and
 * clearing the container removes that link.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core.UIAutomation;

namespace Xceed.Wpf.ListBox
{
  public class HierarchicalGroupValueControl : System.Windows.Controls.ItemsControl
  {
    public static readonly DependencyProperty GroupValueDataTemplatesProperty =
        DependencyProperty.Register( "GroupValueDataTemplates",
                                        typeof( List<GroupValueDataTemplate> ),
                                        typeof( HierarchicalGroupValueControl ),
                                        new PropertyMetadata( null ) );

    /// <summary>
    /// This attached property is set on each container during preparation.
    /// HierarchicalGroupValueItem.ParentHierarchicalGroupValueControl reads it back.
    /// </summary>
    public static readonly DependencyProperty ParentHierarchicalGroupValueControlProperty = DependencyProperty.RegisterAttached(
        "ParentHierarchicalGroupValueControl",
        typeof( HierarchicalGroupValueControl ),
        typeof( HierarchicalGroupValueControl ),
        new PropertyMetadata( null ) );

    public List<GroupValueDataTemplate> GroupValueDataTemplates
    {
      get
      {
        return ( List<GroupValueDataTemplate> )this.GetValue( GroupValueDataTemplatesProperty );
      }
      set
      {
        this.SetValue( GroupValueDataTemplatesProperty, value );
      }
    }

    /// <summary>
    /// One selector per control; it keeps no state between calls.
    /// </summary>
    private HierarchicalContentTemplateSelector m_dataTemplateSelector = new HierarchicalContentTemplateSelector();

    public HierarchicalGroupValueControl()
    {
      // SeparatorVisibility is a plain CLR property, not a dependency property, so it cannot be
      // the target of a binding or a style setter and raises no change notification.
      this.SeparatorVisibility = Visibility.Visible;
    }

    public static HierarchicalGroupValueControl GetParentHierarchicalGroupValueControl( DependencyObject obj )
    {
      return ( HierarchicalGroupValueControl )obj.GetValue( ParentHierarchicalGroupValueControlProperty );
    }

    public static void SetParentHierarchicalGroupValueControl( DependencyObject obj, HierarchicalGroupValueControl value )
    {
      obj.SetValue( ParentHierarchicalGroupValueControlProperty, value );
    }

    public Visibility SeparatorVisibility
    {
      get;
      set;
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      return new HierarchicalGroupValueItem();
    }

    protected override void PrepareContainerForItemOverride( DependencyObject element, object item )
    {
      base.PrepareContainerForItemOverride( element, item );

      HierarchicalGroupValueItem container = element as HierarchicalGroupValueItem;
      FieldNameValuePair fieldNameValuePair = item as FieldNameValuePair;

      if( container == null )
        throw new ListBoxInternalException( "container isn't a HierarchicalGroupValueItem." );

      // Any item that is not a FieldNameValuePair throws, so the items source must contain only
      // pairs.
      if( fieldNameValuePair == null )
        throw new ListBoxInternalException( "item isn't a FieldNameValuePair" );

      DataTemplate template = null;

      // The template is set or cleared only when a template list exists; otherwise the container's
      // ContentTemplate keeps its current value.
      if( this.GroupValueDataTemplates != null )
      {
        // The first GroupValueDataTemplate whose FieldNames contains the field wins. For example,
        // with templates A {"Country"} and B {"City"}, a pair for "City" gets B's Template.
        template = m_dataTemplateSelector.Select( fieldNameValuePair.FieldName, this.GroupValueDataTemplates );

        if( template == null )
          template = this.ItemTemplate;

        if( template != null )
          container.ContentTemplate = template;
        else
          container.ClearValue( HierarchicalGroupValueItem.ContentTemplateProperty );
      }

      // The container's DataContext is the raw value, not the pair, so its template binds directly
      // to the value.
      container.DataContext = fieldNameValuePair.Value;
      container.IsRoot = fieldNameValuePair.IsRoot;
      container.IsLeaf = fieldNameValuePair.IsLeaf;

      HierarchicalGroupValueControl.SetParentHierarchicalGroupValueControl( container, this );
    }

    protected override void ClearContainerForItemOverride( DependencyObject element, object item )
    {
      // Removing the attached link means a cleared container no longer refers back to this
      // control.
      base.ClearContainerForItemOverride( element, item );

      HierarchicalGroupValueItem container = element as HierarchicalGroupValueItem;

      if( container != null )
        container.ClearValue( HierarchicalGroupValueControl.ParentHierarchicalGroupValueControlProperty );
    }

    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
      return new ItemsControlAutomationPeer( this );
    }

    #region private class

    private class HierarchicalContentTemplateSelector
    {
      /// <summary>
      /// A linear scan in list order. It returns null when no template lists the field name, and
      /// also when the matching template's Template is null.
      /// </summary>
      internal DataTemplate Select( string fieldName, List<GroupValueDataTemplate> groupValueDataTemplates )
      {
        foreach( GroupValueDataTemplate currentGroupValueDataTemplate in groupValueDataTemplates )
        {
          if( currentGroupValueDataTemplate.FieldNames.Contains( fieldName ) )
            return currentGroupValueDataTemplate.Template;
        }

        return null;
      }
    }

    #endregion
  }
}
