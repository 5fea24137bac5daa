namespace Xceed.Wpf.Data
{
  public abstract class BufferConfiguration
  {
    /// <summary>
    /// Subclasses supply the raw sizes; the Find methods below clamp them to the ranges held in the
    /// BufferInfo.
    /// </summary>
    internal abstract void Initialize( BufferInfo bufferInfo );
    internal abstract int GetActivePreFetchSize( BufferInfo bufferInfo );
    internal abstract int GetPassivePreFetchSize( BufferInfo bufferInfo );
    internal abstract int GetBufferCapacity( BufferInfo bufferInfo );

    internal BufferConfiguration()
    {
      // Internal constructor to make this an abstract class with an internal constructor,
      // which cannot be instantiated outside of the library.
    }

    /// <summary>
    /// Initializes the buffer configuration.
    /// </summary>
    /// <param name="configuration">
    /// The BufferConfiguration that sizes the buffer.
    /// </param>
    /// <param name="bufferInfo">
    /// The BufferInfo to prepare.
    /// </param>
    internal static void Prepare( BufferConfiguration configuration, BufferInfo bufferInfo )
    {
      // Check if the requester is already using a different configuration.
      // If it is, we need to force new initialization to ensure the
      // correct behavior to avoid cross configuration inconsistencies.
      if( ( bufferInfo.BufferConfiguration != null )
        && ( bufferInfo.BufferConfiguration != configuration ) )
      {
        // Resetting is meant to clear the initialized state, so the new configuration runs
        // Initialize below.
        bufferInfo.Reset();
      }

      // Initialize runs only once per BufferInfo until a reset, and the configuration is recorded
      // only after it completes.
      if( !bufferInfo.IsInitialized )
      {
        configuration.Initialize( bufferInfo );
        bufferInfo.IsInitialized = true;
        bufferInfo.BufferConfiguration = configuration;
      }
    }

    internal int FindActivePreFetchSize( BufferInfo bufferInfo )
    {
      int fetchSize = GetActivePreFetchSize( bufferInfo );
      int[] range = bufferInfo.ActivePreFetchingSizeRange;

      // Each range array holds the minimum at index 0 and the maximum at index 1; with 10..50 a
      // request of 80 gives 50.
      return Clamp( fetchSize, range[ 0 ], range[ 1 ] );
    }

    internal int FindPassivePreFetchSize( BufferInfo bufferInfo )
    {
      int fetchSize = GetPassivePreFetchSize( bufferInfo );
      int[] range = bufferInfo.PassivePreFetchingSizeRange;

      return Clamp( fetchSize, range[ 0 ], range[ 1 ] );
    }

    internal int FindBufferCapacity( BufferInfo bufferInfo )
    {
      int capacity = GetBufferCapacity( bufferInfo );
      int[] range = bufferInfo.CapacityRange;

      return Clamp( capacity, range[ 0 ], range[ 1 ] );
    }

    /// <summary>
    /// If minimum exceeds maximum, any value below the minimum returns the minimum and no check is
    /// made against the maximum.
    /// </summary>
    private static int Clamp( int value, int minimum, int maximum )
    {
      if( value < minimum )
        return minimum;

      if( value > maximum )
        return maximum;

      return value;
    }
  }
}
