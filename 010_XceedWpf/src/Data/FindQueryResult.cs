/*
 * Wraps a find query's FindResult and rejects a null result.
 */
using System;

namespace Xceed.Wpf.Data
{
  public sealed class FindQueryResult
  {
    public FindQueryResult( FindResult result )
    {
      if( result == null )
        throw new ArgumentNullException( "result" );

      this.Result = result;
    }

    public FindResult Result
    {
      get;
      private set;
    }
  }
}
