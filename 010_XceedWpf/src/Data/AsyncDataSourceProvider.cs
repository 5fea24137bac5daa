/*
 * Base class for asynchronous data source providers. Each internal Begin/End...Core override
 * passes its arguments unchanged to a matching protected abstract Begin/End pair that a subclass
 * implements, for count, data, group-count and stat queries. The class reports filtering,
 * skipping, sorting, caching and buffering as supported and itself as asynchronous; CanSort and
 * IsAsynchronous are sealed, so subclasses cannot change them. It also holds two settings exposed
 * through IAsyncDataSourceProvider and IBufferConfigurable: the query request interval and a
 * buffer configuration, which defaults to a new DynamicBufferConfiguration for each instance.
 */
using System;

namespace Xceed.Wpf.Data
{
  public abstract class AsyncDataSourceProvider : DataSourceProvider, IAsyncDataSourceProvider, IBufferConfigurable
  {
    protected AsyncDataSourceProvider()
    {
    }

    public override bool CanFilter
    {
      get
      {
        return true;
      }
    }

    public override bool CanSkip
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Sealed here, so no derived provider can report sorting as unsupported.
    /// </summary>
    internal sealed override bool CanSort
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Stored without validation, so any TimeSpan is accepted, negative ones included; it starts at
    /// zero.
    /// </summary>
    public TimeSpan QueryRequestInterval
    {
      get
      {
        return m_queryRequestInterval;
      }
      set
      {
        m_queryRequestInterval = value;
      }
    }

    /// <summary>
    /// The setter does not reject null; the inequality test only skips reassigning an equal value.
    /// </summary>
    public BufferConfiguration BufferConfiguration
    {
      get
      {
        return m_bufferConfiguration;
      }
      set
      {
        if( value != m_bufferConfiguration )
        {
          m_bufferConfiguration = value;
        }
      }
    }

    internal sealed override bool IsAsynchronous
    {
      get
      {
        return true;
      }
    }

    internal override bool IsCachingAllowed
    {
      get
      {
        return true;
      }
    }

    internal override bool IsBufferingAllowed
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The Core overrides add no logic, so the IAsyncResult, callback and state a subclass uses
    /// reach the caller unchanged.
    /// </summary>
    internal override IAsyncResult BeginExecuteCountQueryCore( CountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteCountQuery( queryParameters, callback, state );
    }

    /// <summary>
    /// A subclass starts the count query here and must return an IAsyncResult that its
    /// EndExecuteCountQuery accepts later.
    /// </summary>
    protected abstract IAsyncResult BeginExecuteCountQuery( CountQueryParameters queryParameters, AsyncCallback callback, object state );

    internal override CountQueryResult EndExecuteCountQueryCore( IAsyncResult asyncResult )
    {
      return this.EndExecuteCountQuery( asyncResult );
    }

    /// <summary>
    /// Receives the IAsyncResult returned by BeginExecuteCountQuery and produces the finished count
    /// result.
    /// </summary>
    protected abstract CountQueryResult EndExecuteCountQuery( IAsyncResult asyncResult );

    internal override IAsyncResult BeginExecuteDataQueryCore( DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteDataQuery( queryParameters, callback, state );
    }

    protected abstract IAsyncResult BeginExecuteDataQuery( DataQueryParameters queryParameters, AsyncCallback callback, object state );

    internal override DataQueryResult EndExecuteDataQueryCore( IAsyncResult asyncResult )
    {
      return this.EndExecuteDataQuery( asyncResult );
    }

    protected abstract DataQueryResult EndExecuteDataQuery( IAsyncResult asyncResult );

    internal override IAsyncResult BeginExecuteGroupCountQueryCore( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteGroupCountQuery( queryParameters, callback, state );
    }

    protected abstract IAsyncResult BeginExecuteGroupCountQuery( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state );

    internal override GroupCountQueryResult EndExecuteGroupCountQueryCore( IAsyncResult asyncResult )
    {
      return this.EndExecuteGroupCountQuery( asyncResult );
    }

    protected abstract GroupCountQueryResult EndExecuteGroupCountQuery( IAsyncResult asyncResult );

    internal override IAsyncResult BeginExecuteStatQueryCore( StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteStatQuery( queryParameters, callback, state );
    }

    protected abstract IAsyncResult BeginExecuteStatQuery( StatQueryParameters queryParameters, AsyncCallback callback, object state );

    internal override StatQueryResult EndExecuteStatQueryCore( IAsyncResult asyncResult )
    {
      return this.EndExecuteStatQuery( asyncResult );
    }

    protected abstract StatQueryResult EndExecuteStatQuery( IAsyncResult asyncResult );

    #region Private Fields

    private TimeSpan m_queryRequestInterval = TimeSpan.Zero;
    /// <summary>
    /// Each provider gets its own dynamic configuration, so buffers are sized from observed
    /// requests unless another configuration is assigned.
    /// </summary>
    private BufferConfiguration m_bufferConfiguration = new DynamicBufferConfiguration();

    #endregion
  }
}
