/*
 * Rewrites a filter tree against the element member types, or decides up front that it matches
 * every item or none. Each Visit stores its verdict in m_result, and the And, Or and Not visits
 * read that field right after visiting each child. Leaves get their value converted to the member
 * type, date comparisons that ignore time expanded into day ranges, and explicit null tests added.
 * GetResult then passes any remaining expression to FilterExpressionSimplifier to flatten and
 * deduplicate it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  public sealed class FilterExpressionPreProcessor : FilterExpressionVisitor
  {
    /// <summary>
    /// The provider's GetElementMemberType becomes the lookup, so member types are resolved by name
    /// each time a leaf needs one.
    /// </summary>
    public FilterExpressionPreProcessor( FilterExpressionBase expression, DataSourceProvider dataSourceProvider )
      : base( expression )
    {
      if( dataSourceProvider == null )
        throw new ArgumentNullException( "dataSourceProvider" );

      m_getItemMemberType = dataSourceProvider.GetElementMemberType;
    }

    internal FilterExpressionPreProcessor( FilterExpressionBase expression, Func<string,Type> getItemMemberType )
      : base( expression )
    {
      if( getItemMemberType == null )
        throw new ArgumentNullException( "getItemMemberType" );

      m_getItemMemberType = getItemMemberType;
    }

    /// <summary>
    /// Only a TargetSome verdict with an expression is simplified; TargetAll, TargetNone and a null
    /// m_result are returned as they are.
    /// </summary>
    public FilterExpressionPreProcessorResult GetResult()
    {
      this.Visit();

      if( ( m_result != null ) && ( m_result.Target == PreProcessResult.TargetSome ) )
      {
        var expression = m_result.Expression;
        if( expression != null )
        {
          var simplifier = new FilterExpressionSimplifier( expression );

          expression = simplifier.GetResult();
          m_result = new FilterExpressionPreProcessorResult( expression );
        }
      }

      return m_result;
    }

    protected override void Initialize()
    {
      m_result = null;

      base.Initialize();
    }

    /// <summary>
    /// The value is first converted to the member type and the leaf replaced by a clone holding it,
    /// e.g. "5" against an int member becomes 5; if conversion throws, the original value stays. A
    /// null value skips conversion and goes straight to Expand.
    /// </summary>
    protected internal override void Visit( FilterExpression expression )
    {
      var value = expression.Value;

      if( value != null )
      {
        var itemMemberType = GetItemMemberType( expression.MemberName );
        Type valueType;
        value = GetConvertedValue( value, itemMemberType, out valueType );

        //Update the value of the expression with the converted value.
        expression = ( FilterExpression )GetResult( expression, expression.FilterOperator, value ).Expression;

        // A DateTime value on a leaf whose IsTimeSensitive is false is replaced by a day-range
        // tree, and that tree is visited in the leaf's place so its own nodes set m_result.
        var valueAsDate = value as DateTime?;
        if( valueAsDate != null )
        {
          if( expression.IsTimeSensitive == false )
          {
            //Transforms the filter expression into a child expression that is not time sensitive.
            var transformExpression = TransformTimeInsensitiveFilterExpression( expression );

            //Let the visitor pattern continue.
            base.Visit( transformExpression );

            //Since we are not in charge to set the result when we transform the time insensitive expression,
            //it also means that we should not set the m_result to another value, so return now,
            //and let the process continue with the result returned by the Visitor for the transformExpression
            //stored in m_result.
            return;
          }
        }
      }

      m_result = Expand( expression );
    }

    /// <summary>
    /// The first child that matches nothing ends the loop, leaving its TargetNone as the verdict
    /// for the whole And; a TargetAll child has no expression and simply drops out.
    /// </summary>
    protected internal override void Visit( AndFilterExpression expression )
    {
      var expressions = new List<FilterExpressionBase>();

      foreach( var childExpression in expression.ChildExpressions )
      {
        this.Visit( childExpression );

        var result = m_result;
        if( result.Target == PreProcessResult.TargetNone )
          return;

        if( result.Expression != null )
          expressions.Add( result.Expression );
      }

      // If every child came back as the same instance, the original node is reused; no survivors
      // means every child matched everything; a single survivor replaces the And. Example: And(A,
      // B) where B becomes TargetAll reduces to A.
      var expressionsCount = expressions.Count;
      if( ( expression.ChildExpressions.Count == expressionsCount )
        && System.Linq.Enumerable.SequenceEqual( expression.ChildExpressions, expressions ) )
      {
        m_result = new FilterExpressionPreProcessorResult( expression );
      }
      else if( expressionsCount == 0 )
      {
        m_result = FilterExpressionPreProcessorResult.TargetAll;
      }
      else if( expressionsCount == 1 )
      {
        m_result = new FilterExpressionPreProcessorResult( expressions[ 0 ] );
      }
      else
      {
        m_result = new FilterExpressionPreProcessorResult( new AndFilterExpression( expressions ) );
      }
    }

    /// <summary>
    /// Mirror of And: a child matching everything stops the loop with TargetAll, TargetNone
    /// children drop out, and if all drop out the Or matches nothing. Example: Or(A, B) with A
    /// matching nothing reduces to B.
    /// </summary>
    protected internal override void Visit( OrFilterExpression expression )
    {
      var expressions = new List<FilterExpressionBase>();

      foreach( var childExpression in expression.ChildExpressions )
      {
        this.Visit( childExpression );

        var result = m_result;
        if( result.Target == PreProcessResult.TargetAll )
          return;

        if( result.Expression != null )
          expressions.Add( result.Expression );
      }

      var expressionsCount = expressions.Count;
      if( ( expression.ChildExpressions.Count == expressionsCount )
        && System.Linq.Enumerable.SequenceEqual( expression.ChildExpressions, expressions ) )
      {
        m_result = new FilterExpressionPreProcessorResult( expression );
      }
      else if( expressionsCount == 0 )
      {
        m_result = FilterExpressionPreProcessorResult.TargetNone;
      }
      else if( expressionsCount == 1 )
      {
        m_result = new FilterExpressionPreProcessorResult( expressions[ 0 ] );
      }
      else
      {
        m_result = new FilterExpressionPreProcessorResult( new OrFilterExpression( expressions ) );
      }
    }

    protected internal override void Visit( NotFilterExpression expression )
    {
      this.Visit( expression.ChildExpression );
      // A TargetAll or TargetNone verdict from the child has no expression; it is inverted here.
      if( m_result.Target == PreProcessResult.TargetAll )
      {
        m_result = FilterExpressionPreProcessorResult.TargetNone;
        return;
      }

      if( m_result.Target == PreProcessResult.TargetNone )
      {
        m_result = FilterExpressionPreProcessorResult.TargetAll;
        return;
      }

      // A child returned as the same instance keeps the original Not and a rewritten child gets a
      // new Not; a TargetSome child without an expression is left in m_result unchanged.
      var childExpression = m_result.Expression;

      if( childExpression == expression.ChildExpression )
      {
        m_result = new FilterExpressionPreProcessorResult( expression );
      }
      else if( childExpression != null )
      {
        m_result = new FilterExpressionPreProcessorResult( new NotFilterExpression( childExpression ) );
      }
    }

    #region Private METHODS

    /// <summary>
    /// Nullable struct targets convert to their underlying type because the value is known not to
    /// be null; object targets and assignable values are returned untouched. Example: a double 3.0
    /// against an int? member becomes the int 3, while "abc" against int throws inside ChangeType,
    /// is caught and comes back unchanged with valueType set to string.
    /// </summary>
    private static object GetConvertedValue( object value, Type targetType, out Type valueType )
    {
      if( value != null )
      {
        valueType = targetType;

        //NOTE: Unfortunately, nullable structures cannot be converted this way, we need to perform the conversion
        //for their underlying type. Since we assume that value is not null, there is no point in converting
        //the value to a nullable type, since nullable value can never be null.
        if( DataUtils.IsNullableStruct( valueType ) )
        {
          valueType = Nullable.GetUnderlyingType( valueType );
        }

        if( valueType != typeof( object ) )
        {
          var actualValueType = value.GetType();
          if( !valueType.IsAssignableFrom( actualValueType ) )
          {
            try
            {
              value = Convert.ChangeType( value, valueType, null );
            }
            catch( Exception )
            {
              //Conversion failed, use the actual value type instead.
              valueType = actualValueType;
            }
          }
        }
      }
      else
      {
        valueType = typeof( object );
      }

      return value;
    }

    /// <summary>
    /// The date is truncated to midnight and each operator becomes a comparison over the whole day.
    /// Example: Equal to day D at 10:30 becomes &gt;= D And &lt; D+1; NotEqual becomes &lt; D Or
    /// &gt;= D+1; GreaterThan becomes &gt;= D+1; LessThanOrEqual becomes &lt; D+1; the others keep
    /// their operator with the truncated date.
    /// </summary>
    private static FilterExpressionBase TransformTimeInsensitiveFilterExpression( FilterExpression expression )
    {
      var date = (DateTime)expression.Value;
      date = new DateTime( date.Year, date.Month, date.Day );
      var name = expression.MemberName;

      switch( expression.FilterOperator )
      {
        case FilterOperator.Equal:
          return new AndFilterExpression(
            new FilterExpression( name, FilterOperator.GreaterThanOrEqual, date, true ),
            new FilterExpression( name, FilterOperator.LessThan, date.AddDays( 1 ), true ) );

        case FilterOperator.NotEqual:
          return new OrFilterExpression(
            new FilterExpression( name, FilterOperator.LessThan, date, true ),
            new FilterExpression( name, FilterOperator.GreaterThanOrEqual, date.AddDays( 1 ), true ) );

        case FilterOperator.GreaterThan:
          return new FilterExpression( name, FilterOperator.GreaterThanOrEqual, date.AddDays( 1 ), true );

        case FilterOperator.LessThanOrEqual:
          return new FilterExpression( name, FilterOperator.LessThan, date.AddDays( 1 ), true );

        default:
          return new FilterExpression( name, expression.FilterOperator, date, true );
      }
    }

    /// <summary>
    /// A clone is made only when the operator or value differs, so an untouched leaf keeps its
    /// identity, which the And, Or and Not visits use to reuse original nodes. Values compare by
    /// reference, so a freshly converted value forces a clone even when it equals the old one.
    /// </summary>
    private static FilterExpressionPreProcessorResult GetResult( FilterExpression expression, FilterOperator filterOperator, object value )
    {
      var newExpression = expression;
      if( ( expression.FilterOperator != filterOperator )
        || ( expression.Value != value ) )
      {
        newExpression = ( FilterExpression )expression.Clone();
        newExpression.FilterOperator = filterOperator;
        newExpression.Value = value;
      }

      return new FilterExpressionPreProcessorResult( newExpression );
    }

    /// <summary>
    /// bool is tested before IComparable because bool implements IComparable; a value that is
    /// neither allows only Equal and NotEqual, and any other operator throws.
    /// </summary>
    private FilterExpressionPreProcessorResult Expand( FilterExpression expression )
    {
      var value = expression.Value;
      if( value == null )
        return this.HandleNullValue( expression );

      var type = value.GetType();
      if( typeof( bool ).IsAssignableFrom( type ) )
        return this.HandleBooleanValue( expression );

      if( typeof( System.IComparable ).IsAssignableFrom( type ) )
        return this.HandleComparableValue( expression );

      if( ( expression.FilterOperator == FilterOperator.Equal )
        || ( expression.FilterOperator == FilterOperator.NotEqual ) )
        return this.HandleEquatableValue( expression );

      throw new InvalidOperationException( "An attempt was made to use an unsupported filter expression." );
    }

    /// <summary>
    /// Null ranks below every value: &gt;= null matches everything and &lt; null nothing. Equal and
    /// &lt;= become a null test when IsNullableType accepts the member type, otherwise nothing
    /// matches; NotEqual and &gt; become a not-null test or match everything. Text operators
    /// against null match nothing.
    /// </summary>
    private FilterExpressionPreProcessorResult HandleNullValue( FilterExpression expression )
    {
      switch( expression.FilterOperator )
      {
        case FilterOperator.Equal:
        case FilterOperator.LessThanOrEqual:
          if( DataUtils.IsNullableType( this.GetItemMemberType( expression.MemberName ) ) )
            return this.CompareEqualNull( expression );

          return FilterExpressionPreProcessorResult.TargetNone;

        case FilterOperator.NotEqual:
        case FilterOperator.GreaterThan:
          if( DataUtils.IsNullableType( this.GetItemMemberType( expression.MemberName ) ) )
            return this.CompareNotEqualNull( expression );

          return FilterExpressionPreProcessorResult.TargetAll;

        case FilterOperator.GreaterThanOrEqual:
          return FilterExpressionPreProcessorResult.TargetAll;

        case FilterOperator.LessThan:
          return FilterExpressionPreProcessorResult.TargetNone;

        case FilterOperator.StartsWith:
        case FilterOperator.EndsWith:
        case FilterOperator.Contains:
        case FilterOperator.ContainedIn:
          return FilterExpressionPreProcessorResult.TargetNone;

        default:
          throw new InvalidOperationException( "An attempt was made to use an unsupported filter expression." );
      }
    }

    /// <summary>
    /// Ranges become equality tests with false below true and null below both: &gt; false becomes
    /// == true, &gt;= false matches all non-null items, &lt; true becomes != true, &lt; false
    /// matches only nulls, and &lt;= false becomes != true.
    /// </summary>
    private FilterExpressionPreProcessorResult HandleBooleanValue( FilterExpression expression )
    {
      var value = (bool)expression.Value;
      switch( expression.FilterOperator )
      {
        case FilterOperator.Equal:
          return CompareEqual( expression, value );

        case FilterOperator.NotEqual:
          return CompareNotEqual( expression, value );

        case FilterOperator.GreaterThan:
          if( value == true )
            return FilterExpressionPreProcessorResult.TargetNone;

          return CompareEqual( expression, true );

        case FilterOperator.GreaterThanOrEqual:
          if( value == true )
            return CompareEqual( expression, true );

          if( DataUtils.IsNullableType( this.GetItemMemberType( expression.MemberName ) ) )
            return CompareNotEqualNull( expression );

          return FilterExpressionPreProcessorResult.TargetAll;

        case FilterOperator.LessThan:
          if( value == true )
            return this.CompareNotEqual( expression, true );

          if( DataUtils.IsNullableType( this.GetItemMemberType( expression.MemberName ) ) )
            return this.CompareEqualNull( expression );

          return FilterExpressionPreProcessorResult.TargetNone;

        case FilterOperator.LessThanOrEqual:
          if( value == true )
            return FilterExpressionPreProcessorResult.TargetAll;

          return CompareNotEqual( expression, true );

        default:
          throw new InvalidOperationException( "An attempt was made to use an unsupported filter expression." );
      }
    }

    private FilterExpressionPreProcessorResult HandleComparableValue( FilterExpression expression )
    {
      if( expression.FilterOperator == FilterOperator.Equal )
        return CompareEqual( expression, expression.Value );

      if( expression.FilterOperator == FilterOperator.NotEqual )
        return CompareNotEqual( expression, expression.Value );

      return this.Compare( expression );
    }

    private FilterExpressionPreProcessorResult HandleEquatableValue( FilterExpression expression )
    {
      if( expression.FilterOperator == FilterOperator.Equal )
        return CompareEqual( expression, expression.Value );

      if( expression.FilterOperator == FilterOperator.NotEqual )
        return CompareNotEqual( expression, expression.Value );

      throw new InvalidOperationException( "An attempt was made to use an unsupported filter expression." );
    }

    private FilterExpressionPreProcessorResult CompareEqualNull( FilterExpression expression )
    {
      return GetResult( expression, FilterOperator.Equal, null );
    }

    private FilterExpressionPreProcessorResult CompareNotEqualNull( FilterExpression expression )
    {
      return GetResult( expression, FilterOperator.NotEqual, null );
    }

    /// <summary>
    /// For nullable struct members the test becomes And(member != null, member == value); other
    /// members get the plain Equal leaf, and a null value becomes a null test.
    /// </summary>
    private FilterExpressionPreProcessorResult CompareEqual( FilterExpression expression, object value )
    {
      if( value == null )
        return this.CompareEqualNull( expression );

      var result = GetResult( expression, FilterOperator.Equal, value );

      if( !DataUtils.IsNullableStruct( this.GetItemMemberType( expression.MemberName ) ) )
        return result;

      var notEqualNullResult = this.CompareNotEqualNull( expression );

      return new FilterExpressionPreProcessorResult( new AndFilterExpression( notEqualNullResult.Expression, result.Expression ) );
    }

    /// <summary>
    /// For nullable struct members the test becomes Or(member == null, member != value), so items
    /// without a value still match.
    /// </summary>
    private FilterExpressionPreProcessorResult CompareNotEqual( FilterExpression expression, object value )
    {
      if( value == null )
        return this.CompareNotEqualNull( expression );

      var result = GetResult( expression, FilterOperator.NotEqual, value );

      if( !DataUtils.IsNullableStruct( this.GetItemMemberType( expression.MemberName ) ) )
        return result;

      var equalNullResult = this.CompareEqualNull( expression );

      return new FilterExpressionPreProcessorResult( new OrFilterExpression( equalNullResult.Expression, result.Expression ) );
    }

    /// <summary>
    /// When IsNullableType accepts the member type, &gt; and &gt;= also require not-null, &lt; and
    /// &lt;= also accept null, and text operators add a not-null test only for string members;
    /// otherwise the leaf is kept as it is.
    /// </summary>
    private FilterExpressionPreProcessorResult Compare( FilterExpression expression )
    {
      FilterExpressionBase result = expression;

      var itemMemberType = this.GetItemMemberType( expression.MemberName );
      if( DataUtils.IsNullableType( itemMemberType ) )
      {
        switch( expression.FilterOperator )
        {
          case FilterOperator.GreaterThan:
          case FilterOperator.GreaterThanOrEqual:
            var notEqualNullResult = CompareNotEqualNull( expression );
            result = new AndFilterExpression( notEqualNullResult.Expression, result );
            break;

          case FilterOperator.LessThan:
          case FilterOperator.LessThanOrEqual:
            var equalNullResult = CompareEqualNull( expression );
            result = new OrFilterExpression( equalNullResult.Expression, result );
            break;

          case FilterOperator.StartsWith:
          case FilterOperator.EndsWith:
          case FilterOperator.Contains:
          case FilterOperator.ContainedIn:
            if( typeof( string ) == itemMemberType )
            {
              var notEqualNullResultForString = CompareNotEqualNull( expression );
              result = new AndFilterExpression( notEqualNullResultForString.Expression, result );
            }
            break;
        }
      }

      return new FilterExpressionPreProcessorResult( result );
    }

    private Type GetItemMemberType( string propertyName )
    {
      return m_getItemMemberType( propertyName );
    }

    /// <summary>
    /// Verdict of the latest Visit; a parent must read it right after each child, before the next
    /// child overwrites it.
    /// </summary>
    private FilterExpressionPreProcessorResult m_result;
    private Func<string, Type> m_getItemMemberType;

    #endregion
  }
}
