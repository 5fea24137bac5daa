/*
 * Keeps a list of ContainerDescription with lookups by DataPath, plus a forced sticky description
 * and an injected group header count that the list itself never reads. Both lookups are linear
 * scans that skip null entries and entries without a DataPath, and the first match wins.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  using ListBoxContainerConfigurationList = System.Collections.Generic.List<ContainerDescription>;

  internal class ContainerDescriptionList : ListBoxContainerConfigurationList
  {
    public ContainerDescription ForcedStickyContainerDescription
    {
      get;
      set;
    }

    public int InjectedGroupHeaderCount
    {
      get;
      set;
    }

    /// <summary>
    /// Returns null for a null path or when nothing matches, so callers must null-check rather than
    /// expect an exception.
    /// </summary>
    public ContainerDescription this[DataPath dataPath]
    {
      get
      {
        if( dataPath == null )
          return null;

        int count = this.Count;
        ContainerDescription currentConfiguration = null;
        DataPath currentDataPath = null;

        for( int i = 0; i < count; i++ )
        {
          currentConfiguration = base[i];
          if( currentConfiguration == null )
            continue;

          currentDataPath = currentConfiguration.DataPath;
          if( currentDataPath == null )
            continue;

          if( currentDataPath.Equals( dataPath ) )
            return currentConfiguration;
        }

        return null;
      }
    }

    /// <summary>
    /// Same scan as the DataPath indexer but returns the position, or -1 for a null path or no
    /// match. With duplicate paths the lowest index is returned.
    /// </summary>
    public int IndexOf( DataPath dataPath )
    {
      if( dataPath == null )
        return -1;

      int count = this.Count;
      ContainerDescription currentConfiguration = null;
      DataPath currentDataPath = null;

      for( int i = 0; i < count; i++ )
      {
        currentConfiguration = base[i];
        if( currentConfiguration == null )
          continue;

        currentDataPath = currentConfiguration.DataPath;
        if( currentDataPath == null )
          continue;

        if( currentDataPath.Equals( dataPath ) )
          return i;
      }

      return -1;
    }
  }
}
