/*
 * Item container for the plate layout items control; it carries each entry's physical rectangle as
 * a dependency property that SensorPlateLayoutPanel reads to size and place the entry.
 */
using MelraLin.WpfFramework.Helpers;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Utilities.Geometry;

namespace MotionCatalyst.Present.UserControls.Menu;

[TemplateVisualState(GroupName = "Main", Name = "StateNormal")]
[TemplateVisualState(GroupName = "Main", Name = "StateHighlighted")]
public sealed class SensorPlateLayoutEntryControl : ContentControl
{
    /// <summary>
    /// Registered with AffectsParentMeasure and AffectsParentArrange, so changing one entry's
    /// rectangle makes the parent panel run its measure and arrange passes again.
    /// </summary>
    public static readonly DependencyProperty PhysicalRectWithUnitsProperty
        = For<SensorPlateLayoutEntryControl>.Register(v => v.PhysicalRectWithUnits, default(RectWithUnits),
            FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange);
    public RectWithUnits PhysicalRectWithUnits
    {
        get => (RectWithUnits)GetValue(PhysicalRectWithUnitsProperty);
        set => SetValue(PhysicalRectWithUnitsProperty, value);
    }
}
