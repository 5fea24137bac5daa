using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Cache of data paths that keeps collapsed groups as a single entry and keeps headers and
  /// footers next to the rows they surround.
  /// </summary>
  internal abstract class GroupCacheEnumeratorBase : PeekableCacheEnumerator
  {
    private readonly IContextualGroupHelper m_groupHelper;

    protected GroupCacheEnumeratorBase(IAsyncEnumerator<DataPath> childEnumerator, IContextualCompareHelper compareHelper, IContextualItemHelper itemHelper, IContextualGroupHelper groupHelper, int cacheSize)
      : base(childEnumerator, compareHelper, itemHelper, cacheSize)
    {
      if (groupHelper == null)
        throw new ArgumentNullException("groupHelper");

      m_groupHelper = groupHelper;
    }

    protected IContextualGroupHelper GroupHelper
    {
      get
      {
        return m_groupHelper;
      }
    }

    #region Overrides of CacheEnumerator

    /// <summary>
    /// Expanding every group changes which rows can be seen, so the whole cache is dropped.
    /// </summary>
    protected override void ExpandGroups()
    {
      this.ResetCache();
    }

    /// <summary>
    /// Drops every cached row from the start of the group to the end of the cache, so they are
    /// loaded again with the group's children.
    /// </summary>
    protected override void ExpandGroup( DataPath group )
    {
      DataSourceContext context = this.GetCurrentContext();

      // The two comparers place the group before or after all of its descendants, so the searches
      // give the start and end of the group's range.
      BoundComparer firstBoundComparer = new BoundComparer( this.CompareHelper, context, true );
      BoundComparer lastBoundComparer = new BoundComparer( this.CompareHelper, context, false );

      List<DataPath> cachedItems = this.CachedItems;
      // The list holds no exact match for a bound comparer, so a negative result is the complement
      // of the insert index.
      int first = cachedItems.BinarySearch( group, firstBoundComparer );
      int last = cachedItems.BinarySearch( group, lastBoundComparer );

      //In both cases below, the list doesnt contain the group, so begin/endidx represents insert index.
      if( ( ~first ) == cachedItems.Count )
      {
        //'group' is after the last item in the list;
        this.InvalidateCountInformation( true, false );
        return;
      }
      if( ( ~last ) == 0 )
      {
        //'group' is before the first item in the list;
        this.InvalidateCountInformation( false, true );
        return;
      }


      //the shallowest tree match must be expanded.
      if( first < 0 )
        first = ~first;
      if( last < 0 )
        last = ~last;

      // Rows after the group are also removed, because their positions move once its children
      // appear.
      cachedItems.RemoveRange( first, cachedItems.Count - first );

      // The start stays known when rows remain before the group or the cache already began at the
      // start.
      this.InvalidateCountInformation( ( ( first != 0 ) || this.IsCacheAtStart ), false );
    }

    protected override void CollapseGroups()
    {
      this.ResetCache();
    }

    /// <summary>
    /// Replaces the group's cached range by the group path alone, or inserts it when no descendant
    /// is cached.
    /// </summary>
    protected override void CollapseGroup( DataPath group )
    {
      DataSourceContext context = this.GetCurrentContext();

      BoundComparer firstBoundComparer = new BoundComparer( this.CompareHelper, context, true );
      BoundComparer lastBoundComparer = new BoundComparer( this.CompareHelper, context, false );

      List<DataPath> cachedItems = this.CachedItems;
      int first = cachedItems.BinarySearch( group, firstBoundComparer );
      int last = cachedItems.BinarySearch( group, lastBoundComparer );

      if( first < 0 )
        first = ~first;

      if( last < 0 )
        last = ~last;

      // Example: first 3 and last 7 means rows 3 to 6 belong to the group; row 3 becomes the group
      // and the 3 rows 4 to 6 are removed.
      if( ( last - first ) > 0 )
      {
        cachedItems[ first ] = group;
        cachedItems.RemoveRange( first + 1, ( last - first - 1 ) );
        this.InvalidateCountInformation( ( ( first != 0 ) || this.IsCacheAtStart ), false );
      }
      else
      {
        // No descendant is cached and the group falls outside the cache, so only the count
        // information is invalidated.
        if( first >= cachedItems.Count )
        {
          //'group' is after the last item in the list;
          this.InvalidateCountInformation( true, false );
          return;
        }
        if( last <= 0 )
        {
          //'group' is before the first item in the list;
          this.InvalidateCountInformation( false, true );
          return;
        }

        cachedItems.Insert( first, group );
        this.InvalidateCountInformation( ( ( first != 0 ) || this.IsCacheAtStart ), false );
      }
    }

    /// <summary>
    /// Returns the path that was added to the cache, which is the collapsed ancestor when the item
    /// sits below a collapsed group, or null when that ancestor is already cached.
    /// </summary>
    protected override DataPath AddItem( DataSourceContext context, DataPath item )
    {
      int itemCollapsedDepth = context.GroupContext.GroupCollections.GetCollapsedDepth( item );
      bool anyHeaderFooters = context.GroupContext.AnyHeaderFooter;

      DataPath addedGroup;
      // A collapsed depth of zero means no ancestor is collapsed; a depth equal to the item depth
      // means the item itself is the collapsed node.
      if( ( itemCollapsedDepth != 0 ) && ( itemCollapsedDepth < item.Depth ) )
      {
        //The item is bellow a collapsed level, so only add its first collapsed node.
        DataPath collapsedTreeGroup = item.CreateAncestorPath( itemCollapsedDepth );

        //the item cannot be added to the cache
        if( this.CachedItems.Count != 0 )
        {
          //Is the tree already available in the cache?
          if( this.CachedItems.IndexOf( collapsedTreeGroup ) >= 0 )
          {
            return null;
          }

          // Only an index within 0 to Count, both included, is a real slot in the cache.
          int groupInsertIdx = this.GetInsertIndex( context, collapsedTreeGroup );

          //Only do the clear if the param is logically in the cache.
          if( ( groupInsertIdx >= 0 ) && ( groupInsertIdx <= this.CachedItems.Count ) )
          {
            this.HandleItemChangeCore( false, null, true, groupInsertIdx, collapsedTreeGroup );

            addedGroup = collapsedTreeGroup;
          }
          else
          {
            //The item needs to be found again, but we cannot netify since the item might not be logically added (collapsed/sorting)
            this.HandleItemChangeCore( false, null, null, groupInsertIdx, collapsedTreeGroup );

            addedGroup = item;
          }
        }
        else
        {
          addedGroup = base.AddItem( context, collapsedTreeGroup );
        }
      }
      else
      {
        addedGroup = base.AddItem( context, item );
      }

      // Headers are added before the item and footers after it, and both go only around an item
      // that ended up in the cache.
      if( anyHeaderFooters && ( addedGroup != null ) )
      {
        this.AddMissingHeadersFootersToCache( false, addedGroup );
        this.AddMissingHeadersFootersToCache( true, addedGroup );

        this.InvalidateCountInformation( false, false );
      }

      return addedGroup;
    }

    /// <summary>
    /// Returns the path that was removed, which is the collapsed ancestor when the item sits below
    /// a collapsed group.
    /// </summary>
    protected override DataPath RemoveItem( DataSourceContext context, DataPath item )
    {
      int itemCollapsedDepth = context.GroupContext.GroupCollections.GetCollapsedDepth( item );
      bool anyHeaderFooters = context.GroupContext.AnyHeaderFooter;

      DataPath removedGroup;
      if( ( itemCollapsedDepth != 0 ) && ( itemCollapsedDepth < item.Depth ) )
      {
        //The item is bellow a collapsed level, so only add its first collapsed node.
        DataPath collapsedTreeGroup = item.CreateAncestorPath( itemCollapsedDepth );

        //the item cannot be added to the cache
        if( this.CachedItems.Count != 0 )
        {
          int groupRemoveIdx = this.GetRemoveIndex( context, collapsedTreeGroup );
          // Unlike an insert index, a remove index must point at an existing entry, so Count is
          // excluded.
          if( ( groupRemoveIdx >= 0 ) && ( groupRemoveIdx < this.CachedItems.Count ) )
          {
            // Everything from the group to the end is flushed, and int.MaxValue then marks the
            // removal as past any cached row.
            this.FlushCache( groupRemoveIdx, false );

            this.HandleItemChangeCore( null, int.MaxValue, false, null, null );
            removedGroup = collapsedTreeGroup;
          }
          else
          {
            this.HandleItemChangeCore( null, groupRemoveIdx, false, null, null );

            removedGroup = item;
          }
        }
        else
        {
          removedGroup = base.RemoveItem( context, collapsedTreeGroup );
        }
      }
      else
      {
        removedGroup = base.RemoveItem( context, item );
      }

      if( anyHeaderFooters )
      {
        //Remove any headers or footers which would have no children left.

        //ex. 
        //  G1
        //      Header1.1
        //      Header1.2
        //          Item1
        //          --Item2--
        //      Footer1.2
        //  Footer1

        //Item2 is then removed. Header1.2 must be  removed too, because there are no items following it in the view.
        //  G1
        //      Header1.1
        //      Footer1

        //We can go through the cache and check if the tree corresponding to item is still somewhere in the cache.

        int deepestCommonIdx = -1;

        //1. Look for the maximum depth for which there is an ancestor common to both a cached item and 'item'.
        for( int i = 0; i < this.CachedItems.Count; i++ )
        {
          DataPath cachedPath = this.CachedItems[ i ];
          int maxDepth = Math.Min( cachedPath.Depth, item.Depth );
          for( int j = 0; j < maxDepth; j++ )
          {
            if( !object.Equals( cachedPath[ j ], item[ j ] ) )
            {
              //Look only for ancestor.
              if( cachedPath[ j ] is HeaderFooterDataItem )
              {
                // NOTE: Because a HeaderFooter position is fixed, checking for them would only be necessary
                // if the deep path was a group. But wehave no use case yet for such templates.
                break;
              }

              deepestCommonIdx = Math.Max( j, deepestCommonIdx );
              break;
            }
          }
        }

        // Headers and footers that differ from the item at a level deeper than the shared one
        // belong to the removed tree and are dropped.
        if( deepestCommonIdx < item.Depth )
        {
          // Walks backward so that RemoveAt does not shift the entries still to be checked.
          for( int i = this.CachedItems.Count - 1; i >= 0; i-- )
          {
            DataPath cachedPath = this.CachedItems[ i ];
            int maxDepth = Math.Min( cachedPath.Depth, item.Depth );
            for( int j = 0; j < maxDepth; j++ )
            {
              if( !object.Equals( cachedPath[ j ], item[ j ] ) )
              {
                if( ( cachedPath[ j ] is HeaderFooterDataItem ) && ( deepestCommonIdx < j ) )
                {
                  this.CachedItems.RemoveAt( i );
                }

                break;
              }
            }
          }
        }

        this.InvalidateCountInformation( false, false );
      }

      return removedGroup;
    }

    /// <summary>
    /// Add runs before remove, and each part can be null; null is returned only when neither part
    /// touched the cache.
    /// </summary>
    protected override ReplacedItem ReplaceItem( DataSourceContext context, ReplacedItem item )
    {
      // We should not only remove the old group but also remove the new group if it should not be here.
      DataPath newGroup = this.AddItem( context, item.NewItem );

      DataPath oldGroup = this.RemoveItem( context, item.OldItem );

      if( ( newGroup == null ) && ( oldGroup == null ) )
        return null;

      return new ReplacedItem( oldGroup, newGroup );
    }

    #endregion

    /// <summary>
    /// An item change that moves the item to other groups is applied to the cache as a removal from
    /// the old place and an insert at the new place.
    /// </summary>
    protected override IEnumerable<DataChangedEventArgs> ChildDataItemChanged( DataChangedEventArgs e )
    {
      DataSourceContext context = this.GetCurrentContext();
      int groupCount = context.GroupContext.GroupDescriptions.Count;
      if( groupCount == 0 )
        return base.ChildDataItemChanged( e );

      ItemChangedInfo changedInfo = e.ItemChangedInfo;
      DataPath newDataPath = (DataPath)changedInfo.Target;

      // With grouping on, an item path has one level per group plus the item, so a shorter path
      // cannot be a user item.
      if( newDataPath.Depth <= groupCount )
        throw new DataInternalException();

      //Using the changed info, reconstruct the old path.
      int matchedItemIdx = this.GetModifiedItemIndex( newDataPath );

      DataPath cachedPath = ( matchedItemIdx != -1 ) ? this.CachedItems[ matchedItemIdx ] : null;
      DataPath oldPath = this.ReCreateOldPath( context, changedInfo, cachedPath );

      // if groups not changed, don't take additional actions
      if( ( oldPath.Depth >= groupCount ) && ( DataPath.AreSameItems( oldPath.Path, newDataPath.Path, groupCount ) ) )
      {
        return base.ChildDataItemChanged( e );
      }

      if( ( cachedPath == null ) && ( oldPath.Depth >= groupCount ) )
      {
        System.Diagnostics.Debug.Fail( "It should not be possible, since the creation of data path must match a structure in cache!" );
        throw new DataInternalException();
      }

      int collapseDepth = context.GroupContext.GroupCollections.GetCollapsedDepth( newDataPath );
      // The item is inserted again only when none of its groups is collapsed; otherwise no insert
      // index is given.
      this.HandleItemChangeCore(
      null, //We dont want to clear the outer group, since they havent changed.
      ( matchedItemIdx != -1 ) ? matchedItemIdx : this.GetIncompletePathIndex( context, oldPath ),
      collapseDepth == 0, collapseDepth == 0 ? this.GetInsertIndex( context, newDataPath ) : ( int? )null, newDataPath );

      return new[] { e };
    }

    //Matched item idx is original indicies from the user, and mapped index
    //is the dataitem repalcement for a sub datasource, for example for a group descriptions

    protected override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsChanged( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      int groupCount = context.GroupContext.GroupDescriptions.Count;
      if( groupCount == 0 )
        return base.TransformDataSourceChangedEventArgsItemsChanged( context, e );

      foreach( ItemChangedDescription changedInfo in e.ItemsChanged )
      {
        DataPath newDataPath = (DataPath)changedInfo.Item;

        if( newDataPath.Depth <= groupCount )
          throw new DataInternalException();

        //Using the changed info, reconstruct the old path.
        int matchedItemIdx = this.GetModifiedItemIndex( newDataPath );

        DataPath cachedPath = ( matchedItemIdx != -1 ) ? this.CachedItems[matchedItemIdx] : null;
        DataPath oldPath = this.ReCreateOldPath( context, changedInfo, cachedPath );

        // if groups not changed, don't take additional actions
        if( ( oldPath.Depth >= groupCount ) && ( DataPath.AreSameItems( oldPath.Path, newDataPath.Path, groupCount ) ) )
        {
          // Only this item gets the base handling (a re-sort within its group); the loop goes on
          // with the next changed item.
          base.TransformDataSourceChangedEventArgsItemsChanged( context, new DataSourceChangedEventArgs( new[] { changedInfo } ) );
          continue;
        }

        if( ( cachedPath == null ) && ( oldPath.Depth >= groupCount ) )
        {
          System.Diagnostics.Debug.Fail( "It should not be possible, since the creation of data path must match a structure in cache!" );
          throw new DataInternalException();
        }

        int collapsedDepth = context.GroupContext.GroupCollections.GetCollapsedDepth( newDataPath );
        this.HandleItemChangeCore(
        null, //We dont want to clear the outer group, since they havent changed.
        ( matchedItemIdx != -1 ) ? matchedItemIdx : this.GetIncompletePathIndex( context, oldPath ),
        collapsedDepth == 0, collapsedDepth == 0 ? this.GetInsertIndex( context, newDataPath ) : ( int? )null, newDataPath );
      }

      return new[] { e };
    }

    /// <summary>
    /// Finds the cached path for the same user object at the same depth, treating any two group
    /// levels as equal, since those are the levels that may have changed.
    /// </summary>
    internal override int GetModifiedItemIndex( DataPath item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      //A user object cannot be a data header/footer (because they get added after the underlying group changes in CacheEnumerator)
      //But they can be data groups (since they are added before the CacheEnumerator pipeline).
      if( ( item.LastChild is HeaderFooterDataItem ) || ( item.LastChild is GroupDataItem ) )
        throw new ArgumentException( "item is supposed to be a user object" );

      int matchedItemIdx = -1;

      for( int i = 0; i < this.CachedItems.Count; i++ )
      {
        DataPath cachedPath = this.CachedItems[ i ];

        if( ( cachedPath.Depth == item.Depth )
            && ( object.Equals( cachedPath.LastChild, item.LastChild ) ) )
        {
          bool found = true;
          // The last level is left out because it was already compared as LastChild.
          for( int j = 0; j < ( cachedPath.Depth - 1 ); j++ )
          {
            if( !object.Equals( cachedPath[ j ], item[ j ] ) )
            {
              if( !( ( cachedPath[ j ] is GroupDataItem ) && ( item[ j ] is GroupDataItem ) ) )
              {
                found = false;
                break;
              }
            }
          }

          if( found )
          {
            matchedItemIdx = i;
            break;
          }
        }
      }

      return matchedItemIdx;
    }

    /// <summary>
    /// Gives back the cached path for a user object only while the given context is still the
    /// current one, and null otherwise.
    /// </summary>
    internal DataPath ProvideCachedPath( DataSourceContext context, DataPath newPath )
    {
      if( newPath == null )
        throw new ArgumentNullException( "newPath" );

      lock( this.SyncRoot )
      {
        if( this.MatchCurrentContext( context ) )
        {
          int modifiedIdx = this.GetModifiedItemIndex( newPath );
          if( modifiedIdx >= 0 )
          {
            return this.CachedItems[ modifiedIdx ];
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Adds the headers, or footers, that the added item needs but that its neighbouring entry does
    /// not already provide.
    /// </summary>
    private void AddMissingHeadersFootersToCache( bool addHeaders, DataPath addedItem )
    {
      int atIndex = this.CachedItems.IndexOf( addedItem );
      if( atIndex == -1 )
      {
        return;
      }

      //Add the headers
      int sibilingIdx = -1;
      int extremityCacheIdx = addHeaders ? 0 : ( this.CachedItems.Count - 1 );

      // At the edge of the cache with more data beyond it, the neighbour is not known, so
      // sibilingIdx is set to the item depth and the loop below adds nothing.
      if( atIndex == extremityCacheIdx )
      {
        //If we add at the extremities and it is the begining of the list,
        //then there are no siblings, so add the full depth headers.
        if( addHeaders ? this.IsCacheAtStart : this.IsCacheAtEnd )
        {
          sibilingIdx = -1;
        }
        else
        {
          sibilingIdx = addedItem.Depth;
        }
      }
      else
      {
        int sibilingIndexMultiplier = addHeaders ? -1 : 1;
        DataPath sibilingPath = this.CachedItems[atIndex + sibilingIndexMultiplier];

        //The furthest sibling from the root.
        sibilingIdx = sibilingPath.Depth - 1;

        for( int i = 0; i < sibilingPath.Depth && i < addedItem.Depth; i++ )
        {
          if( !object.Equals( sibilingPath[ i ], addedItem[ i ] ) )
          {
            sibilingIdx = i;
            break;
          }
        }
      }

      //Add the new headers/footers
      DataSourceContext context = this.GetCurrentContext();
      List<DataPath> coumpensatingPaths = new List<DataPath>();
      bool requestMoreDataFromChild = false;

      // Goes from the deepest group outward; for headers each outer set is put in front, so the
      // outermost headers come first.
      for( int i = addedItem.Depth - 2; i >= sibilingIdx; i-- )
      {
        //No headers are put at the root.
        if( i != -1 )
        {
          DataPath treeItem = addedItem.CreateAncestorPath( i + 1 );

          IAsyncEnumerator<DataPath> enumerator = addHeaders ? context.GroupContext.GetHeadersEnumerator( treeItem ) : context.GroupContext.GetFootersEnumerator( treeItem );
          // Waiting for header or footer data is not done here; the cache past the item is flushed
          // so the data is fetched again later.
          if( !enumerator.IsFullySynchronized )
          {
            requestMoreDataFromChild = true;
            break;
          }

          //The items can only contain header/footer paths, since that's the only childenumerator we use.
          ISyncEnumerator<DataPath> childSync = new AsyncToSyncEnumerator<DataPath>( enumerator );
          if( addHeaders )
          {
            coumpensatingPaths.InsertRange( 0, childSync.FetchAll( false ) );
          }
          else
          {
            coumpensatingPaths.AddRange( childSync.FetchAll( false ) );
          }
        }
      }

      //We might need more data from the source enumerator. 
      //If so, we might have to clear the data up to the extremity.
      if( requestMoreDataFromChild )
      {
        if( addHeaders )
        {
          if( atIndex > 0 )
          {
            // Drops the entries before the item so that the headers can be loaded again together
            // with them.
            this.FlushCache( atIndex - 1, true );
          }

          atIndex = 0;
        }
        else
        {
          this.FlushCache( atIndex + 1, false );
        }
      }

      //We insert at the desired index
      if( addHeaders )
      {
        this.CachedItems.InsertRange( atIndex, coumpensatingPaths );
        atIndex += coumpensatingPaths.Count;
      }
      else
      {
        this.CachedItems.InsertRange( atIndex + 1, coumpensatingPaths );
      }
    }

    /// <summary>
    /// Gives null when the item matches the first cached entry on every group property it has,
    /// int.MinValue when it sorts before it and int.MaxValue when it sorts after it.
    /// </summary>
    private int? GetIncompletePathIndex( DataSourceContext context, DataPath item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      //This method can only find incomplete groups caused by a group change.

      //Must only test only the group common to both
      //ex.
      //G1
      //      G2
      //          G3
      //              Header1.3
      //              Header1.3
      //                  Item1
      //                  --Item2-- (can be G3 changed)
      //              Footer1.3
      //              Footer1.3
      //      G2
      //          G3
      //              Header1.3
      //              Header1.3
      //                  Item3
      //              Footer1.3
      //              Footer1.3

      //The Item2 changes, from G1/G2/G3 to G1/G3, incompletely reflecting it in the cache creates:

      //G1
      //      G2
      //          Header1.3
      //              Item1
      //              --Item2-- (its previous location)
      //          Footer1.3
      //      G2
      //          G3
      //              Header1.3
      //              Header1.3
      //                  Item3
      //              Footer1.3
      //              Footer1.3
      //G1
      //      G2
      //          G3
      //              Header1.3
      //                  Item2 (its new location)

      //Test:
      //            if the placement of that item needs to be
      //            1. before the first group, hence no turth for item property founded
      //            2. after the last group, hence no turth for header property founded
      //            3. its a successfull match

      //So since we are steping on property changed, we must not try
      //to compare with c. It is const from the change source.

      IList<GroupDescription> groupDescriptions = context.GroupContext.GroupDescriptions;

      // Only the first cached entry is compared, which fails on an empty cache.
      DataPath cachedItem = this.CachedItems[ 0 ];

      int? firstMatchedGroupIdx = null;

      for( int i = 0; i < groupDescriptions.Count; i++ )
      {
        string itemPropName = groupDescriptions[ i ].GetPropertyName();
        object itemArg, firstArg;

        //Stop at the first item that dont have either a c or b property.
        if( !this.ItemHelper.TryGetMemberValue( context, itemPropName, item, out itemArg )
            || !this.ItemHelper.TryGetMemberValue( context, itemPropName, cachedItem, out firstArg ) )
        {
          break;
        }

        firstMatchedGroupIdx = this.CompareHelper.Compare( context, itemPropName, item, cachedItem );

        if( firstMatchedGroupIdx < 0 )
        {
          firstMatchedGroupIdx = int.MinValue;
          break;
        }

        if( firstMatchedGroupIdx > 0 )
        {
          firstMatchedGroupIdx = int.MaxValue;
          break;
        }

        firstMatchedGroupIdx = null;
      }

      return firstMatchedGroupIdx;
    }

    /// <summary>
    /// Rebuilds the old path from the old values of the changed group properties, stopping at the
    /// first group whose old value is unknown.
    /// </summary>
    private DataPath ReCreateOldPath( DataSourceContext context, ItemChangedInfo itemChangedInfo, DataPath cachedPath )
    {
      //Reuse the cached path if available.
      if( cachedPath != null )
        return cachedPath;

      DataPath newPath = (DataPath)itemChangedInfo.Target;

      GroupDescription[] groupDescriptions = context.GroupContext.GroupDescriptions.ToArray();
      if( !groupDescriptions.Any() || groupDescriptions.All( group => !itemChangedInfo.GetIsValueChanged( group ) ) )
      {
        //If none of the items where group descriptors, then we dont need to recreate the old path,
        //the one static part of the workitem has not changed.
        // Or no group.
        return newPath;
      }

      // The array has one slot per level of the new path, and the returned path uses only the
      // first i slots.
      DataItem[] items = new DataItem[ newPath.Depth ];

      int i = 0;
      for( int j = 0; j < groupDescriptions.Length; j++ )
      {
        GroupDescription group = groupDescriptions[ j ];
        object data;

        if( itemChangedInfo.GetIsValueChanged( group ) )
        {
          if( !itemChangedInfo.TryGetOldValue( group, out data ) )
          {
            //Unknown description, dont create more.
            break;
          }
        }
        else
        {
          data = newPath[ j ].Data;
        }

        items[ j ] = new GroupDataItem( data );
        i = j + 1;
      }

      // Only a full rebuild of every group level can also carry over the item level.
      if( ( i == groupDescriptions.Length ) && ( i == ( newPath.Depth + 1 ) ) )
      {
        //if we could create the entire path, maybe it means that no group add been modified (dangling path modifications)
        items[ i ] = newPath[ i ];
        i++;
      }

      return new DataPath( items, i );
    }

    private DataPath ReCreateOldPath( DataSourceContext context, ItemChangedDescription itemChangedInfo, DataPath cachedPath )
    {
      //Reuse the cached path if available.
      if( cachedPath != null )
        return cachedPath;

      DataPath newPath = (DataPath)itemChangedInfo.Item;

      GroupDescription[] groupDescriptions = context.GroupContext.GroupDescriptions.ToArray();
      if( !groupDescriptions.Any() ||
           groupDescriptions.All( group => !itemChangedInfo.ChangedProperties.Select( item => item.PropertyName ).Contains( group.GetPropertyName() ) ) )
      {
        //If none of the items where group descriptors, then we dont need to recreate the old path,
        //the one static part of the workitem has not changed.
        // Or no group.
        return newPath;
      }

      DataItem[] items = new DataItem[ newPath.Depth ];

      int i = 0;
      for( int j = 0; j < groupDescriptions.Length; j++ )
      {
        GroupDescription targetGroup = groupDescriptions[ j ];
        object data;
        PropertyChangedDescription propDesc = itemChangedInfo.ChangedProperties.Where( item => item.PropertyName == targetGroup.GetPropertyName() ).SingleOrDefault();

        if( propDesc != null )
        {
          if( propDesc.OldValue == PropertyChangedDescription.UnsetValue )
          {
            //Unknown description, dont create more.
            break;
          }

          data = propDesc.OldValue;
        }
        else
        {
          data = newPath[j].Data;
        }

        items[ j ] = new GroupDataItem( data );
        i = j + 1;
      }

      if( ( i == groupDescriptions.Length ) && ( i == ( newPath.Depth + 1 ) ) )
      {
        //if we could create the entire path, maybe it means that no group add been modified (dangling path modifications)
        items[ i ] = newPath[ i ];
        i++;
      }

      return new DataPath( items, i );
    }

    /// <summary>
    /// Treats a path and its ancestors as bounds: with firstBound a group sorts before all of its
    /// descendants, otherwise after them, so BinarySearch never finds an exact match.
    /// </summary>
    private class BoundComparer : IComparer<DataPath>
    {
      private readonly IContextualCompareHelper m_comparer;
      private readonly DataSourceContext m_context;
      private readonly int m_boundValue;

      internal BoundComparer( IContextualCompareHelper comparer, DataSourceContext context, bool firstBound )
      {
        m_comparer = comparer;
        m_context = context;
        m_boundValue = firstBound ? -1 : 1;
      }

      public int Compare( DataPath x, DataPath y )
      {
        //If one is the Ancestor of another, then it is infinitely smaller/greater than it.
        if( object.ReferenceEquals( x, y ) || x.IsAncestorOf( y ) )
          return m_boundValue;

        if( y.IsAncestorOf( x ) )
          return -m_boundValue;

        return m_comparer.Compare( m_context, x, y );
      }
    }
  }
}
