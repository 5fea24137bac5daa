/*
 * Holds a non-negative int count of items to take; a negative count throws
 * ArgumentOutOfRangeException, and zero is allowed.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [ DebuggerDisplay( "Take = {Count}" ) ]
  public sealed class TakeRequest
  {
    internal TakeRequest( int count )
    {
      if( count < 0 )
        throw new ArgumentOutOfRangeException( "count", "count must be greater than or equal to zero." );

      this.Count = count;
    }

    public int Count
    {
      get;
      private set;
    }
  }
}
