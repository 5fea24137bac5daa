/*
 * Asynchronous base for index-based providers. It seals every ...Indexed hook of
 * IndexDataSourceProvider and forwards each one unchanged to a protected abstract Begin/End pair
 * for count, data, find, group-count and stat queries. Because the hooks are sealed, subclasses
 * supply only the query work through the abstract methods and cannot reroute the calls. The class
 * reports itself as asynchronous (sealed) and allows caching and buffering, but it does not
 * override the filter, skip or sort capabilities. It holds the query request interval and a buffer
 * configuration that defaults to a new DynamicBufferConfiguration.
 */
using System;

namespace Xceed.Wpf.Data
{
  public abstract class AsyncIndexDataSourceProvider : IndexDataSourceProvider, IAsyncDataSourceProvider, IBufferConfigurable
  {
    protected AsyncIndexDataSourceProvider()
    {
    }

    /// <summary>
    /// Accepts any TimeSpan without checks; the default is zero.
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
    /// Null is not rejected; the comparison only avoids reassigning an equal value.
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

    /// <summary>
    /// Sealed, so every subclass is treated as asynchronous.
    /// </summary>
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
    /// Sealed forwarding: the IAsyncResult returned here must be the one passed to
    /// EndExecuteCountQueryIndexed.
    /// </summary>
    internal sealed override IAsyncResult BeginExecuteCountQueryIndexed( CountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteCountQuery( queryParameters, callback, state );
    }

    protected abstract IAsyncResult BeginExecuteCountQuery( CountQueryParameters queryParameters, AsyncCallback callback, object state );

    internal sealed override CountQueryResult EndExecuteCountQueryIndexed( IAsyncResult asyncResult )
    {
      return this.EndExecuteCountQuery( asyncResult );
    }

    protected abstract CountQueryResult EndExecuteCountQuery( IAsyncResult asyncResult );

    internal sealed override IAsyncResult BeginExecuteDataQueryIndexed( DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteDataQuery( queryParameters, callback, state );
    }

    protected abstract IAsyncResult BeginExecuteDataQuery( DataQueryParameters queryParameters, AsyncCallback callback, object state );

    internal sealed override DataQueryResult EndExecuteDataQueryIndexed( IAsyncResult asyncResult )
    {
      return this.EndExecuteDataQuery( asyncResult );
    }

    protected abstract DataQueryResult EndExecuteDataQuery( IAsyncResult asyncResult );

    /// <summary>
    /// The index provider adds a find query, which follows the same Begin/End pairing as the other
    /// queries.
    /// </summary>
    internal sealed override IAsyncResult BeginExecuteFindQueryIndexed( FindQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteFindQuery( queryParameters, callback, state );
    }

    /// <summary>
    /// A subclass starts the find query here and returns the IAsyncResult that EndExecuteFindQuery
    /// receives.
    /// </summary>
    protected abstract IAsyncResult BeginExecuteFindQuery( FindQueryParameters queryParameters, AsyncCallback callback, object state );

    internal sealed override FindQueryResult EndExecuteFindQueryIndexed( IAsyncResult asyncResult )
    {
      return this.EndExecuteFindQuery( asyncResult );
    }

    protected abstract FindQueryResult EndExecuteFindQuery( IAsyncResult asyncResult );

    internal sealed override IAsyncResult BeginExecuteGroupCountQueryIndexed( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteGroupCountQuery( queryParameters, callback, state );
    }

    protected abstract IAsyncResult BeginExecuteGroupCountQuery( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state );

    internal sealed override GroupCountQueryResult EndExecuteGroupCountQueryIndexed( IAsyncResult asyncResult )
    {
      return this.EndExecuteGroupCountQuery( asyncResult );
    }

    protected abstract GroupCountQueryResult EndExecuteGroupCountQuery( IAsyncResult asyncResult );

    internal sealed override IAsyncResult BeginExecuteStatQueryIndexed( StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return this.BeginExecuteStatQuery( queryParameters, callback, state );
    }

    protected abstract IAsyncResult BeginExecuteStatQuery( StatQueryParameters queryParameters, AsyncCallback callback, object state );

    internal sealed override StatQueryResult EndExecuteStatQueryIndexed( IAsyncResult asyncResult )
    {
      return this.EndExecuteStatQuery( asyncResult );
    }

    protected abstract StatQueryResult EndExecuteStatQuery( IAsyncResult asyncResult );

    #region Private Fields

    private TimeSpan m_queryRequestInterval = TimeSpan.Zero;
    /// <summary>
    /// A fresh dynamic configuration for each instance, so providers never share buffer sizing
    /// state through this default.
    /// </summary>
    private BufferConfiguration m_bufferConfiguration = new DynamicBufferConfiguration();

    #endregion
  }
}
