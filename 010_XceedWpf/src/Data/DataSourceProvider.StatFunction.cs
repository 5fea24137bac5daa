/*
 * Equality comparer that lets dictionaries and Contains treat equivalent StatFunction instances as
 * one key, using the functions' equivalence key and AreEquivalents; null hashes to 0.
 */
namespace Xceed.Wpf.Data
{

  using System.Collections.Generic;

  partial class DataSourceProvider
  {
    #region StatFunctionEqualityComparer Class

    sealed private class StatFunctionEqualityComparer : IEqualityComparer<Stats.StatFunction>
    {
      public int GetHashCode( Stats.StatFunction obj )
      {
        if( obj == null )
          return 0;

        return obj.GetEquivalenceKey();
      }

      public bool Equals( Stats.StatFunction x, Stats.StatFunction y )
      {
        return Stats.StatFunction.AreEquivalents( x, y );
      }
    }
    #endregion
  }
}
