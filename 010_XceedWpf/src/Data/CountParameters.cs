using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Parameters of a count: everything (no start position), the items from a sort position to
  /// the end, or only the group the sort position names (TargetGroup).
  /// </summary>
  [DebuggerDisplay( "StartPosition={StartPosition}, TargetGroup={TargetGroup}" )]
  internal struct CountParameters
  {
    private readonly SortPosition m_startPosition;
    private readonly bool m_targetGroup;
    private readonly DataSourceContext m_context;

    internal CountParameters( DataSourceContext context )
      : this( null, false, context )
    {
    }

    internal CountParameters( SortPosition startPosition, DataSourceContext context )
      : this( startPosition, false, context )
    {
    }

    internal CountParameters( SortPosition startPosition, bool targetGroup, DataSourceContext context )
    {
      if( targetGroup && ( startPosition == null ) )
        throw new ArgumentNullException( "startPosition" );

      m_startPosition = startPosition;
      m_targetGroup = targetGroup;
      m_context = context;
    }

    internal SortPosition StartPosition
    {
      get
      {
        return m_startPosition;
      }
    }

    internal bool TargetGroup
    {
      get
      {
        return m_targetGroup;
      }
    }

    internal DataSourceContext Context
    {
      get
      {
        return m_context;
      }
    }
  }
}
