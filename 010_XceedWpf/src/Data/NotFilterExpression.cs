/*
 * Wraps exactly one non-null child. Equality, hashing, cloning and freezing all go through that
 * child, and a visitor receives the Not overload.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Negates its single child expression.
  /// </summary>
  [DebuggerDisplay( "FilterBy = {DebuggerDisplayString}" )]
  public sealed class NotFilterExpression : FilterExpressionBase
  {
    public NotFilterExpression( FilterExpressionBase childExpression )
    {
      if( childExpression == null )
        throw new ArgumentNullException( "childExpression" );

      m_childExpression = childExpression;
    }

    public FilterExpressionBase ChildExpression
    {
      get
      {
        return m_childExpression;
      }
    }

    public override int GetHashCode()
    {
      // The bitwise complement makes the wrapper hash differently from its child, while equal
      // children still give equal hashes, as Equals requires.
      return ~m_childExpression.GetHashCode();
    }

    public override bool Equals( object obj )
    {
      var other = obj as NotFilterExpression;

      return ( other != null ) && object.Equals( m_childExpression, other.m_childExpression );
    }

    internal override FilterExpressionBase Clone()
    {
      // The child is cloned too, so the copy shares no expression objects with this instance.
      return new NotFilterExpression( m_childExpression.Clone() );
    }

    internal override void FreezeOverride()
    {
      // Freezing the wrapper also freezes its child subtree.
      m_childExpression.Freeze();
      base.FreezeOverride();
    }

    [DebuggerStepThrough]
    internal override void Accept( FilterExpressionVisitor visitor )
    {
      if( visitor != null )
        visitor.Visit( this );
    }

    private readonly FilterExpressionBase m_childExpression;
  }
}
