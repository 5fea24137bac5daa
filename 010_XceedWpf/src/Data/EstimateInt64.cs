/*
 * Pairs a 64-bit count with a flag saying whether the count is only an estimate, and carries that
 * flag through comparison and arithmetic. Equality needs both the number and the flag to match, so
 * an estimate never equals the same exact number. The arithmetic operators reject null operands
 * and make a result an estimate as soon as either operand is one. An identity operand returns the
 * original instance instead of a new one.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay("Value = {Value}, IsEstimate = {IsEstimate}" )]
  internal sealed class EstimateInt64 : IEquatable< EstimateInt64 >, IEquatable< Int64 >
  {
    internal EstimateInt64( Int64 value )
      : this( value, false )
    {
    }

    internal EstimateInt64( Int64 value, bool isEstimate )
    {
      this.Value = value;
      this.IsEstimate = isEstimate;
    }

    internal Int64 Value
    {
      get;
      private set;
    }

    internal bool IsEstimate
    {
      get;
      private set;
    }

    /// <summary>
    /// No value (an unknown count).
    /// </summary>
    internal static readonly EstimateInt64 Null = null;

    /// <summary>
    /// A plain Int64 converts to an exact count, so ordinary numbers can be used in assignments and
    /// arithmetic.
    /// </summary>
    public static implicit operator EstimateInt64( Int64 value )
    {
      return new EstimateInt64( value, false );
    }

    /// <summary>
    /// Two nulls are equal, and a null never equals a non-null instance.
    /// </summary>
    public static bool operator ==( EstimateInt64 x, EstimateInt64 y )
    {
      if( object.ReferenceEquals( x, null ) )
        return object.ReferenceEquals( y, null );

      return x.Equals( y );
    }

    /// <summary>
    /// Compares as an exact number, so an estimated 10 is not equal to the scalar 10, and null
    /// equals no scalar.
    /// </summary>
    public static bool operator ==( EstimateInt64 x, Int64 scalar )
    {
      return ( ! object.ReferenceEquals( x, null ) ) && x.Equals( scalar );
    }

    public static bool operator !=( EstimateInt64 x, EstimateInt64 y )
    {
      return ! ( x == y );
    }

    public static bool operator !=( EstimateInt64 x, Int64 scalar )
    {
      return ! ( x == scalar );
    }

    /// <summary>
    /// Only Value is hashed, which stays consistent with equality because equal instances always
    /// share a Value.
    /// </summary>
    public override int GetHashCode()
    {
      return this.Value.GetHashCode();
    }

    public override bool Equals( Object obj )
    {
      return this.Equals( obj as EstimateInt64 );
    }

    public bool Equals( Int64 scalar )
    {
      return EstimateInt64.Equals( this, scalar, false );
    }

    public bool Equals( EstimateInt64 obj )
    {
      return EstimateInt64.Equals( obj, this.Value, this.IsEstimate );
    }

    public static EstimateInt64 operator +( EstimateInt64 first, EstimateInt64 second )
    {
      EstimateInt64.CheckForNull( first, "first" );
      EstimateInt64.CheckForNull( second, "second" );

      // Only an exact zero counts as the identity. Exact 5 plus exact 0 returns the same instance,
      // while exact 5 plus estimated 0 gives a new estimated 5.
      if( ! EstimateInt64.IsAdditiveIdentity( second ) )
        return new EstimateInt64( first.Value + second.Value, EstimateInt64.IsBecomingEstimate( first, second ) );

      return first;
    }

    public static EstimateInt64 operator +( EstimateInt64 value, Int64 scalar )
    {
      EstimateInt64.CheckForNull( value, "value" );

      // A scalar counts as exact, so the result keeps the instance's flag, and adding 0 returns
      // the instance itself.
      if( ! EstimateInt64.IsAdditiveIdentity( scalar ) )
        return new EstimateInt64( value.Value + scalar, value.IsEstimate );

      return value;
    }

    public static EstimateInt64 operator -( EstimateInt64 first, EstimateInt64 second )
    {
      EstimateInt64.CheckForNull( first, "first" );
      EstimateInt64.CheckForNull( second, "second" );

      // This follows the same rule as addition: exact 8 minus estimated 3 gives an estimated 5.
      if( ! EstimateInt64.IsAdditiveIdentity( second ) )
        return new EstimateInt64( first.Value - second.Value, EstimateInt64.IsBecomingEstimate( first, second ) );

      return first;
    }

    public static EstimateInt64 operator -( EstimateInt64 value, Int64 scalar )
    {
      EstimateInt64.CheckForNull( value, "value" );

      if( ! EstimateInt64.IsAdditiveIdentity( scalar ) )
        return new EstimateInt64( value.Value - scalar, value.IsEstimate );

      return value;
    }

    public static EstimateInt64 operator -( EstimateInt64 self )
    {
      EstimateInt64.CheckForNull( self, "self" );

      if( ! EstimateInt64.IsAdditiveIdentity( self ) )
        return new EstimateInt64( -self.Value, self.IsEstimate );

      return self;
    }

    public static EstimateInt64 operator *( EstimateInt64 value, Int64 scalar )
    {
      EstimateInt64.CheckForNull( value, "value" );

      // Multiplying by 1 returns the instance itself. Any other factor, including 0, gives a new
      // instance with the original flag, so an estimate times 0 is an estimated 0.
      if( ! EstimateInt64.IsMultiplicativeIdentity( scalar ) )
        return new EstimateInt64( value.Value * scalar, value.IsEstimate );

      return value;
    }


    private static void CheckForNull( EstimateInt64 value, string parameterName )
    {
      if( object.ReferenceEquals( value, null ) )
        throw new ArgumentNullException( parameterName );
    }

    private static bool IsBecomingEstimate( EstimateInt64 first, EstimateInt64 second )
    {
      return ( first.IsEstimate || second.IsEstimate );
    }

    private static bool IsAdditiveIdentity( EstimateInt64 value )
    {
      return EstimateInt64.IsAdditiveIdentity( value.Value ) && ( ! value.IsEstimate );
    }

    private static bool IsAdditiveIdentity( Int64 scalar )
    {
      return ( scalar == 0L );
    }

    private static bool IsMultiplicativeIdentity( EstimateInt64 value )
    {
      return EstimateInt64.IsMultiplicativeIdentity( value.Value ) && ( ! value.IsEstimate );
    }

    private static bool IsMultiplicativeIdentity( Int64 scalar )
    {
      return ( scalar == 1L );
    }

    /// <summary>
    /// Both public Equals overloads use this helper: a null instance is unequal, and otherwise the
    /// number and the flag must both match the given pair.
    /// </summary>
    private static bool Equals( EstimateInt64 obj, Int64 value, bool isEstimate )
    {
      return ( ( obj != null ) && ( obj.Value == value ) && ( obj.IsEstimate == isEstimate ) );
    }
  }
}
