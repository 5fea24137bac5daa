/*
 * Sizes a buffer adaptively from the requests recorded in a BufferInfo. Initialize sets a 50-entry
 * history, copies the configured ranges into the BufferInfo and puts a new Storage in its State.
 * Every Get method casts State back to Storage, so Initialize must run first. GetBufferCapacity
 * estimates the consumption rate over the last five seconds and the average response time, sizes
 * the buffer for five seconds of consumption plus a boosted prefetch, widens the result by the
 * center of gravity, and then shrinks it gradually or not at all. It also saves the prefetch size
 * and the largest passive fetch in Storage, which GetActivePreFetchSize reads later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  public sealed class DynamicBufferConfiguration : BufferConfiguration
  {
    public DynamicBufferConfiguration()
    {
    }

    /// <summary>
    /// Values are not checked here; negative values or a minimum above the maximum make
    /// SetCapacityRange throw when Initialize runs.
    /// </summary>
    public DynamicBufferConfiguration( int minimumBufferCapacity, int maximumBufferCapacity )
      : this()
    {
      m_minimumBufferCapacity = minimumBufferCapacity;
      m_maximumBufferCapacity = maximumBufferCapacity;
    }

    public DynamicBufferConfiguration( int minimumBufferCapacity, int maximumBufferCapacity,
      int minimumActivePreFetchSize, int maximumActivePreFetchSize )
      : this( minimumBufferCapacity, maximumBufferCapacity )
    {
      m_minimumActivePreFetchSize = minimumActivePreFetchSize;
      m_maximumActivePreFetchSize = maximumActivePreFetchSize;
    }

    public DynamicBufferConfiguration( int minimumBufferCapacity, int maximumBufferCapacity,
      int minimumActivePreFetchSize, int maximumActivePreFetchSize, int minimumPassivePreFetchSize, int maximumPassivePreFetchSize )
      : this( minimumBufferCapacity, maximumBufferCapacity, minimumActivePreFetchSize, maximumActivePreFetchSize )
    {
      m_minimumPassivePreFetchSize = minimumPassivePreFetchSize;
      m_maximumPassivePreFetchSize = maximumPassivePreFetchSize;
    }

    /// <summary>
    /// Each call replaces State with a new Storage, which discards any rates and counters
    /// remembered from earlier calls.
    /// </summary>
    internal override void Initialize( BufferInfo bufferInfo )
    {
      bufferInfo.SetRequestsHistoryLength( HistoryLength );
      bufferInfo.SetCapacityRange( m_minimumBufferCapacity, m_maximumBufferCapacity );
      bufferInfo.SetActivePreFetchingSizeRange( m_minimumActivePreFetchSize, m_maximumActivePreFetchSize );
      bufferInfo.SetPassivePreFetchingSizeRange( m_minimumPassivePreFetchSize, m_maximumPassivePreFetchSize );
      bufferInfo.State = new Storage();
    }

    /// <summary>
    /// Reads the size saved by the last GetBufferCapacity call (0 before one). Example: a saved
    /// size of 40, capacity 200 and size 100 leave 100 free slots, which is more than 40, so the
    /// result is ceil(40 * 1.25) = 50; with 40 or fewer free slots the result stays 40.
    /// </summary>
    internal override int GetActivePreFetchSize( BufferInfo bufferInfo )
    {
      int activePreFetchSize = GetStorage( bufferInfo ).ActivePreFetchSize;
      if( ( bufferInfo.Capacity - bufferInfo.Size ) > activePreFetchSize )
      {
        activePreFetchSize = ( int )Math.Ceiling( activePreFetchSize * ActivePreFetchSizeBoostRatio );
      }

      return activePreFetchSize;
    }

    /// <summary>
    /// The largest FetchSize among the passive prefetch records in the history; 0 when there are
    /// none.
    /// </summary>
    internal override int GetPassivePreFetchSize( BufferInfo bufferInfo )
    {
      return GetMaximumFetchSize( bufferInfo.RequestsHistory );
    }

    /// <summary>
    /// Example: a rate of 20 items/s needs 20 * 5 = 100 items; a response time of 0.8 s adds
    /// ceil(20 * 0.8 * 1.25) = 20 for 120; a center of 0.5 widens this to 120 / 0.5 = 240, which is
    /// then raised to at least the largest passive fetch seen and passed to ShrinkBufferCapacity.
    /// </summary>
    internal override int GetBufferCapacity( BufferInfo bufferInfo )
    {
      double consumptionRate = GetConsumptionRate( bufferInfo );

      // A rate of zero or less means there are no recent non-active requests and no remembered
      // rate, so sizing falls back to the largest passive fetch.
      bool consumptionRateIsMeaningless = ( consumptionRate <= 0d );

      double spareTime = GetSpareTimeInSeconds();

      int maximumFetchSize = GetMaximumFetchSize( bufferInfo.RequestsHistory );
      int requiredCapacity;
      if( consumptionRateIsMeaningless )
      {
        requiredCapacity = ( int )Math.Ceiling( maximumFetchSize * spareTime );
      }
      else
      {
        requiredCapacity = ( int )Math.Ceiling( consumptionRate * spareTime );
      }

      TimeSpan responseTime = GetResponseTime( bufferInfo );
      // Zero whenever the rate is zero, which is why the fallback path below keeps the larger of
      // the stored size and the largest fetch.
      int activePreFetchSize = ( int )Math.Ceiling( consumptionRate * responseTime.TotalSeconds * ActivePreFetchSizeBoostRatio );

      Storage storage = GetStorage( bufferInfo );
      storage.MaximumFetchSize = Math.Max( storage.MaximumFetchSize, maximumFetchSize );
      storage.ActivePreFetchSize = ( consumptionRateIsMeaningless ) ? Math.Max( storage.ActivePreFetchSize, maximumFetchSize ) : activePreFetchSize;

      requiredCapacity += activePreFetchSize;

      int capacity = this.ExtendBufferCapacity( bufferInfo, requiredCapacity );
      // Storage keeps the largest passive fetch across calls, so capacity never drops below a
      // fetch already seen.
      capacity = Math.Max( capacity, storage.MaximumFetchSize );

      if( consumptionRateIsMeaningless == false )
      {
        capacity = this.ShrinkBufferCapacity( bufferInfo, capacity );
      }
      else
      {
        // On the fallback path capacity never goes below the current capacity, so the buffer
        // cannot shrink without a measured rate.
        capacity = Math.Max( capacity, bufferInfo.Capacity );
      }

      return capacity;
    }

    private static Storage GetStorage( BufferInfo bufferInfo )
    {
      return bufferInfo.State as Storage;
    }

    /// <summary>
    /// A fresh positive rate is saved to Storage; otherwise the last saved rate is reused, and the
    /// result is still 0 if none was ever saved.
    /// </summary>
    private static double GetConsumptionRate( BufferInfo bufferInfo )
    {
      Storage storage = GetStorage( bufferInfo );

      double consumptionRate = GetItemsConsumedPerSecond( bufferInfo );
      if( consumptionRate <= 0d )
      {
        if( storage.ConsumptionRate.HasValue == true )
        {
          consumptionRate = storage.ConsumptionRate.Value;
        }
      }
      else
      {
        storage.ConsumptionRate = consumptionRate;
      }

      return consumptionRate;
    }

    /// <summary>
    /// Same fallback pattern as the consumption rate: a positive measured time is saved, and
    /// otherwise the last saved time (or zero) is used.
    /// </summary>
    private static TimeSpan GetResponseTime( BufferInfo bufferInfo )
    {
      Storage storage = GetStorage( bufferInfo );

      TimeSpan responseTime = GetResponseTime( bufferInfo.RequestsHistory );
      if( responseTime <= TimeSpan.Zero )
      {
        responseTime = storage.ResponseTime.GetValueOrDefault( TimeSpan.Zero );
        // ResponseTime may still be zero at this stage, but this is ok.
      }
      else
      {
        storage.ResponseTime = responseTime;
      }

      return responseTime;
    }

    /// <summary>
    /// SpareTime is fixed at 5 s, so this returns 5; the clamp keeps the result from going
    /// negative.
    /// </summary>
    private static double GetSpareTimeInSeconds()
    {
      return Math.Max( SpareTime.TotalSeconds, 0d );
    }

    /// <summary>
    /// Divides by the larger of the center of gravity and its complement, leaving room on the
    /// heavier side. Example: a center of 0.7 turns 100 into ceil(100 / 0.7) = 143; a center of 0.5
    /// doubles the capacity. The divisor is at least 0.5, and results above int.MaxValue are
    /// capped.
    /// </summary>
    private int ExtendBufferCapacity( BufferInfo bufferInfo, int minimumCapacity )
    {
      double centerOfGravity = bufferInfo.CenterOfGravity;

      // Check if the center of gravity falls within a valid range.
      bool completeConsumptionForward = ( centerOfGravity >= 1d );
      bool completeConsumptionBackward = ( centerOfGravity <= 0d );

      if( completeConsumptionForward || completeConsumptionBackward )
      {
        // The center of gravity is invalid, just return the specified minimum capacity.
        return minimumCapacity;
      }

      double proportionnalCenter = Math.Max( centerOfGravity, 1d - centerOfGravity );

      double extendedCapacityCandidate = ( minimumCapacity / proportionnalCenter );

      bool capCandidateIsOkay = ( ( double.IsNaN( extendedCapacityCandidate ) == false ) && ( double.IsInfinity( extendedCapacityCandidate ) == false ) );
      if( capCandidateIsOkay )
      {
        if( extendedCapacityCandidate > int.MaxValue )
        {
          return int.MaxValue;
        }
        else
        {
          return ( int )Math.Ceiling( extendedCapacityCandidate );
        }
      }

      return minimumCapacity;
    }

    /// <summary>
    /// Starts from the larger of the proposed and the current capacity, so the only way below the
    /// current capacity is one shrink step. Example: capacity 1000, proposed 300, size 500: the
    /// threshold is 200, and 300 is not above 800, so the counter rises; on the call after it
    /// reaches 20, the step is ceil(700 * 0.2) = 140, which gives 860.
    /// </summary>
    private int ShrinkBufferCapacity( BufferInfo bufferInfo, int maximumCapacity )
    {
      Storage storage = GetStorage( bufferInfo );

      int holdingCapacity = Math.Max( maximumCapacity, bufferInfo.Capacity );

      if( maximumCapacity < bufferInfo.Size )
      {
        // We don't want to decrease BufferSize by 1 for a single request for example.
        int shrinkThreshold = ( int )Math.Floor( bufferInfo.Capacity * DynamicBufferConfiguration.ShrinkThresholdRatio );
        if( maximumCapacity > ( bufferInfo.Capacity - shrinkThreshold ) )
        {
          storage.ShrinkCount = 0;
        }
        else if( storage.ShrinkCount >= ShrinkCountToReleaseItems )
        {
          // We can't wait for the buffer to consume all items (as this also means 0 network activity).
          // Therefore, we process the buffer by releasing merely a portion of the items so that
          // network requests are not delayed too much at once.
          int shrinkStep = ( int )Math.Ceiling( ( ( bufferInfo.Capacity - maximumCapacity ) * DynamicBufferConfiguration.ShrinkRatio ) );
          holdingCapacity -= shrinkStep;
          storage.ShrinkCount = 0;
        }
        else
        {
          storage.ShrinkCount++;
        }
      }
      else
      {
        // A proposed capacity at or above the current size resets the counter, so only consecutive
        // low proposals lead to a release.
        storage.ShrinkCount = 0;
      }

      return holdingCapacity;
    }

    /// <summary>
    /// Only passive prefetch records count; success and active records are ignored.
    /// </summary>
    private static int GetMaximumFetchSize( IEnumerable<BufferRequestInfo> requestsHistory )
    {
      int maximumFetchSize = 0;

      foreach( BufferRequestInfo entry in requestsHistory )
      {
        PassivePreFetchingBufferRequestInfo passiveRequest = entry as PassivePreFetchingBufferRequestInfo;
        if( passiveRequest != null )
        {
          maximumFetchSize = Math.Max( maximumFetchSize, passiveRequest.FetchSize );
        }
      }

      return maximumFetchSize;
    }

    /// <summary>
    /// Sums the fetch sizes of non-active requests from the last 5 s and divides by the smaller of
    /// the age of the oldest one (at least 0.1 s) and the number of requests. Example: three
    /// 30-item requests, the oldest 2 s old, give 90 / min(2, 3) = 45 items/s. A single request
    /// divides by at most 1, so the result is at least its fetch size.
    /// </summary>
    private static double GetItemsConsumedPerSecond( BufferInfo bufferInfo )
    {
      // The records are compared with DateTime.Now, so their timestamps must use local time.
      DateTime now = DateTime.Now;

      List<BufferRequestInfo> recentRequests = bufferInfo.RequestsHistory
        .Where( ri => ( ( ri is ActivePreFetchingBufferRequestInfo ) == false ) && ( now.Subtract( ri.TimeStamp ) <= SpareTime ) )
        .OrderByDescending( ri => ri.TimeStamp )
        .ToList();

      double consumptionRate = 0d;

      if( recentRequests.Count > 0 )
      {
        recentRequests.ForEach( ri =>
        {
          consumptionRate += ri.FetchSize;
        } );

        // The list is sorted newest first, so Last() is the oldest request in the window.
        DateTime lastRequestTime = recentRequests.Last().TimeStamp;

        TimeSpan ellapsedTime = now.Subtract( lastRequestTime );

        double greatestTimeSpan = Math.Max( DynamicBufferConfiguration.MinimumConsumptionTime, ellapsedTime.TotalSeconds );

        if( ( recentRequests.Count > 1 ) || ( greatestTimeSpan >= 1d ) )
        {
          consumptionRate = ( consumptionRate / Math.Min( greatestTimeSpan, recentRequests.Count ) );
        }
      }

      return consumptionRate;
    }

    /// <summary>
    /// Averages passive and active response times separately. If one is missing the other is
    /// returned (possibly zero), and if both exist their mean is used; for example 0.6 s and 0.2 s
    /// give 0.4 s.
    /// </summary>
    private static TimeSpan GetResponseTime( IEnumerable<BufferRequestInfo> requestsHistory )
    {
      TimeSpan passivePreFetchingResponseTime = GetAverageResponseTime( requestsHistory
        .Where( ri => ( ri is PassivePreFetchingBufferRequestInfo ) )
        .Select( ri => ri.ResponseTime ) );

      TimeSpan activePreFetchingResponseTime = GetAverageResponseTime( requestsHistory
        .Where( ri => ( ri is ActivePreFetchingBufferRequestInfo ) )
        .Select( ri => ri.ResponseTime ) );

      bool passivePreFetchingTimeUnavailable = ( passivePreFetchingResponseTime <= TimeSpan.Zero );
      bool activePreFetchingTimeUnavailable = ( activePreFetchingResponseTime <= TimeSpan.Zero );

      if( passivePreFetchingTimeUnavailable )
        return activePreFetchingResponseTime;

      if( activePreFetchingTimeUnavailable )
        return passivePreFetchingResponseTime;

      return TimeSpan.FromSeconds( ( activePreFetchingResponseTime + passivePreFetchingResponseTime ).TotalSeconds / 2d );
    }

    private static TimeSpan GetAverageResponseTime( IEnumerable<TimeSpan> responseTimes )
    {
      TimeSpan total = TimeSpan.Zero;
      int count = 0;
      foreach( TimeSpan responseTime in responseTimes )
      {
        total += responseTime;
        count++;
      }

      // With no entries the total is zero, and with one entry it is that entry's time, so no
      // division is needed.
      if( count <= 1 )
      {
        return total;
      }

      return TimeSpan.FromMilliseconds( total.TotalMilliseconds / count );
    }

    private int m_minimumBufferCapacity = DynamicBufferConfiguration.MinimumBufferCapacity;
    private int m_maximumBufferCapacity = DynamicBufferConfiguration.MaximumBufferCapacity;
    private int m_minimumActivePreFetchSize = DynamicBufferConfiguration.MinimumActivePreFetchSize;
    private int m_maximumActivePreFetchSize = DynamicBufferConfiguration.MaximumActivePreFetchSize;
    private int m_minimumPassivePreFetchSize = DynamicBufferConfiguration.MinimumPassivePreFetchSize;
    private int m_maximumPassivePreFetchSize = DynamicBufferConfiguration.MaximumPassivePreFetchSize;

    /// <summary>
    /// Used both as the look-back window for the consumption rate and as the number of seconds of
    /// consumption the buffer should hold.
    /// </summary>
    private static readonly TimeSpan SpareTime = TimeSpan.FromSeconds( 5d );

    private const int HistoryLength = 50;
    private const int MinimumBufferCapacity = 10;
    private const int MaximumBufferCapacity = 5000;
    private const int MinimumActivePreFetchSize = 5;
    private const int MaximumActivePreFetchSize = 1000;
    private const int MinimumPassivePreFetchSize = 0;
    private const int MaximumPassivePreFetchSize = 250;
    private const double ActivePreFetchSizeBoostRatio = 1.25d;
    private const double ShrinkThresholdRatio = 0.2d;
    private const double MinimumConsumptionTime = 0.1d;// seconds
    private const double ShrinkRatio = 0.2d;
    private const int ShrinkCountToReleaseItems = 20;

    /// <summary>
    /// Memory kept per BufferInfo between calls: the last good rate and response time, the saved
    /// prefetch size, the largest passive fetch, and the consecutive shrink counter.
    /// </summary>
    private class Storage
    {
      internal double? ConsumptionRate;
      internal TimeSpan? ResponseTime;
      internal int ActivePreFetchSize;
      internal int MaximumFetchSize;
      internal int ShrinkCount;
    }
  }
}
