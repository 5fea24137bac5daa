using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The filter of a query: a predicate, a filter expression, or both (an item must pass both).
  /// </summary>
  public sealed class FilterRequest
  {
    internal FilterRequest( Predicate<object> filter )
      : this( filter, null )
    {
    }

    internal FilterRequest( FilterExpressionBase expression )
      : this( null, expression )
    {
    }

    internal FilterRequest( Predicate<object> filter, FilterExpressionBase expression )
    {
      if( ( filter == null ) && ( expression == null ) )
        throw new ArgumentException( "A filter or a filter expression must be specified." );

      this.Filter = filter;
      this.Expression = expression;
    }

    public Predicate<object> Filter
    {
      get;
      private set;
    }

    public FilterExpressionBase Expression
    {
      get;
      private set;
    }
  }
}
