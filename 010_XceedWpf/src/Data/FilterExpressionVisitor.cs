using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Walks a filter expression tree: Visit() starts at the first expression, and each node calls
  /// back the Visit overload of its own type through Accept.
  /// </summary>
  public abstract class FilterExpressionVisitor
  {
    protected FilterExpressionVisitor()
    {
    }

    protected FilterExpressionVisitor( FilterExpressionBase expression )
    {
      m_expression = expression;
    }

    protected virtual void Initialize()
    {
    }

    protected virtual FilterExpressionBase GetFirstExpression()
    {
      return m_expression;
    }

    protected void Visit()
    {
      this.Initialize();
      this.Visit( this.GetFirstExpression() );
    }

    protected void Visit( FilterExpressionBase expression )
    {
      if( expression != null )
        expression.Accept( this );
    }

    protected internal abstract void Visit( FilterExpression expression );
    protected internal abstract void Visit( AndFilterExpression expression );
    protected internal abstract void Visit( OrFilterExpression expression );
    protected internal abstract void Visit( NotFilterExpression expression );

    private readonly FilterExpressionBase m_expression;
  }
}
