/*
 * Tracks, for each grouping level, which groups are expanded or collapsed, and answers whether a
 * given group path is collapsed. Each level has one IGroupCollection at index level - 1. That
 * collection holds the group paths whose state differs from the level's IsCollapsedByDefault. When
 * built from an observable GroupDescription list, any change to that list validates the
 * descriptions, replaces every level with a fresh GroupCollection and raises a Reset
 * CollectionChanged. Collapse and expand notifications from each level are re-raised as
 * ExpansionChanging and ExpansionChanged, tagged with either the target path or the level number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Exposed as a read-only list of levels; every mutating IList and ICollection member throws
  /// NotSupportedException.
  /// </summary>
  internal sealed class GroupLevelCollection :
    IList<IGroupCollection>,
    ICollection,
    INotifyCollectionChanged
  {
    #region Private Members

    /// <summary>
    /// Only set by the description-based constructor; its CollectionChanged drives the rebuild of
    /// all levels.
    /// </summary>
    private readonly ObservableCollection<GroupDescription> m_groupDescriptions;
    /// <summary>
    /// Position i holds the state for grouping level i + 1, so a path of depth 2 is looked up at
    /// index 1.
    /// </summary>
    private readonly IList<IGroupCollection> m_groupCollections = new List<IGroupCollection>( 0 );
    /// <summary>
    /// Every read or rebuild of m_groupCollections takes this lock, and SyncRoot exposes it to
    /// callers.
    /// </summary>
    private readonly object m_syncRoot = new object();

    #endregion

    #region Constructor

    /// <summary>
    /// The initial descriptions are not validated here; ValidateGroupDescription only runs when the
    /// description list later changes.
    /// </summary>
    internal GroupLevelCollection( ObservableCollection<GroupDescription> groupDescriptions )
    {
      m_groupDescriptions = groupDescriptions;
      m_groupDescriptions.CollectionChanged
        += OnGroupDescriptionsCollectionChanged;

      // The Select is lazy and is enumerated once inside ResetGroupCollections, so each
      // description yields exactly one new GroupCollection.
      IEnumerable<IGroupCollection> groupCollections =
        groupDescriptions
        .Select( gd => new GroupCollection() )
        .Cast<IGroupCollection>();

      this.ResetGroupCollections( groupCollections );
    }

    /// <summary>
    /// Levels supplied this way are never rebuilt, because no description list is observed.
    /// </summary>
    internal GroupLevelCollection( IEnumerable<IGroupCollection> groupCollections )
    {
      this.ResetGroupCollections( groupCollections );
    }

    #endregion

    #region Events

    /// <summary>
    /// Null arguments are ignored, and the handler is copied to a local first so that an
    /// unsubscribe on another thread between the check and the call cannot cause a null invocation.
    /// </summary>
    private void OnExpansionChanging( ExpansionChangedEventArgs e )
    {
      if( e == null )
        return;

      EventHandler<ExpansionChangedEventArgs> groupExpandedStatePropertyChanging
        = this.ExpansionChanging;

      if( groupExpandedStatePropertyChanging != null )
      {
        groupExpandedStatePropertyChanging.Invoke( this, e );
      }
    }

    /// <summary>
    /// Raised before a level applies a collapse or expand, from that level's CollectionChanging.
    /// </summary>
    internal event EventHandler<ExpansionChangedEventArgs> ExpansionChanging;

    private void OnExpansionChanged( ExpansionChangedEventArgs e )
    {
      if( e == null )
        return;

      EventHandler<ExpansionChangedEventArgs> groupExpandedStatePropertyChanged
        = this.ExpansionChanged;

      if( groupExpandedStatePropertyChanged != null )
      {
        groupExpandedStatePropertyChanged.Invoke( this, e );
      }
    }

    /// <summary>
    /// Raised after a level has applied a collapse or expand, from that level's CollectionChanged.
    /// </summary>
    internal event EventHandler<ExpansionChangedEventArgs> ExpansionChanged;

    #endregion

    #region Internal Methods

    /// <summary>
    /// A path is collapsed if any of its ancestor group levels is collapsed, checked from level 1
    /// downward. Levels deeper than the number of grouping levels are not checked. Each checked
    /// ancestor must end in a GroupDataItem, or IsCollapsedAtTargetLevel throws.
    /// </summary>
    internal bool IsCollapsed( DataPath dataPath )
    {
      if( dataPath == null )
        throw new ArgumentNullException( "dataPath" );

      lock( this.SyncRoot )
      {
        int depth = Math.Min( dataPath.Depth, m_groupCollections.Count );

        for( int level = 1 ; level <= depth ; level++ )
        {
          if( this.IsCollapsedAtTargetLevel( dataPath, level ) )
            return true;
        }
      }

      return false;
    }

    internal bool IsCollapsedAtTargetLevel( DataPath dataPath, int level )
    {
      if( dataPath == null )
        throw new ArgumentNullException( "dataPath" );

      if( ( level <= 0 ) || ( level > dataPath.Depth ) )
      {
        throw new ArgumentException(
          "The level must be greater than or equal to one and lesser than or equal to dataPath.Depth.",
          "level" );
      }

      lock( this.SyncRoot )
      {
        if( level > m_groupCollections.Count )
        {
          throw new ArgumentException(
            @"The specified level is higher than the number of group level.",
            "level" );
        }

        // A level below the path's own depth is checked through the ancestor path truncated to
        // that depth.
        DataPath targetPath = dataPath.Depth == level
          ? dataPath
          : dataPath.CreateAncestorOrSamePath( level );

        if( !( targetPath.LastChild is GroupDataItem ) )
        {
          throw new ArgumentException(
            @"The specified path must refer to a GroupDataItem instance.",
            "dataPath" );
        }

        IGroupCollection groupLevelManager = m_groupCollections[ level - 1 ];

        // The level collection stores exceptions to its default. For example, with
        // IsCollapsedByDefault true, a path absent from the collection gives true != false, so it
        // is collapsed; a path present gives true != true, so it is expanded.
        return groupLevelManager.IsCollapsedByDefault != groupLevelManager.Contains( targetPath );
      }
    }

    /// <summary>
    /// Returns the 1-based depth of the shallowest collapsed group on the path, or 0 if none is
    /// collapsed. Unlike IsCollapsed, it stops at the first element that is not a GroupDataItem
    /// instead of letting IsCollapsedAtTargetLevel throw.
    /// </summary>
    internal int GetCollapsedDepth( DataPath dataPath )
    {
      if( dataPath == null )
        throw new ArgumentNullException( "dataPath" );

      lock( this.SyncRoot )
      {
        int depth = Math.Min( dataPath.Depth, m_groupCollections.Count );

        for( int level = 0 ; level < depth ; level++ )
        {
          // The path indexer is 0-based, while levels are 1-based; hence targetLevel = level + 1.
          if( !( dataPath[ level ] is GroupDataItem ) )
            break;

          int targetLevel = level + 1;

          if( this.IsCollapsedAtTargetLevel( dataPath, targetLevel ) )
            return targetLevel;
        }
      }

      return 0;
    }

    /// <summary>
    /// The enumerator walks m_groupCollections directly and holds no lock while doing so.
    /// </summary>
    internal IEnumerator<GroupExpansionState> GetGroupExpansionStateEnumerator()
    {
      return new GroupExpansionStateEnumerator( m_groupCollections );
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Throws for a PropertyGroupDescription that has a Converter, for a DataGroupDescription that
    /// has a SortComparer, and for any other description type.
    /// </summary>
    private static void ValidateGroupDescription( GroupDescription groupDescription )
    {
      if( groupDescription is PropertyGroupDescription )
      {
        if( ( ( PropertyGroupDescription )groupDescription ).Converter != null )
        {
          throw new InvalidOperationException( "IValueConverters are not supported when using a virtualized data source." );
        }
      }
      else if( groupDescription is DataGroupDescription )
      {
        if( ( ( DataGroupDescription )groupDescription ).SortComparer != null )
        {
          throw new InvalidOperationException( "SortComparers are not supported when using a virtualized data source." );
        }
      }
      else
      {
        throw new InvalidOperationException( "Only PropertyGroupDescription and DataGroupDescription instances are supported." );
      }
    }

    /// <summary>
    /// Old levels are unsubscribed before the list is cleared, so a discarded collection can no
    /// longer raise expansion events through this instance.
    /// </summary>
    private void ResetGroupCollections( IEnumerable<IGroupCollection> groupCollections )
    {
      // Unwire the existing IGroupCollection instances.
      foreach( IGroupCollection item in m_groupCollections )
      {
        item.CollectionChanging
          -= this.OnGroupCollectionChanging;

        item.CollectionChanged
          -= this.OnGroupCollectionChanged;
      }

      m_groupCollections.Clear();

      // Initialize the new collection.
      foreach( IGroupCollection item in groupCollections )
      {
        item.CollectionChanging
          += this.OnGroupCollectionChanging;

        item.CollectionChanged
          += this.OnGroupCollectionChanged;

        m_groupCollections.Add( item );
      }
    }

    /// <summary>
    /// Finds the sender's level by its position in m_groupCollections. Single-group actions carry
    /// the target path, while the All actions carry the level number.
    /// </summary>
    private ExpansionChangedEventArgs CreateExpansionChangedEventArgs( IGroupCollection sender, GroupCollectionChangedEventArgs e )
    {
      if( sender == null )
        throw new ArgumentNullException( "sender" );

      if( e == null )
        throw new ArgumentNullException( "e" );

      int level;
      lock( this.SyncRoot )
      {
        level = ( 1 + m_groupCollections.IndexOf( sender ) );
      }

      // IndexOf returns -1 for a sender that is not one of the current levels, which gives level 0
      // and is treated as an internal error.
      if( level <= 0 )
        throw new DataInternalException();

      DataPath targetPath = e.Target as DataPath;

      switch( e.Action )
      {
        case GroupCollectionChangedAction.Collapse:
          return new ExpansionChangedEventArgs( ExpansionAction.Collapse, targetPath );

        case GroupCollectionChangedAction.CollapseAll:
          return new ExpansionChangedEventArgs( ExpansionAction.CollapseAll, level );

        case GroupCollectionChangedAction.Expand:
          return new ExpansionChangedEventArgs( ExpansionAction.Expand, targetPath );

        case GroupCollectionChangedAction.ExpandAll:
          return new ExpansionChangedEventArgs( ExpansionAction.ExpandAll, level );

        default:
          throw new DataInternalException();
      }
    }

    /// <summary>
    /// Any change to the descriptions, of whatever kind, rebuilds all levels, so earlier expansion
    /// state is discarded.
    /// </summary>
    private void OnGroupDescriptionsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      lock( this.SyncRoot )
      {
        IEnumerable<GroupDescription> groupDescriptions
          = sender as IEnumerable<GroupDescription>;

        if( groupDescriptions == null )
          return;

        // Validation runs on every description before the reset, so one invalid entry throws and
        // leaves the existing levels in place.
        foreach( GroupDescription groupDescription in groupDescriptions )
        {
          ValidateGroupDescription( groupDescription );
        }

        IEnumerable<IGroupCollection> groupCollections =
          groupDescriptions
          .Select( gd => new GroupCollection() )
          .Cast<IGroupCollection>();

        this.ResetGroupCollections( groupCollections );
      }

      // Raised after the lock is released, so handlers do not run while holding SyncRoot.
      this.OnCollectionChanged();
    }

    /// <summary>
    /// A sender that is not an IGroupCollection becomes null here, and
    /// CreateExpansionChangedEventArgs then throws ArgumentNullException.
    /// </summary>
    private void OnGroupCollectionChanging( object sender, GroupCollectionChangedEventArgs e )
    {
      this.OnExpansionChanging( this.CreateExpansionChangedEventArgs( sender as IGroupCollection, e ) );
    }

    private void OnGroupCollectionChanged( object sender, GroupCollectionChangedEventArgs e )
    {
      this.OnExpansionChanged( this.CreateExpansionChangedEventArgs( sender as IGroupCollection, e ) );
    }

    #endregion

    /// <summary>
    /// Flattens the paths of every level into one sequence, moving to the next level when the
    /// current level's paths run out.
    /// </summary>
    private class GroupExpansionStateEnumerator : IEnumerator<GroupExpansionState>
    {
      #region Private Members

      /// <summary>
      /// Null before the first MoveNext, between levels and after the end.
      /// </summary>
      private IEnumerator<DataPath> m_groupsEnumerator;
      private readonly IEnumerator<IGroupCollection> m_groupCollectionsEnumerator;

      #endregion

      #region Constructors

      internal GroupExpansionStateEnumerator( IEnumerable<IGroupCollection> groupCollections )
      {
        if( groupCollections == null )
          throw new ArgumentNullException( "groupCollections" );

        m_groupCollectionsEnumerator = groupCollections.GetEnumerator();
      }

      #endregion

      #region IEnumerator<GroupExpansionState>

      public GroupExpansionState Current
      {
        get
        {
          if( m_groupsEnumerator == null )
            throw new InvalidOperationException();

          // Entries are exceptions to the level default, so a stored path on a
          // collapsed-by-default level is reported as Expanded, and otherwise as Collapsed.
          GroupState stateToUse = m_groupCollectionsEnumerator.Current.IsCollapsedByDefault
            ? GroupState.Expanded
            : GroupState.Collapsed;

          return new GroupExpansionState( m_groupsEnumerator.Current, stateToUse );
        }
      }

      public void Dispose()
      {
        if( m_groupsEnumerator != null )
        {
          m_groupsEnumerator.Dispose();
        }

        m_groupCollectionsEnumerator.Dispose();
      }

      /// <summary>
      /// Loops so that levels with no stored paths are skipped. It returns false once the last
      /// level is exhausted.
      /// </summary>
      public bool MoveNext()
      {
        while( true )
        {
          if( m_groupsEnumerator == null )
          {
            if( !m_groupCollectionsEnumerator.MoveNext() )
              break;

            m_groupsEnumerator = m_groupCollectionsEnumerator.Current.GetEnumerator();
          }

          if( m_groupsEnumerator.MoveNext() )
            return true;

          m_groupsEnumerator = null;
        }

        return false;
      }

      /// <summary>
      /// Disposes any inner enumerator and rewinds the outer one, so the next MoveNext starts again
      /// at level 1.
      /// </summary>
      public void Reset()
      {
        if( m_groupsEnumerator != null )
        {
          m_groupsEnumerator.Dispose();
        }

        m_groupsEnumerator = null;

        m_groupCollectionsEnumerator.Reset();
      }

      object IEnumerator.Current
      {
        get
        {
          return this.Current;
        }
      }

      #endregion
    }

    #region IList<IGroupCollection> Members

    /// <summary>
    /// Reads are locked; assigning a level is not supported.
    /// </summary>
    public IGroupCollection this[ int index ]
    {
      get
      {
        lock( this.SyncRoot )
        {
          return m_groupCollections[ index ];
        }
      }
      set
      {
        // Not supported.
        throw new NotSupportedException();
      }
    }

    public int IndexOf( IGroupCollection item )
    {
      lock( this.SyncRoot )
      {
        return m_groupCollections.IndexOf( item );
      }
    }

    void IList<IGroupCollection>.Insert( int index, IGroupCollection item )
    {
      // Not supported.
      throw new NotSupportedException();
    }

    void IList<IGroupCollection>.RemoveAt( int index )
    {
      // Not supported.
      throw new NotSupportedException();
    }

    #endregion

    #region ICollection<IGroupCollection> Members

    public bool IsReadOnly
    {
      get
      {
        return true;
      }
    }

    public int Count
    {
      get
      {
        lock( this.SyncRoot )
        {
          return m_groupCollections.Count;
        }
      }
    }

    public bool Contains( IGroupCollection item )
    {
      lock( this.SyncRoot )
      {
        return m_groupCollections.Contains( item );
      }
    }

    public void CopyTo( IGroupCollection[] array, int arrayIndex )
    {
      lock( this.SyncRoot )
      {
        m_groupCollections.CopyTo( array, arrayIndex );
      }
    }

    void ICollection<IGroupCollection>.Clear()
    {
      // Not supported.
      throw new NotSupportedException();
    }

    void ICollection<IGroupCollection>.Add( IGroupCollection item )
    {
      // Not supported.
      throw new NotSupportedException();
    }

    bool ICollection<IGroupCollection>.Remove( IGroupCollection item )
    {
      // Not supported.
      throw new NotSupportedException();
    }

    #endregion

    #region ICollection Members

    /// <summary>
    /// The same object this class locks internally, so a caller that locks it can read several
    /// members consistently.
    /// </summary>
    public object SyncRoot
    {
      get
      {
        return m_syncRoot;
      }
    }

    /// <summary>
    /// Reports true because each member that touches m_groupCollections takes SyncRoot.
    /// </summary>
    bool ICollection.IsSynchronized
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Locks both this collection and the target array. Array.SetValue throws if the array is too
    /// short from index or cannot hold IGroupCollection.
    /// </summary>
    void ICollection.CopyTo( Array array, int index )
    {
      if( array == null )
        throw new ArgumentNullException( "array" );

      lock( this.SyncRoot )
      {
        lock( array.SyncRoot )
        {
          int itemIndex = index;

          foreach( IGroupCollection groupCollection in m_groupCollections )
          {
            array.SetValue( groupCollection, itemIndex );
            itemIndex++;
          }
        }
      }
    }

    #endregion

    #region IEnumerable<IGroupCollection> Members

    /// <summary>
    /// Returns the live list's enumerator without taking SyncRoot.
    /// </summary>
    public IEnumerator<IGroupCollection> GetEnumerator()
    {
      return m_groupCollections.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return ( ( IEnumerable<IGroupCollection> )this ).GetEnumerator();
    }

    #endregion

    #region INotifyCollectionChanged Implementation

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    /// Always reports Reset, because a description change replaces every level at once.
    /// </summary>
    private void OnCollectionChanged()
    {
      NotifyCollectionChangedEventHandler eventHandler = this.CollectionChanged;
      if( eventHandler != null )
      {
        NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset );
        eventHandler( this, e );
      }
    }

    #endregion
  }
}
