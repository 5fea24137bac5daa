/*
 * Describes how one container is placed: its configuration, target position, opacity, scale and
 * rotation factors, z-index and scroll indices. IEquatable equality compares only DataPath, so two
 * descriptions at different positions count as equal when they point at the same data.
 */
using System;
using System.Windows;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  [System.Diagnostics.DebuggerDisplay( "DataPath {DataPath}, TargetPosition {TargetPosition}, OpacityFactor {OpacityFactor}, ScalingFactor {ScalingFactor}" )]
  internal class ContainerDescription : IEquatable<ContainerDescription>
  {
    internal ContainerDescription()
    {
      this.Configuration = null;
      m_targetPosition = new Point( 0, 0 );
    }

    internal ListBoxContainerConfigurationBase Configuration { get; set; }
    internal double OpacityFactor { get; set; }
    internal double ScalingFactor { get; set; }
    internal double RotateAngle { get; set; }

    internal Point TargetPosition
    {
      get
      {
        return m_targetPosition;
      }
      set
      {
        m_targetPosition = value;
      }
    }

    internal DataPath DataPath { get; set; }

    /// <summary>
    /// Configuration is null after construction, so reading Rect before a configuration is assigned
    /// throws NullReferenceException.
    /// </summary>
    internal Rect Rect
    {
      get
      {
        return new Rect( this.TargetPosition, this.Configuration.PrepareSize );
      }
    }

    internal double ProportionInEffectiveViewport
    {
      get;
      set;
    }

    internal double Proportion
    {
      get;
      set;
    }

    internal int ZIndex { get; set; }

    internal double ScrollIndexAsTopItem
    {
      get;
      set;
    }
    internal double ScrollIndexAsBottomItem
    {
      get;
      set;
    }

    /// <summary>
    /// Explicit implementation, so it is used only through IEquatable, for example by
    /// EqualityComparer&lt;ContainerDescription&gt;.Default in List lookups. Plain object.Equals
    /// stays reference equality. Two null DataPaths are equal; a null path here against a non-null
    /// one is not.
    /// </summary>
    bool IEquatable<ContainerDescription>.Equals(ContainerDescription other)
    {
      if( other == null )
        return false;

      DataPath otherDataPath = other.DataPath;
      DataPath ourDataPath = this.DataPath;

      if( ( ourDataPath == null ) && ( otherDataPath == null ) )
        return true;

      if( ourDataPath == null )
        return false;

      return ourDataPath.Equals( otherDataPath );
    }

    private Point m_targetPosition;
  }
}
