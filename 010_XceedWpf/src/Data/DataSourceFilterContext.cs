/*
 * Captures a filter predicate and a clone of a filter expression as one value, so two contexts
 * built from equal filters compare equal; Clone rebuilds a context from an existing one.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal sealed class DataSourceFilterContext
  {
    internal DataSourceFilterContext( Predicate<object> filter, FilterExpressionBase filterExpression )
    {
      m_filter = filter;

      if( filterExpression != null )
      {
        // A clone is stored instead of the caller's instance, so later edits to that expression do
        // not alter this context.
        m_filterExpression = filterExpression.Clone();
      }
    }

    internal DataSourceFilterContext( FilteringHandler handler )
      : this( handler.Filter, handler.FilterExpression )
    {
    }

    /// <summary>
    /// Routes through the main constructor, so the copy clones the expression again.
    /// </summary>
    DataSourceFilterContext( DataSourceFilterContext copy )
      : this( copy.Filter, copy.FilterExpression )
    {
    }

    private readonly Predicate<object> m_filter;

    internal Predicate<object> Filter
    {
      get
      {
        return m_filter;
      }
    }

    private readonly FilterExpressionBase m_filterExpression;

    internal FilterExpressionBase FilterExpression
    {
      get
      {
        return m_filterExpression;
      }
    }

    public override int GetHashCode()
    {
      // Null members contribute 0 through the static helper, so contexts with no filter hash
      // consistently.
      return ( 11 + 17 * GetHashCode( this.Filter ) + 17 * GetHashCode( this.FilterExpression ) );
    }

    public override bool Equals( object obj )
    {
      if( obj == this )
      {
        return true;
      }

      var context = obj as DataSourceFilterContext;

      if( context == null )
      {
        return false;
      }

      // Differing hashes prove inequality cheaply; equal hashes still need the member comparisons
      // below.
      if( context.GetHashCode() != this.GetHashCode() )
      {
        return false;
      }

      return ( Object.Equals( context.Filter, this.Filter ) &&
               Object.Equals( context.FilterExpression, this.FilterExpression ) );
    }

    #region Clone

    internal DataSourceFilterContext Clone()
    {
      return new DataSourceFilterContext( this );
    }

    #endregion

    static int GetHashCode( object obj )
    {
      if( obj == null )
        return 0;
      return obj.GetHashCode();
    }
  }
}
