/*
 * Pairs an EstimateInt64 distance with the side it is counted from. Instances do not change:
 * ToEstimate and the + and - operators each return a new offset that keeps the same reference
 * side.
 */
using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A distance counted from one side of the source: with BeforeFirst the first item is at 1,
  /// with AfterLast the last item is at 1.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay( "RelativeOffset( {EstimateValue}, {ReferencePosition} )" )]
  internal sealed class RelativeOffset
  {
    /// <summary>
    /// A null value throws, so Value, EstimateValue and IsEstimate can read m_value without checks.
    /// </summary>
    internal RelativeOffset( EstimateInt64 value, ReferencePoint referencePosition )
    {
      if( value == null )
        throw new ArgumentNullException( "value" );

      m_value = value;
      m_referencePosition = referencePosition;
    }

    internal long Value
    {
      get
      {
        return m_value.Value;
      }
    }

    internal EstimateInt64 EstimateValue
    {
      get
      {
        return m_value;
      }
    }

    internal bool IsEstimate
    {
      get
      {
        return m_value.IsEstimate;
      }
    }

    internal ReferencePoint ReferencePosition
    {
      get
      {
        return m_referencePosition;
      }
    }

    /// <summary>
    /// An offset already flagged as an estimate is returned as is; otherwise a copy with the same
    /// number, flagged as an estimate, is made.
    /// </summary>
    internal RelativeOffset ToEstimate()
    {
      if( m_value.IsEstimate )
        return this;

      return new RelativeOffset( new EstimateInt64( m_value.Value, true ), m_referencePosition );
    }

    /// <summary>
    /// Only the number moves. For example, 3 from AfterLast plus 2 gives 5 from AfterLast, which is
    /// two items further from the end.
    /// </summary>
    public static RelativeOffset operator +( RelativeOffset offset, long scalar )
    {
      return new RelativeOffset( offset.m_value + scalar, offset.m_referencePosition );
    }

    public static RelativeOffset operator -( RelativeOffset offset, long scalar )
    {
      return new RelativeOffset( offset.m_value - scalar, offset.m_referencePosition );
    }

    private readonly EstimateInt64 m_value;
    private readonly ReferencePoint m_referencePosition;
  }
}
