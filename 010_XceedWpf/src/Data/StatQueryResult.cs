/*
 * Wraps a required StatResult, rejecting null, and exposes it only to code inside this assembly.
 */
using System;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  public sealed class StatQueryResult
  {
    public StatQueryResult( StatResult result )
    {
      if( result == null )
        throw new ArgumentNullException( "result" );

      Result = result;
    }

    internal StatResult Result
    {
      get;
      private set;
    }
  }
}
