/*
 * Configuration for group header containers. It creates ListBoxGroupHeader instances, allows
 * sticking, forbids dragging, and gives its GroupValueDataTemplates list to each header it
 * prepares. The list is created per instance and filled in place. EndInit checks that no field
 * name appears more than once across its templates, so each field name maps to at most one
 * template.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.ListBox
{
  public class ListBoxGroupHeaderConfiguration : ListBoxContainerConfiguration<ListBoxGroupHeader>
  {
    public ListBoxGroupHeaderConfiguration()
    {
    }

    protected ListBoxGroupHeaderConfiguration( ListBoxGroupHeaderConfiguration template )
      : base( template )
    {
      // The copy shares the same list instance, so adding a template to one configuration also
      // shows in the other.
      m_groupValueDataTemplates = template.GroupValueDataTemplates;
    }

    internal sealed override bool CanDrag
    {
      get
      {
        return false;
      }
    }

    public override bool CanStick
    {
      get
      {
        return true;
      }
    }

    public List<GroupValueDataTemplate> GroupValueDataTemplates
    {
      get
      {
        return m_groupValueDataTemplates;
      }
    }

    protected override ListBoxGroupHeader CreateContainerCore()
    {
      return new ListBoxGroupHeader();
    }

    protected internal override ListBoxContainerConfigurationBase CreateInstance()
    {
      return new ListBoxGroupHeaderConfiguration( this );
    }

    protected override void PrepareContainerForItemCore( ListBoxGroupHeader container, object item )
    {
      base.PrepareContainerForItemCore( container, item );

      List<GroupValueDataTemplate> groupValueDataTemplates = this.GroupValueDataTemplates;
      if( groupValueDataTemplates != null )
        container.GroupValueDataTemplates = groupValueDataTemplates;
    }

    protected override void EndInitCore()
    {
      base.EndInitCore();

      List<String> fieldNames = new List<string>();

      // Duplicates are checked across all templates and within each one. For example, templates A
      // {"Country","City"} and B {"City"} throw when B's "City" is reached.
      foreach( GroupValueDataTemplate currentGroupValueTemplate in this.GroupValueDataTemplates )
      {
        foreach( String currentFieldName in currentGroupValueTemplate.FieldNames )
        {
          if( fieldNames.Contains( currentFieldName ) )
            throw new ListBoxException( "The field name is already associated with a DataTemplate." );

          fieldNames.Add( currentFieldName );
        }
      }
    }

    internal override ConfigurationType GetConfigurationType()
    {
      // Reports the GroupHeader configuration type.
      return ConfigurationType.GroupHeader;
    }

    private List<GroupValueDataTemplate> m_groupValueDataTemplates = new List<GroupValueDataTemplate>();
  }
}
