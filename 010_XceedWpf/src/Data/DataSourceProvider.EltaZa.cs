/*
 * Decides whether a filter expression tree can be run by the provider. Every leaf's member name
 * must resolve to a member type, and the leaf's operator must be among the operators supported for
 * that type. And, Or and Not nodes are all walked the same way, so one unsupported leaf anywhere
 * makes the answer false, and the walk stops at the first failure. The answer is computed on the
 * first read of Result.
 */
namespace Xceed.Wpf.Data
{
  using System;

  using System.Collections.Generic;
  using System.Linq;

  partial class DataSourceProvider
  {
    #region CanFilterByVisitor Class

    sealed private class CanFilterByVisitor : FilterExpressionVisitor
    {
      internal CanFilterByVisitor( FilterExpressionBase expression, Func<string, Type> getElementMemberType, Func<Type, IEnumerable<FilterOperator>> getSupportedFilterOperators )
        : base( expression )
      {
        if( getElementMemberType == null )
          throw new ArgumentNullException( "getElementMemberType" );

        if( getSupportedFilterOperators == null )
          throw new ArgumentNullException( "getSupportedFilterOperators" );

        m_getElementMemberType = getElementMemberType;
        m_getSupportedFilterOperators = getSupportedFilterOperators;
      }

      /// <summary>
      /// A null m_result means nothing has been computed yet. A tree with no leaves leaves it null,
      /// so Result reads false.
      /// </summary>
      internal bool Result
      {
        get
        {
          if( m_result == null )
            this.Visit();

          return m_result.GetValueOrDefault( false );
        }
      }

      #region FilterExpressionVisitor Overrides

      protected override void Initialize()
      {
        m_result = null;

        base.Initialize();
      }

      /// <summary>
      /// Any exception from the member lookup or the operator list counts as unsupported, which is
      /// how an unknown member name yields false.
      /// </summary>
      protected internal override void Visit( FilterExpression expression )
      {
        if( m_result.GetValueOrDefault( true ) )
        {
          try
          {
            // Check if the propertyName is in the element type. 
            // Otherwise an exception will be thrown and the result will be set to false.
            var type = m_getElementMemberType( expression.MemberName );

            m_result = this.m_getSupportedFilterOperators( type ).Contains( expression.FilterOperator );
          }
          catch( Exception )
          {
            m_result = false;
          }
        }
      }

      protected internal override void Visit( AndFilterExpression expression )
      {
        this.Visit( ( FilterExpressionOperator )expression );
      }

      protected internal override void Visit( OrFilterExpression expression )
      {
        this.Visit( ( FilterExpressionOperator )expression );
      }

      protected internal override void Visit( NotFilterExpression expression )
      {
        if( m_result.GetValueOrDefault( true ) )
          base.Visit( expression.ChildExpression );
      }

      /// <summary>
      /// Checks m_result before each child, so no further children are visited once a leaf has
      /// failed.
      /// </summary>
      private void Visit( FilterExpressionOperator expression )
      {
        if( m_result.GetValueOrDefault( true ) )
        {
          foreach( var childExpression in expression.ChildExpressions )
          {
            if( m_result == false )
              return;

            base.Visit( childExpression );
          }
        }
      }

      #endregion

      /// <summary>
      /// Three states: null means no leaf visited yet, true means every leaf so far is supported,
      /// false means a leaf failed.
      /// </summary>
      private bool? m_result;
      private Func<string, Type> m_getElementMemberType;
      private Func<Type, IEnumerable<FilterOperator>> m_getSupportedFilterOperators;
    }

    #endregion
  }
}
