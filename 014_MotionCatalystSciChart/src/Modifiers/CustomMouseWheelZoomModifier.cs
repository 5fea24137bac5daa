/*
 * Changes mouse wheel zoom according to the modifier key. A plain wheel is left unhandled so the
 * event can pass on, Ctrl zooms as the base modifier does with no key, Shift zooms only along X,
 * and any other key goes to the base behavior.
 */
using System.Windows;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;

using SciChart.Core.Utility.Mouse;

namespace MotionCatalyst.SciChart.Modifiers;

public sealed class CustomMouseWheelZoomModifier : MouseWheelZoomModifier
{
    public override void OnModifierMouseWheel(ModifierMouseArgs e)
    {
        switch (e.Modifier)
        {
            case MouseModifier.None:
            {
                e.Handled = false;
                break;
            }
            case MouseModifier.Ctrl:
            {
                // Clearing the modifier lets the base zoom treat the event as an unmodified wheel.
                e.Modifier = MouseModifier.None;
                base.OnModifierMouseWheel(e);
                break;
            }

            case MouseModifier.Shift:
            {
                e.Handled = true;
                using (ParentSurface.SuspendUpdates())
                {
                    // One wheel notch reports a delta of 120, so a notch forward gives -1.0 and a
                    // notch back gives 1.0; larger deltas scale linearly.
                    double direction = -e.Delta / (double)120;
                    Point ep = GetPointRelativeTo(e.MousePoint, ModifierSurface);
                    // XDirection applies to this zoom only; the previous direction is restored
                    // after it.
                    XyDirection previousDirection = XyDirection;
                    SetCurrentValue(XyDirectionProperty, XyDirection.XDirection);
                    PerformZoom(ep, direction);
                    SetCurrentValue(XyDirectionProperty, previousDirection);
                    SetCurrentValue(ActionTypeProperty, ActionType);
                }

                break;
            }
            default:
            {
                base.OnModifierMouseWheel(e);
                break;
            }
        }
    }
}
