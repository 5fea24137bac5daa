/*
 * Holds a non-negative long count of items to skip; a negative count throws
 * ArgumentOutOfRangeException, and zero is allowed.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [ DebuggerDisplay( "Skip = {Count}" ) ]
  public sealed class SkipRequest
  {
    internal SkipRequest( long count )
    {
      if( count < 0 )
        throw new ArgumentOutOfRangeException( "count", "count must be greater than or equal to zero." );

      this.Count = count;
    }

    public long Count
    {
      get;
      private set;
    }
  }
}
