/*
 * Template selector that maps a SensorPlateLayoutPosition to one of eight settable templates. It
 * chooses first by position and then by plate type, and for Left or Right brackets it also uses
 * the highlight flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelraLin.Collect.Core.SensorPlate;

namespace MotionCatalyst.Present.UserControls.SensorPlates;

public sealed class SensorPlateLayoutPositionSelector : DataTemplateSelector
{
    public DataTemplate? BracketCustom { get; set; }
    public DataTemplate? BracketWide { get; set; }
    public DataTemplate? BracketWideHighlighted { get; set; }
    public DataTemplate? BracketNarrow { get; set; }
    public DataTemplate? BracketNarrowHighlighted { get; set; }
    public DataTemplate? MatCustom { get; set; }
    public DataTemplate? MatNarrow { get; set; }
    public DataTemplate? MatWide { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // Items of any other type go to the base selector. A SensorPlateLayoutPosition whose
        // position or plate type is not listed throws ArgumentOutOfRangeException.
        if (item is SensorPlateLayoutPosition position)
            return position.Position switch
            {
                SensorPlatesPositionEnum.Left => position.PlateType switch
                {
                    SensorPlateWithCustomGapType.Bracket => position.Highlighted ? BracketNarrowHighlighted! : BracketNarrow!,
                    SensorPlateWithCustomGapType.Mat => MatNarrow!,
                    _ => throw new ArgumentOutOfRangeException()
                },
                SensorPlatesPositionEnum.Right => position.PlateType switch
                {
                    SensorPlateWithCustomGapType.Bracket => position.Highlighted ? BracketWideHighlighted! : BracketWide!,
                    SensorPlateWithCustomGapType.Mat => MatWide!,
                    _ => throw new ArgumentOutOfRangeException()
                },
                SensorPlatesPositionEnum.Custom => position.PlateType switch
                {
                    SensorPlateWithCustomGapType.Bracket => BracketCustom!,
                    SensorPlateWithCustomGapType.Mat => MatCustom!,
                    _ => throw new ArgumentOutOfRangeException()
                },
                _ => throw new ArgumentOutOfRangeException()
            };
        return base.SelectTemplate(item, container);
    }
}
