/*
 * Captures a fixed snapshot of a grouping setup: group descriptions, one group collection per
 * level, header/footer and stat-function selectors, a count policy and two item-inclusion flags.
 * Each constructor with arguments funnels into the private parameterized one. That constructor
 * first runs the parameterless one to wrap the description list in a read-only view, then checks
 * that descriptions and collections have equal counts and stores read-only collections produced by
 * Copy. Equals compares hash codes first, then every field and both sequences, so snapshots
 * compare by value. The header and footer enumerators load a selector's children into a list and
 * turn each one into a child DataPath of the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  internal sealed class DataSourceGroupContext
  {
    // Read-only data
    private readonly ReadOnlyCollection<GroupDescription> m_readOnlyGroupDescriptions;
    /// <summary>
    /// Backing list, filled once by the parameterized constructor; callers reach it only through
    /// m_readOnlyGroupDescriptions.
    /// </summary>
    private readonly List<GroupDescription> m_groupDescriptions = new List<GroupDescription>();

    /// <summary>
    /// One collection per group level, parallel to the descriptions; the constructor rejects
    /// mismatched counts.
    /// </summary>
    private readonly GroupLevelCollection m_groupCollections;

    private readonly IGroupHeadersFootersSelector m_groupHeadersFootersSelector;
    private readonly IGroupStatFunctionsSelector m_groupStatFunctionsSelector;

    private readonly GroupCountPolicy m_groupCountPolicy;
    private readonly bool m_includeGroupItems;
    private readonly bool m_includeGroupItemsCount;


    /// <summary>
    /// Reads the handler's settings once; descriptions are added to this context's own list, so
    /// later changes to the handler's list do not reach this context.
    /// </summary>
    internal DataSourceGroupContext( GroupHandler handler ) : this( handler.GroupDescriptions,
                                                                    handler.GroupCollections,
                                                                    handler.GroupHeadersFootersSelector,
                                                                    handler.GroupStatFunctionsSelector,
                                                                    handler.GroupCountPolicy,
                                                                    handler.IncludeGroupItems,
                                                                    handler.IncludeGroupItemsCount )
    {
    }


    // Group info
    private DataSourceGroupContext()
    {
      // internal read-only
      m_readOnlyGroupDescriptions = new ReadOnlyCollection<GroupDescription>( m_groupDescriptions );
    }

    /// <summary>
    /// Used by Clone; the parameterized constructor runs Copy again, so the clone gets its own
    /// read-only group collections.
    /// </summary>
    private DataSourceGroupContext( DataSourceGroupContext copy )
      : this( copy.GroupDescriptions,
              copy.GroupCollections,
              copy.GroupHeadersFootersSelector,
              copy.GroupStatFunctionsSelector,
              copy.GroupCountPolicy,
              copy.IncludeGroupItems,
              copy.IncludeGroupItemsCount )
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so the read-only wrapper already exists
    /// before AddRange fills the list it wraps.
    /// </summary>
    private DataSourceGroupContext(
      IEnumerable<GroupDescription> groupDescriptions,
      IEnumerable<IGroupCollection> groupCollections,
      IGroupHeadersFootersSelector groupHeadersFootersSelector,
      IGroupStatFunctionsSelector groupStatFunctionsSelector,
      GroupCountPolicy groupCountPolicy,
      bool includeGroupItems,
      bool includeGroupItemsCount
      )
        : this()
    {
      // Each level needs a matching collection; for example, two descriptions with one collection
      // throws here.
      if( groupDescriptions.Count() != groupCollections.Count() )
        throw new ArgumentException( "groupCollections" );

      this.m_groupDescriptions.AddRange( groupDescriptions );

      // Copy yields one read-only collection per input collection, in the same level order.
      this.m_groupCollections = new GroupLevelCollection( Copy( groupCollections ) );

      this.m_groupHeadersFootersSelector = groupHeadersFootersSelector;
      this.m_groupStatFunctionsSelector = groupStatFunctionsSelector;

      this.m_groupCountPolicy = groupCountPolicy;

      this.m_includeGroupItems = includeGroupItems;
      this.m_includeGroupItemsCount = includeGroupItemsCount;
    }

    /// <summary>
    /// Read-only view, so modifying it through IList throws NotSupportedException.
    /// </summary>
    internal IList<GroupDescription> GroupDescriptions
    {
      get
      {
        return this.m_readOnlyGroupDescriptions;
      }
    }

    internal GroupLevelCollection GroupCollections
    {
      get
      {
        return m_groupCollections;
      }
    }

    /// <summary>
    /// Recomputed on each access; DataUtils.GetGroupNames throws during enumeration for a
    /// description that is neither a PropertyGroupDescription nor a DataGroupDescription.
    /// </summary>
    internal IEnumerable<string> GroupNames
    {
      get
      {
        return DataUtils.GetGroupNames( this.GroupDescriptions );
      }
    }

    internal IGroupHeadersFootersSelector GroupHeadersFootersSelector
    {
      get
      {
        return this.m_groupHeadersFootersSelector;
      }
    }

    internal IGroupStatFunctionsSelector GroupStatFunctionsSelector
    {
      get
      {
        return this.m_groupStatFunctionsSelector;
      }
    }

    internal GroupCountPolicy GroupCountPolicy
    {
      get
      {
        return this.m_groupCountPolicy;
      }
    }

    internal bool IncludeGroupItems
    {
      get
      {
        return this.m_includeGroupItems;
      }
    }

    internal bool IncludeGroupItemsCount
    {
      get
      {
        return this.m_includeGroupItemsCount;
      }
    }


    /// <summary>
    /// Probes each group depth with wildcard paths: level i is a path of i+1 GroupDataItem.Any
    /// entries. For example, with two descriptions it checks [Any], then [Any, Any], and returns at
    /// the first level with headers or footers. Gives false when there is no selector or no
    /// descriptions.
    /// </summary>
    internal bool AnyHeaderFooter
    {
      get
      {
        IGroupHeadersFootersSelector groupHeadersFootersSelector = this.GroupHeadersFootersSelector;
        if( groupHeadersFootersSelector != null )
        {
          var groupDescriptions = this.GroupDescriptions;
          for( int i = 0; i < groupDescriptions.Count; ++i )
          {
            DataPath groupPath = new DataPath( Enumerable.Repeat<GroupDataItem>( GroupDataItem.Any, i + 1 ).ToArray() );
            if( groupHeadersFootersSelector.HasHeaders( groupPath ) || groupHeadersFootersSelector.HasFooters( groupPath ) )
            {
              return true;
            }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// When a level's AnyCollapsedGroup is null, its IsCollapsedByDefault decides. For example,
    /// null with collapsed-by-default true counts as collapsed.
    /// </summary>
    internal bool AnyCollapsedGroup
    {
      get
      {
        foreach( var groupCollection in this.m_groupCollections )
        {
          if( groupCollection.AnyCollapsedGroup ?? groupCollection.IsCollapsedByDefault )
            return true;
        }
        return false;
      }
    }

    internal bool AnyGroup
    {
      get
      {
        return this.m_groupCollections.Count > 0;
      }
    }

    /// <summary>
    /// Weights the description count, the selector hashes (0 when null), the policy and both flags
    /// equally. Only the description count enters, not the descriptions themselves, and the group
    /// collections are left out entirely.
    /// </summary>
    public override int GetHashCode()
    {
      return 11 +
         17 * GroupDescriptions.Count +
         17 * GetHashCode( m_groupHeadersFootersSelector ) +
         17 * GetHashCode( m_groupStatFunctionsSelector ) +
         17 * m_groupCountPolicy.GetHashCode() +
         17 * m_includeGroupItems.GetHashCode() +
         17 * m_includeGroupItemsCount.GetHashCode();
    }

    /// <summary>
    /// A hash mismatch exits early. Selectors, policy and flags are then compared with
    /// object.Equals, and descriptions and collections element by element in order, so two contexts
    /// with equal hashes can still differ.
    /// </summary>
    public override bool Equals( object obj )
    {
      if( obj == this )
        return true;
      DataSourceGroupContext o = obj as DataSourceGroupContext;
      if( o == null )
        return false;
      if( o.GetHashCode() != this.GetHashCode() )
        return false;

      return
                object.Equals( o.m_groupHeadersFootersSelector, this.m_groupHeadersFootersSelector ) &&
                object.Equals( o.m_groupStatFunctionsSelector, this.m_groupStatFunctionsSelector ) &&
                object.Equals( o.m_groupCountPolicy, this.m_groupCountPolicy ) &&
                object.Equals( o.m_includeGroupItems, this.m_includeGroupItems ) &&
                object.Equals( o.m_includeGroupItemsCount, this.m_includeGroupItemsCount ) &&
                o.GroupDescriptions.SequenceEqual( this.GroupDescriptions ) &&
                o.GroupCollections.SequenceEqual( this.GroupCollections );
    }

    /// <summary>
    /// Returns a separate context built through the copy constructor, with its own description
    /// list.
    /// </summary>
    internal DataSourceGroupContext Clone()
    {
      return new DataSourceGroupContext( this );
    }


    /// <summary>
    /// Throws when groupPath is null or does not end in a group item. Each header comes back as a
    /// child path tagged Header.
    /// </summary>
    internal IAsyncEnumerator<DataPath> GetHeadersEnumerator( DataPath groupPath )
    {
      IAsyncEnumerator<object> childEnumerator = this.GetHeadersFootersEnumerator( groupPath, true );
      return this.ConvertEnumerator( groupPath, HeaderFooterType.Header, childEnumerator );
    }

    internal IAsyncEnumerator<DataPath> GetFootersEnumerator( DataPath groupPath )
    {
      IAsyncEnumerator<object> childEnumerator = this.GetHeadersFootersEnumerator( groupPath, false );
      return this.ConvertEnumerator( groupPath, HeaderFooterType.Footer, childEnumerator );
    }


    /// <summary>
    /// Null-tolerant hash helper, so a missing selector contributes 0.
    /// </summary>
    private static int GetHashCode( object obj )
    {
      if( obj == null )
        return 0;

      return obj.GetHashCode();
    }

    /// <summary>
    /// Lazily yields one read-only collection per source, in order. A GroupCollection is cloned.
    /// Any other IGroupCollection is rebuilt: a new GroupCollection takes the source's default
    /// through CollapseAll or ExpandAll, then receives each DataPath the source enumerates.
    /// </summary>
    private static IEnumerable<IGroupCollection> Copy( IEnumerable<IGroupCollection> source )
    {
      foreach( var groupCollection in source )
      {
        GroupCollection groupCollectionCopy = groupCollection as GroupCollection;
        if( groupCollectionCopy != null )
        {
          yield return groupCollectionCopy.Clone().AsReadOnly();
        }
        else
        {
          groupCollectionCopy = new GroupCollection();
          if( groupCollection.IsCollapsedByDefault )
            groupCollectionCopy.CollapseAll();
          else
            groupCollectionCopy.ExpandAll();
          // The default state is set above before the source's paths are added through
          // ICollection<DataPath>.
          ICollection<DataPath> groupCollectionExceptions = groupCollectionCopy;
          foreach( var exception in groupCollection )
          {
            groupCollectionExceptions.Add( exception );
          }
          yield return groupCollectionCopy.AsReadOnly();
        }
      }
    }

    /// <summary>
    /// Loads the selector's headers or footers into a list up front, so the enumerator walks a
    /// fixed snapshot.
    /// </summary>
    private IAsyncEnumerator<object> GetHeadersFootersEnumerator( DataPath groupPath, bool isHeader )
    {
      if( groupPath == null )
        throw new ArgumentNullException( "groupPath" );

      // Only group paths carry headers and footers; a path whose last item is not a GroupDataItem
      // is rejected.
      if( !( groupPath.LastChild is GroupDataItem ) )
        throw new ArgumentException( "path must refer to a group", "groupPath" );

      IEnumerable<object> children = null;
      IGroupHeadersFootersSelector hfs = this.GroupHeadersFootersSelector;
      if( hfs != null )
      {
        if( isHeader )
          children = hfs.GetHeaders( groupPath );
        else
          children = hfs.GetFooters( groupPath );
      }

      // A missing selector or a null result gives an empty list rather than a null enumerator.
      List<object> childList = null;
      if( children != null )
        childList = children.ToList();
      else
        childList = new List<object>( 0 );

      // Wraps the synchronous list enumerator so callers receive the IAsyncEnumerator used for the
      // other paths.
      return new SyncToAsyncEnumerator<object>( new LocalListEnumerator<object>( childList ) );
    }

    private IAsyncEnumerator<DataPath> ConvertEnumerator( DataPath groupPath, HeaderFooterType headerType, IAsyncEnumerator<object> childEnumerator )
    {
      return new HeaderFooterEnumerator( childEnumerator, groupPath, headerType );
    }



    // Using a converting enumerator reduces the overhead of parameter-check and construction of Collection<DataPath>
    private class HeaderFooterEnumerator : ConversionEnumerator<object, DataPath>
    {
      /// <summary>
      /// Parent group path; each converted value becomes a child of it.
      /// </summary>
      private readonly DataPath m_groupPath;
      private readonly HeaderFooterType m_type;

      internal HeaderFooterEnumerator( IAsyncEnumerator childEnumerator, DataPath groupPath, HeaderFooterType headerType )
        : base( childEnumerator )
      {
        if( groupPath == null )
          throw new ArgumentNullException( "groupPath" );

        this.m_groupPath = groupPath;
        this.m_type = headerType;
      }

      /// <summary>
      /// Wraps the selector value in a HeaderFooterDataItem of the stored type and appends it. For
      /// example, header h under group path P gives P followed by a Header item for h.
      /// </summary>
      protected override DataPath Convert( DataSourceContext context, object value )
      {
        return this.m_groupPath.CreateChildPath( new HeaderFooterDataItem( value, this.m_type ) );
      }

      /// <summary>
      /// Inverse of Convert: expects a path whose last item is a HeaderFooterDataItem and returns
      /// its data.
      /// </summary>
      protected override object ConvertBack( DataSourceContext context, DataPath value )
      {
        Debug.Assert( value.LastChild is HeaderFooterDataItem );
        return ( (HeaderFooterDataItem)value.LastChild ).Data;
      }
    }
  }
}
