/*
 * Builds the expression by visiting the filter tree, and every Visit overload writes its piece
 * into the shared m_result field. GetExpression and VisitChild both reset that field to
 * TrueExpression, run a visit, and then read the field back at once. And, Or and Not fold constant
 * children by comparing them by reference with the static True and False expressions. A leaf
 * condition becomes a call to Evaluate with constant arguments, so the actual test runs once per
 * item when the expression is executed.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Turns a filter expression into a boolean LINQ expression over an item parameter. A member's
  /// value comes from getDataMemberValue; each condition tests it against the filter value:
  /// Equal and NotEqual (strings honour IsCaseSensitive, the filter value is converted to the
  /// member's type when they differ), the four orderings (false when either side is null),
  /// Contains, StartsWith and EndsWith on the text of both values, and ContainedIn (the filter
  /// value is a list holding the member's value). An absent or empty filter is TrueExpression.
  /// </summary>
  internal sealed class LinqExpressionBuilder : FilterExpressionVisitor
  {
    /// <summary>
    /// These shared instances are matched with == (reference equality) in the Visit overloads; a
    /// new Expression.Constant(true) made elsewhere would not be folded.
    /// </summary>
    internal static readonly Expression TrueExpression = Expression.Constant( true );
    internal static readonly Expression FalseExpression = Expression.Constant( false );

    /// <summary>
    /// Found by name among non-public static methods, so renaming Evaluate or changing its
    /// visibility breaks this lookup.
    /// </summary>
    private static readonly MethodInfo EvaluateMethod = typeof( LinqExpressionBuilder ).GetMethod( "Evaluate", BindingFlags.NonPublic | BindingFlags.Static );

    private readonly ParameterExpression m_parameter;
    private readonly Func<ParameterExpression, string, Expression> m_getDataMemberValue;
    /// <summary>
    /// May be null; object-typed members then get no conversion of the filter value.
    /// </summary>
    private readonly Func<string, Type> m_getMemberType;
    /// <summary>
    /// Overwritten by every nested visit, which is why callers read it right after each Visit call.
    /// </summary>
    private Expression m_result;

    internal LinqExpressionBuilder( FilterExpressionBase filterExpression, ParameterExpression parameter, Func<ParameterExpression, string, Expression> getDataMemberValue, Func<string, Type> getMemberType )
      : base( filterExpression )
    {
      if( parameter == null )
        throw new ArgumentNullException( "parameter" );

      if( getDataMemberValue == null )
        throw new ArgumentNullException( "getDataMemberValue" );

      m_parameter = parameter;
      m_getDataMemberValue = getDataMemberValue;
      m_getMemberType = getMemberType;
    }

    internal Expression GetExpression()
    {
      // A filter whose visit writes nothing yields true.
      m_result = LinqExpressionBuilder.TrueExpression;
      this.Visit();

      return m_result;
    }

    protected internal override void Visit( FilterExpression expression )
    {
      Expression memberValue = m_getDataMemberValue( m_parameter, expression.MemberName );
      // The conversion happens once at build time, so the constant placed in the tree already has
      // the member's type.
      object filterValue = LinqExpressionBuilder.ConvertToMemberType( expression.Value, this.GetMemberType( expression.MemberName, memberValue ) );
      // A null IsCaseSensitive counts as case-sensitive.
      bool isCaseSensitive = expression.IsCaseSensitive.GetValueOrDefault( true );

      // The member value is boxed to object to match Evaluate's parameters, whatever its static
      // type.
      m_result = Expression.Call(
        LinqExpressionBuilder.EvaluateMethod,
        Expression.Constant( expression.FilterOperator ),
        Expression.Convert( memberValue, typeof( object ) ),
        Expression.Constant( filterValue, typeof( object ) ),
        Expression.Constant( isCaseSensitive ) );
    }

    protected internal override void Visit( AndFilterExpression expression )
    {
      // Example: children [x, true, y] give x AndAlso y; [x] gives x itself; [x, false] gives
      // FalseExpression.
      Expression result = LinqExpressionBuilder.TrueExpression;

      foreach( FilterExpressionBase child in expression.ChildExpressions )
      {
        Expression childExpression = this.VisitChild( child );

        // A false child makes the whole AND false, and the remaining children are not visited.
        if( childExpression == LinqExpressionBuilder.FalseExpression )
        {
          result = LinqExpressionBuilder.FalseExpression;
          break;
        }

        if( childExpression == LinqExpressionBuilder.TrueExpression )
          continue;

        result = ( result == LinqExpressionBuilder.TrueExpression ) ? childExpression : Expression.AndAlso( result, childExpression );
      }

      m_result = result;
    }

    protected internal override void Visit( OrFilterExpression expression )
    {
      // Null means no child that can be true has been seen yet. Example: [false, x] gives x, and
      // [false, false] gives FalseExpression.
      Expression result = null;

      foreach( FilterExpressionBase child in expression.ChildExpressions )
      {
        Expression childExpression = this.VisitChild( child );

        // A true child makes the whole OR true, and the remaining children are not visited.
        if( childExpression == LinqExpressionBuilder.TrueExpression )
        {
          result = LinqExpressionBuilder.TrueExpression;
          break;
        }

        if( childExpression == LinqExpressionBuilder.FalseExpression )
          continue;

        result = ( result == null ) ? childExpression : Expression.OrElse( result, childExpression );
      }

      // No condition at all filters nothing out; only false conditions filter everything out.
      if( result == null )
        result = ( expression.ChildExpressions.Count == 0 ) ? LinqExpressionBuilder.TrueExpression : LinqExpressionBuilder.FalseExpression;

      m_result = result;
    }

    protected internal override void Visit( NotFilterExpression expression )
    {
      Expression childExpression = this.VisitChild( expression.ChildExpression );

      // Folding the constants keeps them as the shared instances, so an enclosing And or Or can
      // still recognise them.
      if( childExpression == LinqExpressionBuilder.TrueExpression )
      {
        m_result = LinqExpressionBuilder.FalseExpression;
      }
      else if( childExpression == LinqExpressionBuilder.FalseExpression )
      {
        m_result = LinqExpressionBuilder.TrueExpression;
      }
      else
      {
        m_result = Expression.Not( childExpression );
      }
    }

    private Expression VisitChild( FilterExpressionBase child )
    {
      // The parent keeps its partial result in a local, so overwriting m_result here does not lose
      // it.
      m_result = LinqExpressionBuilder.TrueExpression;
      this.Visit( child );

      return m_result;
    }

    private Type GetMemberType( string memberName, Expression memberValue )
    {
      // A typed member expression supplies its own type, and only object-typed members ask the
      // callback.
      if( memberValue.Type != typeof( object ) )
        return memberValue.Type;

      if( m_getMemberType == null )
        return null;

      // Any exception from the callback, of whatever kind, ends in null.
      try
      {
        return m_getMemberType( memberName );
      }
      catch
      {
        // An unknown member type leaves the filter value as it is.
        return null;
      }
    }

    /// <summary>
    /// The filter value as the member's type when it can be converted; as it is otherwise (a list
    /// for ContainedIn, a value that does not convert).
    /// </summary>
    private static object ConvertToMemberType( object value, Type memberType )
    {
      if( ( value == null ) || ( memberType == null ) )
        return value;

      // Nullable types are unwrapped. Example: value "5" with member type int? targets int, and
      // ChangeType gives 5.
      Type targetType = Nullable.GetUnderlyingType( memberType ) ?? memberType;
      if( targetType.IsInstanceOfType( value ) )
        return value;

      try
      {
        // Enum strings are parsed ignoring case; numbers become the enum value with that number.
        if( targetType.IsEnum )
          return ( value is string ) ? Enum.Parse( targetType, ( string )value, true ) : Enum.ToObject( targetType, value );

        // Invariant culture means "1.5" becomes 1.5 as a double whatever the current culture is.
        if( ( value is IConvertible ) && typeof( IConvertible ).IsAssignableFrom( targetType ) )
          return Convert.ChangeType( value, targetType, CultureInfo.InvariantCulture );
      }
      catch( Exception ex ) when( ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException )
      {
      }

      // A failed conversion keeps the original value. Example: "abc" for an int member stays
      // "abc", so Equal is then false, since object.Equals(5, "abc") is false.
      return value;
    }

    /// <summary>
    /// The test of one condition; called by the built expression for each item.
    /// </summary>
    private static bool Evaluate( FilterOperator filterOperator, object memberValue, object filterValue, bool isCaseSensitive )
    {
      // The ordinal comparisons are used for string equality, orderings and the text operators.
      StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

      switch( filterOperator )
      {
        case FilterOperator.Equal:
          return LinqExpressionBuilder.AreEqual( memberValue, filterValue, comparison );

        case FilterOperator.NotEqual:
          return !LinqExpressionBuilder.AreEqual( memberValue, filterValue, comparison );

        // CompareOrdered returns null for values it cannot order, and a lifted comparison with
        // null is false, so all four orderings are false in that case.
        case FilterOperator.GreaterThan:
          return LinqExpressionBuilder.CompareOrdered( memberValue, filterValue, comparison ) > 0;

        case FilterOperator.GreaterThanOrEqual:
          return LinqExpressionBuilder.CompareOrdered( memberValue, filterValue, comparison ) >= 0;

        case FilterOperator.LessThan:
          return LinqExpressionBuilder.CompareOrdered( memberValue, filterValue, comparison ) < 0;

        case FilterOperator.LessThanOrEqual:
          return LinqExpressionBuilder.CompareOrdered( memberValue, filterValue, comparison ) <= 0;

        case FilterOperator.Contains:
          // Non-string values are matched through their text. Example: member 12345 and filter 23
          // give "12345".IndexOf("23") = 1, which is true.
          return ( memberValue != null ) && ( filterValue != null ) && Convert.ToString( memberValue, CultureInfo.CurrentCulture ).IndexOf( Convert.ToString( filterValue, CultureInfo.CurrentCulture ), comparison ) >= 0;

        case FilterOperator.StartsWith:
          return ( memberValue != null ) && ( filterValue != null ) && Convert.ToString( memberValue, CultureInfo.CurrentCulture ).StartsWith( Convert.ToString( filterValue, CultureInfo.CurrentCulture ), comparison );

        case FilterOperator.EndsWith:
          return ( memberValue != null ) && ( filterValue != null ) && Convert.ToString( memberValue, CultureInfo.CurrentCulture ).EndsWith( Convert.ToString( filterValue, CultureInfo.CurrentCulture ), comparison );

        case FilterOperator.ContainedIn:
          // A string is excluded from being treated as a list, because it is itself an IEnumerable
          // of chars.
          IEnumerable values = ( filterValue is string ) ? null : filterValue as IEnumerable;
          if( values == null )
            return LinqExpressionBuilder.AreEqual( memberValue, filterValue, comparison );

          // Each entry is converted to the member's runtime type. Example: member 3 and list ["3",
          // "4"] match because "3" converts to 3. A null member skips conversion and matches only
          // a null or DBNull entry.
          return values.Cast<object>().Any( value => LinqExpressionBuilder.AreEqual( memberValue, LinqExpressionBuilder.ConvertToMemberType( value, ( memberValue != null ) ? memberValue.GetType() : null ), comparison ) );

        default:
          // An unlisted operator throws when an item is evaluated, not when the expression is
          // built.
          throw new NotSupportedException( "The filter operator " + filterOperator + " is not supported." );
      }
    }

    private static bool AreEqual( object memberValue, object filterValue, StringComparison comparison )
    {
      // Null and DBNull count as the same missing value, so a DBNull member equals a null filter
      // value.
      if( ( memberValue == null ) || ( memberValue is DBNull ) )
        return ( filterValue == null ) || ( filterValue is DBNull );

      string memberText = memberValue as string;
      string filterText = filterValue as string;
      // Only a pair of strings honours the case flag. Other values use object.Equals, so int 5 and
      // long 5 are not equal.
      if( ( memberText != null ) && ( filterText != null ) )
        return string.Equals( memberText, filterText, comparison );

      return object.Equals( memberValue, filterValue );
    }

    /// <summary>
    /// The order of the member value against the filter value; null when either is null or they
    /// cannot be ordered.
    /// </summary>
    private static int? CompareOrdered( object memberValue, object filterValue, StringComparison comparison )
    {
      if( ( memberValue == null ) || ( filterValue == null ) || ( memberValue is DBNull ) || ( filterValue is DBNull ) )
        return null;

      string memberText = memberValue as string;
      string filterText = filterValue as string;
      if( ( memberText != null ) && ( filterText != null ) )
        return string.Compare( memberText, filterText, comparison );

      IComparable comparable = memberValue as IComparable;
      // Types must match exactly. Example: int 5 against double 5.0 gives null, so every ordering
      // test is false.
      if( ( comparable == null ) || ( memberValue.GetType() != filterValue.GetType() ) )
        return null;

      return comparable.CompareTo( filterValue );
    }
  }
}
