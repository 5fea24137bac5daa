/*
 * A buffer configuration that returns the sizes given to its constructor on every call and ignores
 * the request history. The shorter constructors set the omitted prefetch sizes to 0. Values are
 * not validated here.
 */
namespace Xceed.Wpf.Data
{
  public sealed class FixedBufferConfiguration : BufferConfiguration
  {
    public FixedBufferConfiguration( int bufferCapacity )
      : this( bufferCapacity, 0 )
    {
    }

    public FixedBufferConfiguration( int bufferCapacity, int activePreFetchSize )
      : this( bufferCapacity, activePreFetchSize, 0 )
    {
    }

    public FixedBufferConfiguration( int bufferCapacity, int activePreFetchSize, int passivePreFetchSize )
    {
      m_bufferCapacity = bufferCapacity;
      m_activePreFetchSize = activePreFetchSize;
      m_passivePreFetchSize = passivePreFetchSize;
    }

    /// <summary>
    /// History length is set to 0 because none of the Get methods reads the history.
    /// </summary>
    internal override void Initialize( BufferInfo bufferInfo )
    {
      bufferInfo.SetRequestsHistoryLength( 0 );
    }

    internal override int GetActivePreFetchSize( BufferInfo bufferInfo )
    {
      return m_activePreFetchSize;
    }

    internal override int GetPassivePreFetchSize( BufferInfo bufferInfo )
    {
      return m_passivePreFetchSize;
    }

    internal override int GetBufferCapacity( BufferInfo bufferInfo )
    {
      return m_bufferCapacity;
    }

    private int m_bufferCapacity = 0;
    private int m_passivePreFetchSize = 0;
    private int m_activePreFetchSize = 0;
  }
}
