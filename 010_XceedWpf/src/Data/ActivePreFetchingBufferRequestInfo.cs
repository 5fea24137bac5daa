/*
 * Buffer request record for active pre-fetching; it only passes fetch size, response time and
 * timestamp to its base.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal sealed class ActivePreFetchingBufferRequestInfo : BufferRequestInfo
  {
    internal ActivePreFetchingBufferRequestInfo( int fetchSize, TimeSpan responseTime, DateTime timeStamp )
      : base( fetchSize, responseTime, timeStamp )
    {
    }
  }
}
