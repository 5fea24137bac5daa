/*
 * A request record for passive prefetching that also keeps the initially requested size as an
 * absolute value; DynamicBufferConfiguration uses the largest FetchSize among these records and
 * averages their response times.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal sealed class PassivePreFetchingBufferRequestInfo : BufferRequestInfo
  {
    internal PassivePreFetchingBufferRequestInfo( int fetchSize, int initialFetchSize, TimeSpan responseTime, DateTime timeStamp )
      : base( fetchSize, responseTime, timeStamp )
    {
      this.InitialFetchSize = Math.Abs( initialFetchSize );
    }

    public int InitialFetchSize
    {
      get;
      private set;
    }
  }
}
