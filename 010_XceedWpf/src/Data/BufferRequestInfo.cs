/*
 * An immutable record of one buffer request: how many items were fetched, how long the response
 * took, and when. The fetch size is stored as an absolute value, so -20 is kept as 20.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal abstract class BufferRequestInfo
  {
    internal BufferRequestInfo( int fetchSize, TimeSpan responseTime, DateTime timeStamp )
    {
      this.FetchSize = Math.Abs( fetchSize );
      this.ResponseTime = responseTime;
      this.TimeStamp = timeStamp;
    }

    public int FetchSize
    {
      get;
      private set;
    }

    public TimeSpan ResponseTime
    {
      get;
      private set;
    }

    public DateTime TimeStamp
    {
      get;
      private set;
    }
  }
}
