/*
 * Holds the current filter, both as a predicate and as a filter expression, and raises a
 * FilteringChanged source change whenever either one is replaced by a different value.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class FilteringHandler : HandlerBase
  {
    #region Constructors

    internal FilteringHandler()
      : base()
    {
    }

    /// <summary>
    /// Copies both filter values straight into the fields, so building a copy raises no change
    /// event; copy must not be null.
    /// </summary>
    internal FilteringHandler( FilteringHandler copy )
      : base()
    {
      m_filter = copy.m_filter;
      m_filterExpression = copy.m_filterExpression;
    }

    #endregion Constructors

    #region Internal properties

    internal Predicate<object> Filter
    {
      get
      {
        return m_filter;
      }
      set
      {
        // Setting the same value again is ignored. Delegate equality means a new delegate to the
        // same method and target also counts as unchanged.
        if( m_filter != value )
        {
          m_filter = value;
          this.RaiseSourceChanged( new SourceChangedEventArgs( SourceChangedType.FilteringChanged ) );
        }
      }
    }

    internal FilterExpressionBase FilterExpression
    {
      get
      {
        return m_filterExpression;
      }
      set
      {
        if( m_filterExpression != value )
        {
          m_filterExpression = value;
          this.RaiseSourceChanged( new SourceChangedEventArgs( SourceChangedType.FilteringChanged ) );
        }
      }
    }

    #endregion Internal properties

    #region Private member
    private Predicate<object> m_filter;
    private FilterExpressionBase m_filterExpression;
    #endregion Private member
  }
}
