/*
 * The first constructor builds the three sub-contexts from handlers. The second constructor
 * rejects null sub-contexts and copies the primary keys into a new list, or uses an empty list
 * when the keys are null. Every other property reads through to a sub-context. Equals compares the
 * sub-contexts with their own Equals and the primary keys in order, while GetHashCode combines
 * only the sub-context hashes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A snapshot of the grouping, sorting and filtering a query runs with, plus the primary keys
  /// that complete the sort order so that every item has a unique place.
  /// </summary>
  internal sealed class DataSourceContext
  {
    internal DataSourceContext( GroupHandler groupHandler, SortingHandler sortHandler, FilteringHandler filterHandler, IEnumerable<SortDescription> primaryKeys )
      : this( new DataSourceGroupContext( groupHandler ), new DataSourceSortContext( sortHandler ), new DataSourceFilterContext( filterHandler ), primaryKeys )
    {
    }

    internal DataSourceContext( DataSourceGroupContext groupContext, DataSourceSortContext sortContext, DataSourceFilterContext filterContext, IEnumerable<SortDescription> primaryKeys )
    {
      if( groupContext == null )
        throw new ArgumentNullException( "groupContext" );

      if( sortContext == null )
        throw new ArgumentNullException( "sortContext" );

      if( filterContext == null )
        throw new ArgumentNullException( "filterContext" );

      m_groupContext = groupContext;
      m_sortContext = sortContext;
      m_filterContext = filterContext;
      // Because the keys are copied, later changes to the passed sequence do not alter this
      // context. Null keys give an empty list, so m_primaryKeys is never null.
      m_primaryKeys = ( primaryKeys != null ) ? primaryKeys.ToList() : new List<SortDescription>();
    }

    internal DataSourceGroupContext GroupContext
    {
      get
      {
        return m_groupContext;
      }
    }

    internal DataSourceSortContext SortContext
    {
      get
      {
        return m_sortContext;
      }
    }

    internal DataSourceFilterContext FilterContext
    {
      get
      {
        return m_filterContext;
      }
    }

    internal IEnumerable<SortDescription> PrimaryKeys
    {
      get
      {
        return m_primaryKeys;
      }
    }

    internal IList<SortDescription> SortDescriptions
    {
      get
      {
        return m_sortContext.SortDescriptions;
      }
    }

    internal IList<GroupDescription> GroupDescriptions
    {
      get
      {
        return m_groupContext.GroupDescriptions;
      }
    }

    internal GroupLevelCollection GroupCollections
    {
      get
      {
        return m_groupContext.GroupCollections;
      }
    }

    internal GroupCountPolicy GroupCountPolicy
    {
      get
      {
        return m_groupContext.GroupCountPolicy;
      }
    }

    internal Predicate<object> Filter
    {
      get
      {
        return m_filterContext.Filter;
      }
    }

    /// <summary>
    /// FilterPredicate returns the same m_filterContext.Filter as Filter.
    /// </summary>
    internal Predicate<object> FilterPredicate
    {
      get
      {
        return m_filterContext.Filter;
      }
    }

    internal FilterExpressionBase FilterExpression
    {
      get
      {
        return m_filterContext.FilterExpression;
      }
    }

    /// <summary>
    /// The group levels first, then the other sort descriptions.
    /// </summary>
    internal IEnumerable<SortDescription> GetCurrentSortOrder()
    {
      // An empty sequence stands in for the primary keys here. This is the only difference from
      // GetCurrentCompleteSortOrder.
      return DataUtils.GetSortOrder( m_groupContext.GroupNames, m_sortContext.SortDescriptions, Enumerable.Empty<SortDescription>() );
    }

    /// <summary>
    /// The current sort order completed by the primary keys.
    /// </summary>
    internal IEnumerable<SortDescription> GetCurrentCompleteSortOrder()
    {
      return DataUtils.GetSortOrder( m_groupContext.GroupNames, m_sortContext.SortDescriptions, m_primaryKeys );
    }

    public override int GetHashCode()
    {
      // The three sub-context hashes are combined with XOR, and the primary keys are left out.
      // Contexts that differ only in their keys therefore share a hash code but are not Equal.
      return m_groupContext.GetHashCode() ^ m_sortContext.GetHashCode() ^ m_filterContext.GetHashCode();
    }

    public override bool Equals( object obj )
    {
      var context = obj as DataSourceContext;
      if( context == null )
        return false;

      // SequenceEqual is order-sensitive: keys [A, B] and [B, A] make two contexts unequal.
      return object.Equals( m_groupContext, context.m_groupContext )
          && object.Equals( m_sortContext, context.m_sortContext )
          && object.Equals( m_filterContext, context.m_filterContext )
          && m_primaryKeys.SequenceEqual( context.m_primaryKeys );
    }

    /// <summary>
    /// The fields are readonly and set only by the second constructor, which the first constructor
    /// chains to.
    /// </summary>
    private readonly DataSourceGroupContext m_groupContext;
    private readonly DataSourceSortContext m_sortContext;
    private readonly DataSourceFilterContext m_filterContext;
    private readonly List<SortDescription> m_primaryKeys;
  }
}
