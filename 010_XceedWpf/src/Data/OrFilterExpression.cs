using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Provides an expression component equivalent to LINQ's
  /// Enumerable.Any extension method.
  /// </summary>
  /// <remarks>
  /// Allows filtering results based upon whether ANY child expression
  /// evaluates to true. If every child expression
  /// evaluates to false, the query will not return the item
  /// being evalutated.
  /// </remarks>
  [DebuggerDisplay( "FilterBy = {DebuggerDisplayString}" )]
  public sealed class OrFilterExpression : FilterExpressionOperator
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="OrFilterExpression"/> class
    /// using the specified childExpressions.
    /// </summary>
    /// <param name="expressions">The child expressions of this instance.</param>
    public OrFilterExpression( params FilterExpressionBase[] expressions )
      : base( expressions )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrFilterExpression"/> class
    /// using the specified childExpressions.
    /// </summary>
    /// <param name="expressions">The child expressions of this instance.</param>
    public OrFilterExpression( IEnumerable<FilterExpressionBase> expressions )
      : base( expressions )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrFilterExpression"/> class.
    /// </summary>
    public OrFilterExpression()
      : base()
    {
    }
    #endregion Constructors

    #region Overrides of FilterExpressionBase

    public override Int32 GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// The cast makes comparison with any other expression type, including another operator, use
    /// null, so only OrFilterExpression instances can compare equal.
    /// </summary>
    public override Boolean Equals( Object obj )
    {
      return base.Equals( obj as OrFilterExpression );
    }

    /// <summary>
    /// Deep copy: every child is cloned too, so freezing or changing the copy never affects the
    /// original's children.
    /// </summary>
    internal override FilterExpressionBase Clone()
    {
      var childExpressions = this.ChildExpressions;

      var expressionCount = childExpressions.Count;
      var clones = new FilterExpressionBase[ expressionCount ];

      for( int i = 0; i < expressionCount; i++ )
      {
        clones[ i ] = childExpressions[ i ].Clone();
      }

      return new OrFilterExpression( clones );
    }

    [DebuggerStepThrough]
    internal override void Accept( FilterExpressionVisitor visitor )
    {
      if( visitor != null )
        visitor.Visit( this );
    }
    #endregion
  }
}
