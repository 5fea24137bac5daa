/*
 * Base for operator nodes that combine child expressions in a collection that checks this node's
 * frozen state. Constructors fill the collection directly, while Add refuses nulls and duplicates.
 * Freezing requires at least two children and freezes each child before this node is marked
 * frozen. Equality is structural: the same hash, which here is the concrete type's, the same child
 * count and children that are equal in order.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay( "FilterBy = {DebuggerDisplayString}" )]
  [ContentProperty( "ChildExpressions" )]
  public abstract class FilterExpressionOperator : FilterExpressionBase
  {
    #region Constructors

    internal FilterExpressionOperator( params FilterExpressionBase[] expressions )
      : this( ( IEnumerable<FilterExpressionBase> )expressions )
    {
    }

    internal FilterExpressionOperator( IEnumerable<FilterExpressionBase> expressions )
      : this()
    {
      if( expressions != null )
      {
        foreach( FilterExpressionBase expression in expressions )
        {
          m_childExpressions.InternalAdd( expression );
        }
      }
    }

    internal FilterExpressionOperator()
    {
      m_childExpressions = new FilterExpressionCollection( this );
    }

    #endregion

    #region Public Members

    public FilterExpressionCollection ChildExpressions
    {
      get
      {
        return m_childExpressions;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Depends only on the concrete type, so the hash stays stable while children are added; Equals
    /// compares these hashes first so operators of different types are rejected early.
    /// </summary>
    public override int GetHashCode()
    {
      return this.GetType().GetHashCode();
    }

    public override bool Equals( object obj )
    {
      // obj is typed object, so this is a plain reference comparison, not the overloaded ==
      // operator.
      if( this == obj )
        return true;

      var expression = obj as FilterExpressionOperator;
      if( expression == null )
        return false;

      if( expression.GetHashCode() != this.GetHashCode() )
        return false;

      if( expression.ChildExpressions.Count != this.ChildExpressions.Count )
        return false;

      // Order matters: And(A, B) does not equal And(B, A).
      return System.Linq.Enumerable.SequenceEqual( this.ChildExpressions, expression.ChildExpressions );
    }

    public void Add( FilterExpressionBase expression )
    {
      if( this.IsFrozen )
        throw new InvalidOperationException( "An attempt was made to modify a FilterExpressionOperator that has been frozen" );

      // Nulls and children already present are ignored without error; presence is judged by
      // Equals, so a structurally equal operator counts as a duplicate.
      if( expression != null && !m_childExpressions.Contains( expression ) )
        m_childExpressions.InternalAdd( expression );
    }
    #endregion

    #region Freezable Members

    #region FreezeOverride Method

    internal override void FreezeOverride()
    {
      // An operator with zero or one child throws before any child is frozen, and the base flag is
      // never set.
      if( m_childExpressions.Count < 2 )
        throw new InvalidOperationException( this.GetType().Name + " requires at least two child expressions to be valid." );

      foreach( FilterExpressionBase expression in m_childExpressions )
      {
        expression.Freeze();
      }

      base.FreezeOverride();
    }
    #endregion

    #endregion

    #region Private Members

    private FilterExpressionCollection m_childExpressions;

    #endregion
  }
}
