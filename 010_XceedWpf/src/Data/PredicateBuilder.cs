/*
 * Compiles a FilterExpressionBase into a delegate that tests items, either typed as Func<T, bool>
 * or untyped as Func<object, bool> for an item type known only at run time. Expression building is
 * delegated to a nested PredicateExpressionBuilder subclass whose tautology is null. As a result,
 * a null filter, a filter that reduces to always-true, and a build that yields nothing all return
 * DefaultPredicate instead of a compiled lambda.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Provides functionality to create predicates from a filter expression.
  /// </summary>
  public class PredicateBuilder
  {
    #region Members

    private readonly FilterExpressionBase m_expression;

    #endregion //Members

    #region Constructors

    public PredicateBuilder( FilterExpressionBase expression )
    {
      m_expression = expression;
    }

    #endregion //Constructors

    #region Methods

    /// <summary>
    /// Converts the current filter expression into a <see cref="Func{T,Boolean}">predicate</see>.
    /// </summary>
    /// <typeparam name="T">The type on which the predicate will be applied.</typeparam>
    /// <returns>A predicate of the specified type.</returns>
    public Func<T, bool> ToPredicate<T>()
    {
      return ToPredicate<T>( m_expression, typeof( T ), false, null );
    }

    /// <summary>
    /// Used for raw data items: member values are read through RawDataItem.GetDataMemberValue, and
    /// getDataMemberType may supply each member's type by name.
    /// </summary>
    internal Func<T, bool> ToPredicate<T>( Type dataItemUnderlyingType, Func<string, Type> getDataMemberType )
    {
      return ToPredicate<T>( m_expression, dataItemUnderlyingType, true, getDataMemberType );
    }

    internal Func<object, bool> ToPredicate( Type itemType )
    {
      if( m_expression == null )
        return new Func<object, bool>( DefaultPredicate<object> );

      // Builds object => typedExpression((itemType)object). The object parameter is converted to
      // itemType only when the two differ, so when itemType is object no Convert node is added.
      var parameter = Expression.Parameter( typeof( object ) );

      var expressionBuilder = new ExpressionBuilder( m_expression );
      var expression = expressionBuilder.ToExpression( itemType );

      // No valid expression was generated.
      if( expression == null )
        return new Func<object, bool>( DefaultPredicate<object> );

      var arg = ( Expression )parameter;

      if( arg.Type != itemType )
        arg = Expression.Convert( arg, itemType );

      var predicateExpression = Expression.Lambda( Expression.Invoke( expression, arg ), parameter );
      return ( Func<object, bool> )predicateExpression.Compile();
    }

    private static Func<T, bool> ToPredicate<T>( FilterExpressionBase expression, Type dataItemUnderlyingType, bool isRawDataItem, Func<string, Type> getDataMemberType )
    {
      if( expression == null )
        return new Func<T, bool>( DefaultPredicate<T> );

      var expressionBuilder = new ExpressionBuilder( expression );

      Expression<Func<T, bool>> predicateExpression;

      if( isRawDataItem )
      {
        predicateExpression = expressionBuilder.ToExpression<T>( dataItemUnderlyingType, getDataMemberType );
      }
      else
      {
        predicateExpression = expressionBuilder.ToExpression<T>();
      }

      // No valid expression was generated.
      if( predicateExpression == null )
        return new Func<T, bool>( DefaultPredicate<T> );

      return predicateExpression.Compile();
    }

    /// <summary>
    /// Accepts every item; it stands in wherever no usable expression exists.
    /// </summary>
    private static bool DefaultPredicate<T>( T item )
    {
      return true;
    }

    #endregion //Methods

    #region ExpressionBuilder Class

    private class ExpressionBuilder : PredicateExpressionBuilder
    {
      internal ExpressionBuilder( FilterExpressionBase expression )
        : base( expression )
      {
      }

      /// <summary>
      /// Returning null makes an always-true filter reach the null checks in ToPredicate. Those
      /// checks substitute DefaultPredicate rather than compiling item =&gt; true.
      /// </summary>
      protected override Expression<Func<T, bool>> CreateTautology<T>()
      {
        return null;
      }
    }

    #endregion //ExpressionBuilder Class
  }
}
