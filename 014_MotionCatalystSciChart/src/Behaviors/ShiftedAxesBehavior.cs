/*
 * After every render of the attached surface, repositions its Y axes on their canvas. Center axes
 * are stretched to the render surface height. Left-aligned axes are placed at the right edge of
 * the render surface and right-aligned axes at its left edge, so each axis is drawn on the side
 * opposite its alignment.
 */
using System;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;

namespace MotionCatalyst.SciChart.Behaviors;

public sealed class ShiftedAxesBehavior : Behavior<SciChartSurface>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Rendered += SciChart_OnRendered;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Rendered -= SciChart_OnRendered;
    }

    private void SciChart_OnRendered(object? sender, EventArgs eventArgs)
    {
        // Suspending updates batches all size and position changes into one redraw.
        using (AssociatedObject.SuspendUpdates())
        {
            foreach (var axisBase in AssociatedObject.YAxes)
            {
                var axis = (AxisBase)axisBase;

                if (axis.IsCenterAxis)
                {
                    axis.Height = AssociatedObject.RenderSurface.ActualHeight;
                }

                if (axis.AxisAlignment == AxisAlignment.Left)
                {
                    Canvas.SetTop(axis, 0);
                    Canvas.SetLeft(axis, AssociatedObject.RenderSurface.ActualWidth - axis.ActualWidth);
                }

                if (axis.AxisAlignment == AxisAlignment.Right)
                {
                    Canvas.SetTop(axis, 0);
                    Canvas.SetLeft(axis, 0);
                }
            }
        }
    }
}
