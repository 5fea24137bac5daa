/*
 * Chart modifier that, on a double-click, runs an optional bound command and then animates every X
 * and Y axis back to its visible range limit.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WpfFramework.Helpers;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;

namespace MotionCatalyst.SciChart.Modifiers;

public sealed class DoubleClickToZoomExtentsModifier : ChartModifierBase
{
    // ############################################################################################
    public static readonly DependencyProperty CommandProperty = For<DoubleClickToZoomExtentsModifier>
        .Register(v => v.Command, default(ICommand));

    // ############################################################################################
    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    // ############################################################################################
    public override void OnModifierDoubleClick(ModifierMouseArgs e)
    {
        base.OnModifierDoubleClick(e);
        // The command is executed with a null parameter and without a CanExecute check.
        Command?.Execute(null);

        foreach (IAxis axis in XAxes.Concat(YAxes))
        {
            var rangeLimit = axis.VisibleRangeLimit;
            // Axes without a range limit keep their current visible range; the others animate to
            // the limit over 100 ms.
            if (rangeLimit != null)
            {
                axis.AnimateVisibleRangeTo(rangeLimit, 100.ms());
            }
        }
    }
}
