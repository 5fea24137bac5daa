/*
 * Describes an item count as an estimate-aware number plus a flag saying the count was derived
 * from an offset. An offset-based count must also be an estimate.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class EstimateItemCount
  {
    private EstimateInt64 m_value;
    private bool          m_basedOnOffset;

    internal EstimateItemCount( Int64 value, bool isEstimate, bool basedOnOffset )
      : this( new EstimateInt64( value, isEstimate ), basedOnOffset )
    {
    }

    internal EstimateItemCount( EstimateInt64 value, bool basedOnOffset )
    {
      if( value == null )
        throw new ArgumentNullException( "value" );

      // This check enforces that rule: an exact count cannot be offset-based, while an estimate
      // may or may not be.
      if( ( ! value.IsEstimate ) && ( basedOnOffset ) )
        throw new ArgumentException( "The specified value cannot be a non estimate and based on an offset.", "value" );

      m_value = value;
      m_basedOnOffset = basedOnOffset;
    }
    
    internal Int64 Value
    {
      get
      {
        return m_value.Value;
      }
    }

    internal bool IsEstimate
    {
      get
      {
        return m_value.IsEstimate;
      }
    }

    internal bool IsBasedOnOffset
    {
      get
      {
        return m_basedOnOffset;
      }
    }

    public override int GetHashCode()
    {
      return m_value.GetHashCode();
    }

    public override bool Equals( object obj )
    {
      if( obj == null )
        return false;

      if( (object)this == obj )
        return true;

      if( ! ( obj is EstimateItemCount ) )
        return false;

      EstimateItemCount other = (EstimateItemCount)obj;
      // Equality compares the offset flag, then the number and estimate flag through
      // EstimateInt64's Equals. The hash uses only the number, which stays consistent with this.
      return ( ( other.m_basedOnOffset == m_basedOnOffset ) && ( object.Equals( other.m_value, m_value ) ) );
    }
  }
}
