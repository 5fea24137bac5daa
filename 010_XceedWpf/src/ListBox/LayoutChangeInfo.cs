/*
 * Holds per-property deltas for one container layout change, where NaN means that property does
 * not change. The constructor sets every delta to NaN, so a new instance is empty. IsEmpty is true
 * only while all nine deltas are still NaN, and it ignores ChangeType. AngleChange is wrapped
 * toward the range -180 to 180 on assignment.
 */
using System;

namespace Xceed.Wpf.ListBox
{
  internal class LayoutChangeInfo
  {
    internal LayoutChangeInfo()
    {
      this.XChange = Double.NaN;
      this.YChange = Double.NaN;
      this.WidthChange = Double.NaN;
      this.HeightChange = Double.NaN;
      this.MaximumHeightChange = Double.NaN;
      this.MaximumWidthChange = Double.NaN;
      this.OpacityChange = Double.NaN;
      this.AngleChange = Double.NaN;
      this.ScaleChange = Double.NaN;
    }

    internal ChangeType ChangeType { get; set; }
    internal double XChange { get; set; }
    internal double YChange { get; set; }
    internal double WidthChange { get; set; }
    internal double HeightChange { get; set; }
    internal double MaximumWidthChange { get; set; }
    internal double MaximumHeightChange { get; set; }
    internal double OpacityChange { get; set; }
    internal double AngleChange
    {
      get
      {
        return m_angleChange;
      }
      // Wraps once: 270 becomes -(360 - 270) = -90, -200 becomes 360 - 200 = 160, and 540 becomes
      // 180. Larger values are not fully reduced, so 900 becomes 540. NaN never equals itself, so
      // assigning NaN always stores it.
      set
      {
        if( m_angleChange != value )
        {
          m_angleChange = value;

          if( m_angleChange > 180.0 )
            m_angleChange = -( 360.0 - m_angleChange );

          if( m_angleChange < -180.0 )
            m_angleChange = 360 + m_angleChange;
        }
      }
    }
    internal double ScaleChange { get; set; }

    internal bool IsEmpty
    {
      get
      {
        return ( ( Double.IsNaN( this.XChange ) ) &&
                ( Double.IsNaN( this.YChange ) ) &&
                ( Double.IsNaN( this.WidthChange ) ) &&
                ( Double.IsNaN( this.HeightChange ) ) &&
                ( Double.IsNaN( this.MaximumWidthChange ) ) &&
                ( Double.IsNaN( this.MaximumHeightChange ) ) &&
                ( Double.IsNaN( this.AngleChange ) ) &&
                ( Double.IsNaN( this.OpacityChange ) ) &&
                ( Double.IsNaN( this.ScaleChange ) ) );
      }
    }

    /// <summary>
    /// Returns a fresh instance with every delta NaN, so IsEmpty is true until something is set.
    /// </summary>
    internal static LayoutChangeInfo CreateDefaultLayoutChangeInfo()
    {
      LayoutChangeInfo info = new LayoutChangeInfo();
      return info;
    }

    /// <summary>
    /// Starts at 0, but the constructor immediately replaces it with NaN through the AngleChange
    /// setter.
    /// </summary>
    private double m_angleChange;
  }
}
