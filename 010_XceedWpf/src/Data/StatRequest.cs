/*
 * Carries the StatFunction a stat query should evaluate; the internal constructor rejects null, so
 * StatFunction is never null afterwards.
 */
using System;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  public sealed class StatRequest
  {
    internal StatRequest( StatFunction statFunction )
    {
      if( statFunction == null )
        throw new ArgumentNullException( "statFunction" );

      StatFunction = statFunction;
    }

    public StatFunction StatFunction
    {
      get;
      private set;
    }
  }
}
