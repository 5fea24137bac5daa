/*
 * Immutable pairing of a group path with its GroupState.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Xceed.Wpf.Data
{
  internal sealed class GroupExpansionState
  {
    private readonly DataPath m_path;
    private readonly GroupState m_state;

    internal GroupExpansionState( DataPath path, GroupState state )
    {
      if( path == null )
        throw new ArgumentNullException( "path" );

      // Rejects values outside the enum, such as a GroupState cast from an arbitrary integer, so
      // State always holds a defined member.
      if( !Enum.IsDefined( typeof( GroupState ), state ) )
        throw new ArgumentException( "Invalid value.", "state" );

      m_path = path;
      m_state = state;
    }

    internal DataPath Path
    {
      get
      {
        return m_path;
      }
    }

    internal GroupState State
    {
      get
      {
        return m_state;
      }
    }
  }
}
