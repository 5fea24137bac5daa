/*
 * A buffer configuration that turns buffering off: it keeps no request history and returns zero
 * for capacity and for both prefetch sizes, whatever the BufferInfo holds.
 */
namespace Xceed.Wpf.Data
{
  internal sealed class DisabledBufferConfiguration : BufferConfiguration
  {
    internal DisabledBufferConfiguration()
    {
    }

    internal override void Initialize( BufferInfo bufferInfo )
    {
      bufferInfo.SetRequestsHistoryLength( 0 );
    }

    internal override int GetActivePreFetchSize( BufferInfo bufferInfo )
    {
      return 0;
    }

    internal override int GetPassivePreFetchSize( BufferInfo bufferInfo )
    {
      return 0;
    }

    internal override int GetBufferCapacity( BufferInfo bufferInfo )
    {
      return 0;
    }
  }
}
