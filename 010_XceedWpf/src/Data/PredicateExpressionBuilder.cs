/*
 * Turns a FilterExpressionBase into an Expression<Func<T, bool>> by handing it to
 * LinqExpressionBuilder along with a parameter of type T, a way to read member values and a way to
 * find member types. Plain items are read by member access on the parameter. Raw data items are
 * read through RawDataItem.GetDataMemberValue and cast to the resolved member type. When
 * LinqExpressionBuilder returns its TrueExpression or FalseExpression sentinel, the virtual
 * CreateTautology or CreateContradiction result is returned instead, and subclasses may replace
 * either. ToExpression(Type) reaches the generic path through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Provides functionality to create predicate expressions from a filter expression.
  /// </summary>
  public class PredicateExpressionBuilder
  {
    #region Members

    private readonly FilterExpressionBase m_expression;

    #endregion //Members

    #region Constructors

    public PredicateExpressionBuilder( FilterExpressionBase expression )
    {
      m_expression = expression;
    }

    #endregion //Constructors

    #region Methods

    /// <summary>
    /// Converts the current filter expression into a <see cref="Func{T,Boolean}">predicate</see>.
    /// </summary>
    /// <returns>An expression.</returns>
    public Expression ToExpression( Type itemType )
    {
      // GetTwinGenericMethod drops this method's trailing Type parameter and finds the public
      // parameterless ToExpression, closed over itemType. For itemType Order it invokes
      // ToExpression<Order>() and returns that lambda as an Expression.
      var methodInfo = GetTwinGenericMethod( MethodInfo.GetCurrentMethod(), itemType );
      return ( Expression )methodInfo.Invoke( this, null );
    }

    /// <summary>
    /// Converts the current filter expression into a <see cref="Func{T,Boolean}">predicate</see>.
    /// </summary>
    /// <typeparam name="T">The type on which the predicate will be applied.</typeparam>
    /// <returns>A predicate of the specified type.</returns>
    public Expression<Func<T, bool>> ToExpression<T>()
    {
      return CreatePredicateExpression<T>( m_expression, typeof( T ), false, null );
    }

    protected virtual Expression<Func<T, bool>> CreateTautology<T>()
    {
      return item => true;
    }

    protected virtual Expression<Func<T, bool>> CreateContradiction<T>()
    {
      return item => false;
    }

    internal Expression<Func<T, bool>> ToExpression<T>( Type dataItemUnderlyingType, Func<string, Type> getDataMemberType )
    {
      return CreatePredicateExpression<T>( m_expression, dataItemUnderlyingType, true, getDataMemberType );
    }

    private static Expression GetItemMemberValue( ParameterExpression parameter, string memberName )
    {
      return parameter.GetMember( memberName );
    }

    /// <summary>
    /// Returns a reader that, given memberName, builds an invocation of
    /// RawDataItem.GetDataMemberValue on the parameter. The invocation is typed object and is cast
    /// to the member type when one is found.
    /// </summary>
    private static Func<ParameterExpression, string, Expression> GetRawDataItemMemberValue( Type underlyingType, Func<string, Type> getDataMemberType )
    {
      return ( parameter, memberName ) =>
                   {
                     // Force string interning, otherwise reference comparison doesn't work for some sources (e.g.: SqlDataSource)
                     var internedString = string.IsInterned( memberName );
                     if( internedString != null )
                       memberName = internedString;

                     Expression<Func<object, string, object>> getDataMemberValueExpression = ( item, propertyName ) => ( ( RawDataItem )item ).GetDataMemberValue( propertyName );

                     Expression result = Expression.Invoke( getDataMemberValueExpression, parameter, Expression.Constant( memberName ) );

                     Type memberType = null;

                     // A getDataMemberType that throws is treated as giving no answer, so
                     // resolution falls back to the underlying type.
                     if( getDataMemberType != null )
                     {
                       try
                       {
                         memberType = getDataMemberType( memberName );
                       }
                       catch
                       {
                         memberType = null;
                       }
                     }

                     // Next step only if a simple member.
                     if( memberType == null )
                     {
                       TryGetMemberType( underlyingType, memberName, out memberType );
                     }

                     // The read is typed object, so a resolved type such as int adds a Convert
                     // that unboxes the value. If no type is found, the value stays object.
                     if( memberType != null && result.Type != memberType )
                       result = Expression.Convert( result, memberType );

                     return result;
                   };
    }

    /// <summary>
    /// Any exception from ComplexStringHelper is swallowed. A false result with a null memberType
    /// means the type could not be resolved, which includes the case where elementType is null.
    /// </summary>
    private static bool TryGetMemberType( Type elementType, string memberName, out Type memberType )
    {
      memberType = null;

      if( elementType == null )
        return false;

      try
      {
        memberType = ComplexStringHelper.GetExpressionTypeFromString( memberName, elementType );
      }
      catch
      {
      }

      return memberType != null;
    }

    /// <summary>
    /// Matches on the name and on every parameter type except the last, so the caller's final
    /// parameter must be the one the generic argument replaces. GetMethod with these arguments
    /// searches public methods only.
    /// </summary>
    private static MethodInfo GetTwinGenericMethod( MethodBase methodInfo, Type genericType )
    {
      var parameterTypes = new List<Type>();
      var parameterInfos = methodInfo.GetParameters();

      for( var i = 0; i < parameterInfos.Length - 1; i++ )
      {
        parameterTypes.Add( parameterInfos[ i ].ParameterType );
      }

      return typeof( PredicateExpressionBuilder ).GetMethod( methodInfo.Name, parameterTypes.ToArray() ).MakeGenericMethod( genericType );
    }

    private Expression<Func<T, bool>> CreatePredicateExpression<T>( FilterExpressionBase filterExpression, Type dataItemUnderlyingType, bool isRawDataItem, Func<string, Type> getDataMemberType )
    {
      // item.
      var parameter = Expression.Parameter( typeof( T ) );

      Func<ParameterExpression, string, Expression> getDataMemberValue;

      if( isRawDataItem )
      {
        getDataMemberValue = GetRawDataItemMemberValue( dataItemUnderlyingType, getDataMemberType );
      }
      else
      {
        getDataMemberValue = GetItemMemberValue;
      }

      // data member type.
      var getMemberType = getDataMemberType ?? ( memberName => ComplexStringHelper.GetExpressionTypeFromString( memberName, dataItemUnderlyingType ) );

      var expressionBuilder = new LinqExpressionBuilder( filterExpression, parameter, getDataMemberValue, getMemberType );
      var predicateExpression = expressionBuilder.GetExpression();

      // Comparing references against the builder's sentinels detects a filter that reduced to a
      // constant.
      if( ( predicateExpression == LinqExpressionBuilder.TrueExpression ) )
        return CreateTautology<T>();

      if( ( predicateExpression == LinqExpressionBuilder.FalseExpression ) )
        return CreateContradiction<T>();

      return ( Expression<Func<T, bool>> )Expression.Lambda( predicateExpression, parameter );
    }

    #endregion //Methods
  }
}
