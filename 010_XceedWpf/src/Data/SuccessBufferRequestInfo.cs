/*
 * A request record that also keeps an inline count, stored as given; DynamicBufferConfiguration
 * counts its fetch size toward the consumption rate, as it does for every non-active record.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal sealed class SuccessBufferRequestInfo : BufferRequestInfo
  {
    internal SuccessBufferRequestInfo( int fetchSize, int inlineCount, TimeSpan responseTime, DateTime timeStamp )
      : base( fetchSize, responseTime, timeStamp )
    {
      this.InlineCount = inlineCount;
    }

    internal int InlineCount
    {
      get;
      private set;
    }
  }
}
