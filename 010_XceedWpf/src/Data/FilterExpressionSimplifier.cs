/*
 * Rewrites a filter tree bottom-up into a simpler equivalent, leaving each visit's result in
 * m_result. And and Or nodes absorb children of their own type and drop duplicate children, and
 * they collapse to the lone child when only one remains. Double negations cancel. A node whose
 * children all come back unchanged is returned as the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal sealed class FilterExpressionSimplifier : FilterExpressionVisitor
  {
    internal FilterExpressionSimplifier( FilterExpressionBase expression )
      : base( expression )
    {
    }

    protected override void Initialize()
    {
      m_result = null;
    }

    protected internal override void Visit( FilterExpression expression )
    {
      m_result = expression;
    }

    protected internal override void Visit( AndFilterExpression expression )
    {
      ICollection<FilterExpressionBase> childExpressions;
      if( !this.TryGetNewChildExpressions( expression, out childExpressions ) )
      {
        m_result = expression;
      }
      else if( childExpressions.Count >= 2 )
      {
        m_result = new AndFilterExpression( childExpressions );
      }
      else
      {
        // Fewer than two children after rewriting means the remaining child replaces the operator,
        // e.g. And(A, A) becomes A.
        m_result = childExpressions.Single();
      }
    }

    protected internal override void Visit( OrFilterExpression expression )
    {
      ICollection<FilterExpressionBase> childExpressions;
      if( !this.TryGetNewChildExpressions( expression, out childExpressions ) )
      {
        m_result = expression;
      }
      else if( childExpressions.Count >= 2 )
      {
        m_result = new OrFilterExpression( childExpressions );
      }
      else
      {
        m_result = childExpressions.Single();
      }
    }

    protected internal override void Visit( NotFilterExpression expression )
    {
      // Not(Not(X)) reduces to the simplified X, and neither Not survives.
      var childExpression = expression.ChildExpression as NotFilterExpression;
      if( childExpression != null )
      {
        this.Visit( childExpression.ChildExpression );
      }
      else
      {
        this.Visit( expression.ChildExpression );

        // Reference comparison: an untouched child keeps the original Not instance.
        if( m_result == expression.ChildExpression )
          m_result = expression;
        else
          m_result = new NotFilterExpression( m_result );
      }
    }

    internal FilterExpressionBase GetResult()
    {
      this.Visit();

      return m_result;
    }

    /// <summary>
    /// Example: Or(A, Or(B, A)) yields [A, B], because the nested Or's children are merged and A,
    /// already present under Equals, is not added again. isNew turns true when anything was merged,
    /// dropped or rewritten; otherwise the original collection is handed back.
    /// </summary>
    private bool TryGetNewChildExpressions( FilterExpressionOperator expression, out ICollection<FilterExpressionBase> childExpressions )
    {
      var validType = expression.GetType();

      var newChildExpressions = new List<FilterExpressionBase>( expression.ChildExpressions.Count );

      bool isNew = false;

      foreach( var originalChildExpression in expression.ChildExpressions )
      {
        this.Visit( originalChildExpression );
        var newChildExpression = m_result;

        // Exact type match, so an And is never merged into an Or; the cast relies on equal types
        // meaning the child is an operator too.
        if( validType == newChildExpression.GetType() )
        {
          foreach( var nestedChildExpression in ( ( FilterExpressionOperator )newChildExpression ).ChildExpressions )
          {
            if( !newChildExpressions.Contains( nestedChildExpression ) )
              newChildExpressions.Add( nestedChildExpression );
          }
          isNew = true;
        }
        else if( !newChildExpressions.Contains( newChildExpression ) )
        {
          newChildExpressions.Add( newChildExpression );
          isNew = isNew || ( newChildExpression != originalChildExpression );
        }
        else
        {
          isNew = true;
        }
      }

      if( isNew )
      {
        childExpressions = newChildExpressions;
      }
      else
      {
        childExpressions = expression.ChildExpressions;
      }

      return isNew;
    }

    private FilterExpressionBase m_result;
  }
}
