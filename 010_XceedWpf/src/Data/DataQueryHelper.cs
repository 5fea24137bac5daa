/*
 * Holds the inputs and outputs of count and data queries, and a context object for comparing query
 * states. The two parameter structs check in their internal constructors that any jump comes with
 * a sort holding at least as many descriptions as jump values. DataQueryParameters also refuses an
 * item jump and a jump together. DataQueryContext copies a query's sort, filters and source size,
 * caches its hash on first use, and offers strict equality plus a looser similarity test that
 * accepts a sort whose directions are all reversed. The result classes carry the returned data and
 * optional counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Xceed.Wpf.Data
{
  public struct CountQueryParameters
  {
    /// <summary>
    /// Two sort descriptions allow one or two jump values, but three throw. A filter group follows
    /// the same rule, except that a null sort counts as zero descriptions, so a filter group with
    /// one or more values and no sort throws.
    /// </summary>
    internal CountQueryParameters( SortRequest sort, FilterRequest filter, JumpRequest jump, FilterGroupRequest filterGroup )
      : this()
    {
      if( jump != null )
      {
        if( sort == null )
          throw new ArgumentNullException( "sort" );

        if( sort.SortDescriptions.Count < jump.Values.Count )
          throw new DataInternalException();
      }

      if( filterGroup != null )
      {
        int sortDescriptionsCount = ( sort != null ) ? sort.SortDescriptions.Count : 0;

        if( sortDescriptionsCount < filterGroup.Values.Count )
          throw new DataInternalException();
      }

      this.Sort = sort;
      this.Filter = filter;
      this.Jump = jump;
      this.FilterGroup = filterGroup;
    }

    public SortRequest Sort
    {
      get;
      private set;
    }

    public FilterRequest Filter
    {
      get;
      private set;
    }

    public JumpRequest Jump
    {
      get;
      private set;
    }

    public FilterGroupRequest FilterGroup
    {
      get;
      private set;
    }
  }

  public sealed class CountQueryResult
  {
    public CountQueryResult( long count )
    {
      // Zero is accepted; only negative counts are rejected.
      if( count < 0 )
        throw new ArgumentOutOfRangeException( "count", "count must be greater than or equal to zero." );

      m_count = count;
    }

    public long Count
    {
      get
      {
        return m_count;
      }
    }

    private long m_count;
  }

  internal class DataQueryContext
  {
    /// <summary>
    /// The sort descriptions are copied into a new read-only list, and null becomes an empty list.
    /// SortDescriptions is therefore never null, and later changes to the caller's sequence do not
    /// reach this context.
    /// </summary>
    internal DataQueryContext( IEnumerable<SortDescription> sortDescriptions, Predicate<object> filterPredicate, FilterExpressionBase filterExpression, long dataSourceSize )
    {
      if( dataSourceSize < 0 )
        throw new ArgumentOutOfRangeException( "dataSourceSize", "dataSourceSize must be greater than or equal to zero." );

      this.FilterPredicate = filterPredicate;
      this.FilterExpression = filterExpression;
      this.DataSourceSize = dataSourceSize;

      IList<SortDescription> newSortDescriptions =
        ( sortDescriptions != null ) ?
        sortDescriptions.ToList() :
        new List<SortDescription>( 0 );

      this.SortDescriptions = new ReadOnlyCollection<SortDescription>( newSortDescriptions );
    }

    internal Predicate<object> FilterPredicate
    {
      get;
      private set;
    }

    internal FilterExpressionBase FilterExpression
    {
      get;
      private set;
    }

    internal IList<SortDescription> SortDescriptions
    {
      get;
      private set;
    }

    internal long DataSourceSize
    {
      get;
      private set;
    }

    /// <summary>
    /// Set to true only by the private constructor used for None. It tells None apart from an
    /// otherwise identical context that has an empty sort, null filters and size 0.
    /// </summary>
    private bool IsNoneContext
    {
      get;
      set;
    }

    /// <summary>
    /// Computed once and stored in m_hashCode. This holds because every input is set only during
    /// construction. A null predicate or expression adds nothing instead of adding a term. Each
    /// sort description is folded in turn, so the same descriptions in a different order give a
    /// different hash.
    /// </summary>
    private int HashCode
    {
      get
      {
        if( !m_hashCode.HasValue )
        {
          var hashCode = 17;
          var multiplier = 37;

          hashCode = ( hashCode * multiplier ) + this.IsNoneContext.GetHashCode();
          hashCode = ( hashCode * multiplier ) + this.DataSourceSize.GetHashCode();

          if( this.FilterPredicate != null )
            hashCode = ( hashCode * multiplier ) + this.FilterPredicate.GetHashCode();

          if( this.FilterExpression != null )
            hashCode = ( hashCode * multiplier ) + this.FilterExpression.GetHashCode();

          foreach( var sortDescription in this.SortDescriptions )
          {
            hashCode = ( hashCode * multiplier ) + sortDescription.GetHashCode();
          }

          m_hashCode = hashCode;
        }

        return m_hashCode.Value;
      }
    }

    public override int GetHashCode()
    {
      return this.HashCode;
    }

    public override bool Equals( object obj )
    {
      if( this == obj ) // use == in the outer Equals method -- caller may pass a null, but this works fine.
        return true;

      var context = obj as DataQueryContext;

      if( context == null )
        return false;

      // Different hashes end the comparison early. Equal hashes still need every field below to
      // match.
      if( this.GetHashCode() != context.GetHashCode() ) // Hash code will be the same for IsNoneContext.
        return false;

      if( !object.Equals( this.IsNoneContext, context.IsNoneContext ) )
        return false;

      if( !object.Equals( this.DataSourceSize, context.DataSourceSize ) )
        return false;

      if( !object.Equals( this.FilterPredicate, context.FilterPredicate ) )
        return false;

      if( !object.Equals( this.FilterExpression, context.FilterExpression ) )
        return false;

      // The same sort descriptions are required in the same order.
      return this.SortDescriptions.SequenceEqual( context.SortDescriptions );
    }

    /// <summary>
    /// Unlike Equals, this ignores DataSourceSize and IsNoneContext. It requires the same
    /// predicate, the same expression, and the same property names in the same order, with
    /// directions either all equal or all opposite. [Name asc, Age desc] against [Name desc, Age
    /// asc] is similar, with reversedSortOrder true. Against [Name desc, Age desc], the first pair
    /// differs and the second matches, so the result is false.
    /// </summary>
    internal bool IsSimilarContext( DataQueryContext context, out bool reversedSortOrder )
    {
      reversedSortOrder = false;

      if( this == context )
        return true;
      else if( context == null )
        return false;

      if( !object.Equals( this.FilterPredicate, context.FilterPredicate ) )
        return false;

      if( !object.Equals( this.FilterExpression, context.FilterExpression ) )
        return false;

      if( !object.Equals( this.SortDescriptions.Count, context.SortDescriptions.Count ) )
        return false;

      var descriptionCount = this.SortDescriptions.Count;
      // This stays null until the first description is compared. With zero descriptions it remains
      // null, and GetValueOrDefault reports false.
      bool? currentReversedSortOrder = null;

      for( int i = 0; i < descriptionCount; i++ )
      {
        var description1 = this.SortDescriptions[ i ];
        var description2 = context.SortDescriptions[ i ];

        if( description1.PropertyName != description2.PropertyName )
          return false;

        // If the direction is the not the same for all sort descriptions (i.e. they're not the same or
        // reversed), then the two contexts are dissimilar.
        var currentReversedSortOrderTest = ( description1.Direction != description2.Direction );
        if( currentReversedSortOrder.HasValue )
        {
          if( currentReversedSortOrder.Value != currentReversedSortOrderTest )
            return false;
        }
        else
        {
          currentReversedSortOrder = currentReversedSortOrderTest;
        }
      }

      reversedSortOrder = currentReversedSortOrder.GetValueOrDefault();

      return true;
    }

    /// <summary>
    /// A shared context with an empty sort, no filters and size 0, marked through IsNoneContext.
    /// </summary>
    internal static readonly DataQueryContext None = new DataQueryContext();

    private DataQueryContext()
      : this( Enumerable.Empty<SortDescription>(), null, null, 0 )
    {
      this.IsNoneContext = true;
    }

    /// <summary>
    /// Stays null until HashCode is first read.
    /// </summary>
    private int? m_hashCode;
  }

  public struct DataQueryParameters
  {
    /// <summary>
    /// ItemJump and Jump are mutually exclusive. A jump follows the same sort-count rule as in
    /// CountQueryParameters. Take, skip and filter are stored without checks.
    /// </summary>
    internal DataQueryParameters( TakeRequest take, SkipRequest skip, SortRequest sort, FilterRequest filter, ItemJumpRequest itemJump, JumpRequest jump )
      : this()
    {
      if( ( itemJump != null ) && ( jump != null ) )
        throw new DataInternalException( "An attempt was made to specify both an ItemJumpRequest and a JumpRequest. These requests are mutually exclusive." );

      if( jump != null )
      {
        if( sort == null )
          throw new ArgumentNullException( "sort" );

        if( sort.SortDescriptions.Count < jump.Values.Count )
          throw new DataInternalException();
      }

      this.Take = take;
      this.Skip = skip;
      this.Sort = sort;
      this.Filter = filter;
      this.ItemJump = itemJump;
      this.Jump = jump;
    }

    public TakeRequest Take
    {
      get;
      private set;
    }

    public SkipRequest Skip
    {
      get;
      private set;
    }

    public SortRequest Sort
    {
      get;
      private set;
    }

    public FilterRequest Filter
    {
      get;
      private set;
    }

    public ItemJumpRequest ItemJump
    {
      get;
      private set;
    }

    public JumpRequest Jump
    {
      get;
      private set;
    }
  }

  public sealed class DataQueryResult
  {
    /// <summary>
    /// Data must not be null. The two counts can be left null here and set later through their
    /// properties.
    /// </summary>
    public DataQueryResult( System.Collections.IEnumerable data, long? inlineCount = null, long? totalCount = null )
    {
      if( data == null )
        throw new ArgumentNullException( "data" );

      this.m_data = data;
      this.m_inlineCount = inlineCount;
      this.m_totalCount = totalCount;
    }

    /// <summary>
    /// Gets the queried data.
    /// </summary>
    public System.Collections.IEnumerable Data
    {
      get
      {
        return m_data;
      }
    }

    /// <summary>
    /// Gets or sets the inline count (i.e. the count for a filter expression when there is no jump).
    /// </summary>
    /// <remarks>This value can be null if the inline count is not supported or has not been requested.</remarks>
    public long? InlineCount
    {
      get
      {
        return m_inlineCount;
      }
      set
      {
        m_inlineCount = value;
      }
    }

    /// <summary>
    /// Gets or sets the total count (i.e. the count for an empty filter expression.)
    /// </summary>
    /// <remarks>This value can be null if the total count is not supported or has not been requested.</remarks>
    public long? TotalCount
    {
      get
      {
        return m_totalCount;
      }
      set
      {
        m_totalCount = value;
      }
    }

    private System.Collections.IEnumerable m_data;
    private long? m_inlineCount;
    private long? m_totalCount;
  }
}
