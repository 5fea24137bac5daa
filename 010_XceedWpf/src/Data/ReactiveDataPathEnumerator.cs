/*
 * Extends a reactive enumerator over DataPath items with three hooks: a caller-supplied predicate
 * that replaces the fetch decision, a template override for building dummy items, and position
 * rewriting for collapsed groups. Item and sort positions pointing inside a collapsed group are
 * cut down to the collapsed depth before the base class uses them. When the base class gives no
 * dummy template for a sort position, the template is derived from the group values in that
 * position. The template override stays in force from SetItemTemplateOverride until
 * ClearItemTemplateOverride, so it affects every dummy created in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class ReactiveDataPathEnumerator : ReactiveEnumerator<DataPath>
  {
    private readonly IContextHelper m_dataHelper;

    internal ReactiveDataPathEnumerator( IAsyncEnumerator<DataPath> childEnumerator, DataItemFactory<DataPath> dataItemFactory, INotifyDataSourceChanged dataSourceChanged, IContextHelper dataHelper, ThrottlingHandler throttlingHandler )
      : base( childEnumerator, dataItemFactory, dataSourceChanged, throttlingHandler )
    {
      if( dataHelper == null )
        throw new ArgumentNullException( "dataHelper" );

      m_dataHelper = dataHelper;
    }

    /// <summary>
    /// When set, this predicate fully replaces the base fetch decision; null falls back to the base
    /// behaviour.
    /// </summary>
    internal Func<DataPath, bool> ShouldPerformFetchDelegate { get; set; }

    DataPath m_itemTemplateOverride;
    /// <summary>
    /// The flag, not whether the template is null, decides if the override applies, so a null
    /// template passed to SetItemTemplateOverride is still handed to the base class.
    /// </summary>
    bool m_useItemTemplateOverride;

    public void SetItemTemplateOverride( DataPath itemTemplate )
    {
      m_itemTemplateOverride = itemTemplate;
      m_useItemTemplateOverride = true;
    }

    public void ClearItemTemplateOverride()
    {
      m_itemTemplateOverride = null;
      m_useItemTemplateOverride = false;
    }

    protected override DataPath CreateDummyItem( DataPath templateItem )
    {
      if( m_useItemTemplateOverride )
      {
        return base.CreateDummyItem( m_itemTemplateOverride );
      }

      return base.CreateDummyItem( templateItem );
    }

    protected override bool ShouldPerformFetch( DataPath item )
    {
      if( this.ShouldPerformFetchDelegate == null )
        return base.ShouldPerformFetch( item );

      return this.ShouldPerformFetchDelegate( item );
    }

    protected override bool DummyDependOn( DataPath doesThisDummy, DataPath dependOnThisOne )
    {
      // A dummy also depends on every path it is an ancestor of, in addition to whatever the base
      // rule reports.
      return doesThisDummy.IsAncestorOf( dependOnThisOne ) || base.DummyDependOn( doesThisDummy, dependOnThisOne );
    }

    protected override DataPath CreateDummyTemplate( DataSourceContext context, SourcePosition sourcePosition )
    {
      DataPath template = base.CreateDummyTemplate( context, sourcePosition );

      if( ( template == null ) && ( sourcePosition is SortPosition ) )
      {
        // The path holds one group item per leading sort value, and its parent path becomes the
        // template.
        template = CreatePathFromSortPosition( context.GroupContext, ( SortPosition )sourcePosition );
        template = template.ParentPath;
      }

      return template;
    }

    protected override SourcePosition GetNewSourcePosition( DataSourceContext context, SourcePosition position )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      ItemPosition itemPosition = position as ItemPosition;
      if( itemPosition != null )
        return GetNewItemPosition( context.GroupContext, itemPosition );

      SortPosition sortPosition = position as SortPosition;
      if( sortPosition != null )
        return GetNewSortPosition( context.GroupContext, sortPosition );

      return base.GetNewSourcePosition( context, position );
    }

    protected sealed override DataSourceContext GetCurrentContext()
    {
      return m_dataHelper.GetContext();
    }

    private static ItemPosition GetNewItemPosition( DataSourceGroupContext context, ItemPosition position )
    {
      if( position == null )
        throw new ArgumentNullException( "position" );

      if( context == null )
        throw new ArgumentNullException( "context" );

      // Without any collapsed group, no rewriting is needed and the same position instance is
      // returned.
      if( !context.AnyCollapsedGroup )
        return position;

      DataPath item = position.Item as DataPath;
      if( item == null )
        throw new DataInternalException();

      int depth = GetCollapsedDepth( context, item );

      // A depth of zero or less means no collapsed ancestor, so the original position is kept.
      if( depth <= 0 )
        return position;

      return new ItemPosition( item.CreateAncestorPath( depth ) );
    }

    private static SortPosition GetNewSortPosition( DataSourceGroupContext context, SortPosition position )
    {
      if( position == null )
        throw new ArgumentNullException( "position" );

      if( context == null )
        throw new ArgumentNullException( "context" );

      if( !context.AnyCollapsedGroup )
        return position;

      DataPath item = CreatePathFromSortPosition( context, position );
      int depth = GetCollapsedDepth( context, item );

      if( depth <= 0 )
        return position;

      // Example: sort values (A, B, C) with a collapsed depth of 1 keep only A, with the same
      // sorting reference and start position.
      return new SortPosition( position.SortingReference, position.SortValues.Take( depth ).ToList(), position.StartPosition );
    }

    private static int GetCollapsedDepth( DataSourceGroupContext context, DataPath path )
    {
      return context.GroupCollections.GetCollapsedDepth( path );
    }

    private static DataPath CreatePathFromSortPosition( DataSourceGroupContext context, SortPosition sortPosition )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( sortPosition == null )
        throw new ArgumentNullException( "sortPosition" );

      // Sort values beyond the number of group descriptions are ignored; for example, four sort
      // values with two group descriptions give a two-item path.
      int length = Math.Min( sortPosition.SortValues.Count, context.GroupDescriptions.Count );
      DataItem[] items = new DataItem[ length ];

      for( int i = 0; i < length; ++i )
      {
        items[ i ] = new GroupDataItem( sortPosition.SortValues[ i ] );
      }

      return new DataPath( items );
    }
  }
}
