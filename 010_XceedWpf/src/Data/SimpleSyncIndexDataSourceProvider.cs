/*
 * Turns a set of plain overridable methods into the indexed query pipeline. The sealed
 * Execute*Query overrides unpack each parameter object, pick the filtered or unfiltered overload,
 * and wrap what the subclass returns in a result object. A subclass must supply Count and both
 * GetRange overloads. Counting by filter group, group counts, stats and find default to throwing
 * NotSupportedException. The constructor checks the concrete type once, through
 * DataUtils.IsMethodImplemented, for those optional methods and stores the answers in four flags
 * that the Can* properties report. Filter-group values are paired with sort properties by position
 * before they reach the subclass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  public abstract class SimpleSyncIndexDataSourceProvider : SyncIndexDataSourceProvider
  {
    /// <summary>
    /// Total number of items without any filter; it is also the total reported by every data query.
    /// </summary>
    protected abstract long Count
    {
      get;
    }

    /// <summary>
    /// Used when a data query has no sort; receives the query's skip as index and its take as
    /// count.
    /// </summary>
    protected abstract IEnumerable GetRange( long index, int count );

    /// <summary>
    /// Used when a data query carries a sort; receives the query's sort descriptions together with
    /// the same skip and take values.
    /// </summary>
    protected abstract IEnumerable GetRange( IEnumerable<SortDescription> sortOrder, long index, int count );

    protected SimpleSyncIndexDataSourceProvider()
      : base()
    {
      // GetType already returns the concrete subclass here, so the flags reflect the final type's
      // overrides even though its own constructor has not run yet.
      this.InitializeFeatures();
    }

    /// <summary>
    /// True only when GetCount is implemented, plus the filtered group-count and filtered stat
    /// overloads for whichever of those features is enabled.
    /// </summary>
    public override bool CanFilterGroup
    {
      get
      {
        return m_canFilterGroup;
      }
    }

    public override bool CanFind
    {
      get
      {
        return m_canFind;
      }
    }

    public override bool CanGroupCount
    {
      get
      {
        return m_canGroupCount;
      }
    }

    public override bool CanCalculateStats
    {
      get
      {
        return m_canCalculateStats;
      }
    }

    /// <summary>
    /// Optional: counts the items matching the leading field values of a filter group. Left
    /// unimplemented, CanFilterGroup stays false.
    /// </summary>
    protected virtual long GetCount( IEnumerable<FieldValue> fieldValues )
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Optional, and only reported as supported when Find is also implemented.
    /// </summary>
    protected virtual IEnumerable<long> GetGroupCount( IEnumerable<SortDescription> sortOrder, long index, int count )
    {
      throw new NotSupportedException();
    }

    protected virtual IEnumerable<long> GetGroupCount( IEnumerable<SortDescription> sortOrder, IEnumerable<FieldValue> fieldValues, long index, int count )
    {
      throw new NotSupportedException();
    }

    protected virtual StatResult GetStatResult( StatFunction statFunction )
    {
      throw new NotSupportedException();
    }

    protected virtual StatResult GetStatResult( StatFunction statFunction, IEnumerable<FieldValue> fieldValues )
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Optional; implementing it alone sets CanFind, and it is also a prerequisite for
    /// CanGroupCount.
    /// </summary>
    protected virtual FindResult Find( IEnumerable<SortDescription> sortOrder, IEnumerable<FindValue> fieldValues, FindPosition position )
    {
      throw new NotSupportedException();
    }

    protected sealed override CountQueryResult ExecuteCountQuery( CountQueryParameters queryParameters )
    {
      long count;

      // With a filter group, only the matching items are counted through GetCount; without one,
      // the unfiltered Count is used.
      if( queryParameters.FilterGroup != null )
      {
        // ToList evaluates the lazy Zip once and passes a List to the subclass. Example: sort
        // [Country, City] with the single value "CA" yields one FieldValue (Country, "CA"),
        // because Zip stops at the shorter sequence.
        var fieldValues = this.GetFieldValues( queryParameters.Sort.SortDescriptions, queryParameters.FilterGroup.Values ).ToList();
        count = this.GetCount( fieldValues );
      }
      else
      {
        count = this.Count;
      }

      return new CountQueryResult( count );
    }

    protected sealed override DataQueryResult ExecuteDataQuery( DataQueryParameters queryParameters )
    {
      var sortOrder = ( queryParameters.Sort != null ) ? queryParameters.Sort.SortDescriptions : null;
      // A missing Skip means starting at 0, and a missing Take means int.MaxValue, so everything
      // from the start index onward is requested.
      var skip = ( queryParameters.Skip != null ) ? queryParameters.Skip.Count : 0;
      var take = ( queryParameters.Take != null ) ? queryParameters.Take.Count : int.MaxValue;

      IEnumerable items;
      if( sortOrder != null )
      {
        items = this.GetRange( sortOrder, skip, take );
      }
      else
      {
        items = this.GetRange( skip, take );
      }


      // The total is the unfiltered Count, independent of skip and take. For example, skip 20 and
      // take 10 on 1000 items returns up to 10 items with a total of 1000.
      var count = this.Count;
      return new DataQueryResult( items, null, count );
    }

    protected sealed override FindQueryResult ExecuteFindQuery( FindQueryParameters queryParameters )
    {
      var sortOrder = queryParameters.Sort.SortDescriptions;
      var fieldValues = queryParameters.Find.Values;
      var position = queryParameters.Find.Position;

      // When Find is not overridden this throws NotSupportedException, matching CanFind being
      // false in that case.
      var findResult = this.Find( sortOrder, fieldValues, position );

      return new FindQueryResult( findResult );
    }

    protected sealed override GroupCountQueryResult ExecuteGroupCountQuery( GroupCountQueryParameters queryParameters )
    {
      var sortOrder = queryParameters.Sort.SortDescriptions;

      IEnumerable<long> groupCount;
      var skip = ( queryParameters.Skip != null ) ? queryParameters.Skip.Count : 0;
      var take = queryParameters.Take.Count;

      // Filtered groups go to the four-argument overload, whose support is part of the
      // CanFilterGroup check.
      if( queryParameters.FilterGroup != null )
      {
        var fieldValues = this.GetFieldValues( queryParameters.Sort.SortDescriptions, queryParameters.FilterGroup.Values ).ToList();

        groupCount = this.GetGroupCount( sortOrder, fieldValues, skip, take );
      }
      else
      {
        groupCount = this.GetGroupCount( sortOrder, skip, take );
      }

      return new GroupCountQueryResult( groupCount );
    }

    protected sealed override StatQueryResult ExecuteStatQuery( StatQueryParameters queryParameters )
    {
      var statFunction = queryParameters.Function.StatFunction;
      StatResult statResult;

      // Exceptions thrown here, including the default NotSupportedException, leave this method;
      // SyncIndexDataSourceProvider turns them into a StatResult carrying the exception.
      if( queryParameters.FilterGroup != null )
      {
        var fieldValues = this.GetFieldValues( queryParameters.Sort.SortDescriptions, queryParameters.FilterGroup.Values ).ToList();
        statResult = this.GetStatResult( statFunction, fieldValues );
      }
      else
      {
        statResult = this.GetStatResult( statFunction );
      }

      return new StatQueryResult( statResult );
    }

    private IEnumerable<FieldValue> GetFieldValues( IEnumerable<SortDescription> sortOrder, IEnumerable<FilterGroupValue> values )
    {
      // Pairs the i-th sort property with the i-th filter-group value; any extra items on either
      // side are dropped.
      return sortOrder.Zip( values, ( sort, value ) => new FieldValue( sort.PropertyName, value.Value ) );
    }

    private void InitializeFeatures()
    {
      // Each check hands a call of one optional method, which identifies that method, together
      // with the concrete type to DataUtils.IsMethodImplemented.
      var dataProviderType = this.GetType();

      //  Check feature supported for custom data provider implementation
      var providerSupportsGetCount = Xceed.Wpf.Data.DataUtils.IsMethodImplemented(
        Xceed.Wpf.Data.DataUtils.GetMethodDefinition<IEnumerable<FieldValue>, long>( fieldValues => this.GetCount( fieldValues ) ), dataProviderType );

      var providerSupportsGetGroupCount = Xceed.Wpf.Data.DataUtils.IsMethodImplemented(
        Xceed.Wpf.Data.DataUtils.GetMethodDefinition<IEnumerable<SortDescription>, long, int, IEnumerable<long>>( ( sortOrder, index, count ) => this.GetGroupCount( sortOrder, index, count ) ), dataProviderType );

      var providerSupportsGetGroupCountT = Xceed.Wpf.Data.DataUtils.IsMethodImplemented(
        Xceed.Wpf.Data.DataUtils.GetMethodDefinition<IEnumerable<SortDescription>, IEnumerable<FieldValue>, long, int, IEnumerable<long>>( ( sortOrder, fieldValues, index, count ) => this.GetGroupCount( sortOrder, fieldValues, index, count ) ), dataProviderType );

      var providerSupportsGetStatResult = Xceed.Wpf.Data.DataUtils.IsMethodImplemented(
        Xceed.Wpf.Data.DataUtils.GetMethodDefinition<StatFunction, StatResult>( statFunction => this.GetStatResult( statFunction ) ), dataProviderType );

      var providerSupportsGetStatResultT = Xceed.Wpf.Data.DataUtils.IsMethodImplemented(
        Xceed.Wpf.Data.DataUtils.GetMethodDefinition<StatFunction, IEnumerable<FieldValue>, StatResult>( ( statFunction, fieldValues ) => this.GetStatResult( statFunction, fieldValues ) ), dataProviderType );

      var providerSupportsFind = Xceed.Wpf.Data.DataUtils.IsMethodImplemented(
        Xceed.Wpf.Data.DataUtils.GetMethodDefinition<IEnumerable<SortDescription>, IEnumerable<FindValue>, FindPosition, FindResult>( ( sortOrder, findValues, position ) => this.Find( sortOrder, findValues, position ) ), dataProviderType );

      m_canFind = providerSupportsFind;
      // Group counts also require Find, so a provider overriding GetGroupCount alone still reports
      // CanGroupCount as false.
      m_canGroupCount = m_canFind && providerSupportsGetGroupCount;
      m_canCalculateStats = providerSupportsGetStatResult;


      // Example: with GetCount, Find and the unfiltered GetGroupCount implemented but not the
      // filtered one, CanGroupCount is true and CanFilterGroup is false. When group counts and
      // stats are both off, GetCount alone is enough.
      m_canFilterGroup =
        ( providerSupportsGetCount
        && ( !m_canGroupCount || providerSupportsGetGroupCountT )
        && ( !m_canCalculateStats || providerSupportsGetStatResultT ) );
    }

    #region Private Fields

    /// <summary>
    /// Assigned only by InitializeFeatures during construction and only read afterwards.
    /// </summary>
    private bool m_canFilterGroup;
    private bool m_canFind;
    private bool m_canGroupCount;
    private bool m_canCalculateStats;

    #endregion
  }
}
