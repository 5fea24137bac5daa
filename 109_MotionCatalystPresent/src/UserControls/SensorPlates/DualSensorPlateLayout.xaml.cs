/*
 * User control that condenses three inputs (plate position, highlight flag and plate type) into
 * one immutable SensorPlateLayoutPosition exposed through PositionLayout. Each input's change
 * callback builds a new value from that property's new value and the current values of the other
 * two, so PositionLayout follows every change. The constructor seeds it from the defaults before
 * InitializeComponent runs.
 */
using System.Windows;
using System.Windows.Controls;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.WpfFramework.Helpers;
using static MelraLin.WpfFramework.Helpers.For<
    MotionCatalyst.Present.UserControls.SensorPlates.DualSensorPlateLayout>;

namespace MotionCatalyst.Present.UserControls.SensorPlates;

/// <summary>
/// Interaction logic for DualSensorPlateLayout.xaml
/// </summary>
public sealed partial class DualSensorPlateLayout
{
    public static readonly DependencyProperty PositionProperty
        = Register(v => v.Position, SensorPlatesPositionEnum.Left, UpdatePositionLayout);
    public static readonly DependencyProperty HighlightedProperty 
        = Register(v => v.Highlighted, false, UpdatePositionLayout);
    public static readonly DependencyProperty PlateTypeProperty 
        = Register(v => v.PlateType, SensorPlateWithCustomGapType.Mat, UpdatePositionLayout);
    /// <summary>
    /// Registered with AffectsRender, so each new layout value triggers a re-render; because the
    /// value is a struct, every change replaces it whole.
    /// </summary>
    public static readonly DependencyProperty PositionLayoutProperty
        = Register(v => v.PositionLayout, default(SensorPlateLayoutPosition),
            FrameworkPropertyMetadataOptions.AffectsRender);
    
    public DualSensorPlateLayout()
    {
        // The change callbacks fire only when a value changes, so without this seed, built from
        // the defaults Mat, false and Left, PositionLayout would stay at
        // default(SensorPlateLayoutPosition).
        PositionLayout = new SensorPlateLayoutPosition(PlateType, Highlighted, Position);
        InitializeComponent();
    }

    public SensorPlatesPositionEnum Position
    {
        get => (SensorPlatesPositionEnum)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    public bool Highlighted
    {
        get => (bool)GetValue(HighlightedProperty);
        set => SetValue(HighlightedProperty, value);
    }

    public SensorPlateWithCustomGapType PlateType
    {
        get => (SensorPlateWithCustomGapType)GetValue(PlateTypeProperty);
        set => SetValue(PlateTypeProperty, value);
    }

    public SensorPlateLayoutPosition PositionLayout
    {
        get => (SensorPlateLayoutPosition)GetValue(PositionLayoutProperty);
        set => SetValue(PositionLayoutProperty, value);
    }

    /// <summary>
    /// The three overloads differ only in their event-argument type, which decides which one each
    /// Register call above binds to. Each one takes e.NewValue for its own property and reads the
    /// other two from the control.
    /// </summary>
    private static void UpdatePositionLayout(
            DualSensorPlateLayout layout, 
            DependencyPropertyChangedEventArgs<SensorPlatesPositionEnum> e)
        => layout.PositionLayout = new SensorPlateLayoutPosition(
            layout.PlateType, 
            layout.Highlighted, 
            e.NewValue);

    private static void UpdatePositionLayout(
        DualSensorPlateLayout layout, DependencyPropertyChangedEventArgs<bool> e)
        => layout.PositionLayout = new SensorPlateLayoutPosition(
            layout.PlateType, 
            e.NewValue, 
            layout.Position);

    private static void UpdatePositionLayout(
        DualSensorPlateLayout layout, DependencyPropertyChangedEventArgs<SensorPlateWithCustomGapType> e)
        => layout.PositionLayout = new SensorPlateLayoutPosition(
            e.NewValue, 
            layout.Highlighted,
            layout.Position);
}
