/*
 * Switches a count between estimate and exact form and keeps its number; null, or a value already
 * in the requested form, is returned unchanged.
 */
namespace Xceed.Wpf.Data
{
  internal static class EstimateInt64Extensions
  {
    internal static EstimateInt64 ToEstimate( this EstimateInt64 self )
    {
      if( ( self == null ) || self.IsEstimate )
        return self;

      return new EstimateInt64( self.Value, true );
    }

    internal static EstimateInt64 ToReal( this EstimateInt64 self )
    {
      if( ( self == null ) || ( ! self.IsEstimate ) )
        return self;

      return new EstimateInt64( self.Value, false );
    }
  }
}
