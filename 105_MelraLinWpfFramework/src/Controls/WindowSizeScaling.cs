using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Rescales a WPF control size and position in response to a change in screen DPI.
/// </summary>
/// <remarks>
/// WPF maintains two coordinate spaces: logical units and device independent units. Since 1
/// <i>device independent unit</i> has always rendered as 1 <i>logical unit</i> at 96 DPI, no DPI
/// rescaling is necessary for WPF applications. Yet WPF controls have size and positioning
/// properties able to be manually defined in codebehind. These require scalingon DPI changes.
/// </remarks>
internal sealed class WindowSizeScaling
{
    private double _minWidthOriginal;

    private double _minHeightOriginal;

    private double _lastAppliedScaleFactorX = 1;

    private double _lastAppliedScaleFactorY = 1;

    private bool _ranCentering;

    public bool SkipNextRedundancyCheck { private get; set; }
    /// <summary>
    /// Rescales size limits and dimensions by the ratio of the new scale factor to the last applied
    /// one, clips them to the work area and centres the window once. It always returns the MinWidth
    /// and MinHeight captured on the first call that saw a positive MinWidth, not the rescaled
    /// values.
    /// </summary>
    public Size Rescale(DpiAwareWindow w, Size workAreaSizePhysical, double scaleFactorX, double scaleFactorY)
    {
        // Min constraints are stored at the time of first call of this method.
        if (_minWidthOriginal <= 0.0)
        {
            _minWidthOriginal = w.MinWidth;
            _minHeightOriginal = w.MinHeight;
        }

        // If skip flag is set, force re-scaling even though scale factors haven't changed.
        if (SkipNextRedundancyCheck)
        {
            SkipNextRedundancyCheck = false;
        }
        else
        {
            // True when either factor differs from the last applied one. Identical factors return
            // early so repeated notifications do not compound the scaling.
            bool skip = Math.Abs(scaleFactorX - _lastAppliedScaleFactorX) >= double.Epsilon ||
                        Math.Abs(scaleFactorY - _lastAppliedScaleFactorY) >= double.Epsilon;
            if (!skip)
            {
                return new Size(_minWidthOriginal, _minHeightOriginal);
            }
        }

        // Protect against incomplete initialization that would cause zero math. In this case,
        // configure scaling to return original values, showing a more natural appearance mode.
        if (Math.Abs(workAreaSizePhysical.Width) < double.Epsilon || Math.Abs(workAreaSizePhysical.Height) < double.Epsilon)
        {
            return new Size(_minWidthOriginal, _minHeightOriginal);
        }

        // Ratios are relative to the last applied factors, not to 1. For example, going from 1.25
        // to 1.5 gives 1.2, and an 800 wide window becomes 960, or the work area width if that is
        // smaller.
        double rescaleFactorX = scaleFactorX / _lastAppliedScaleFactorX;
        double rescaleFactorY = scaleFactorY / _lastAppliedScaleFactorY;

        // Sets a WPF dependency property only when unbound. When a binding is attached (e.g.
        // RestoreBounds), setting the property would kick the binding into permanent manual
        // mode, severing round-trip persistence and producing a mismatched X/Y pair that
        // puts the window on an unexpected monitor. Skipping lets the binding refresh from
        // its source after the Dispatcher drains, yielding a coherent, natural set of values.
        static void SetUnlessBound(DependencyObject obj, DependencyProperty prop, double value)
        {
            if (BindingOperations.GetBindingExpressionBase(obj, prop) != null)
            {
                global::MotionCatalyst.Logging.Log.Present.Trace(
                    (FormattableString)$"Skipping DPI rescale for {prop.Name} — active binding");
                return;
            }

            obj.SetValue(prop, value);
        }

        // Only upper bounds are clipped. Values are compared with the work area in the same units
        // that are written back.
        double ClipByMonitorX(double value)
        {
            return value > workAreaSizePhysical.Width ? workAreaSizePhysical.Width : value;
        }

        double ClipByMonitorY(double value)
        {
            return value > workAreaSizePhysical.Height ? workAreaSizePhysical.Height : value;
        }

        void RescaleMaxConstraints()
        {
            // An infinite MaxWidth means no limit and must stay infinite.
            if (!double.IsInfinity(w.MaxWidth))
            {
                SetUnlessBound(w, FrameworkElement.MaxWidthProperty, ClipByMonitorX(w.MaxWidth * rescaleFactorX));
            }

            if (!double.IsInfinity(w.MaxHeight))
            {
                SetUnlessBound(w, FrameworkElement.MaxHeightProperty, ClipByMonitorY(w.MaxHeight * rescaleFactorY));
            }
        }

        void RescaleMinConstraints()
        {
            if (w.MinWidth >= 0.0)
            {
                SetUnlessBound(w, FrameworkElement.MinWidthProperty, ClipByMonitorX(w.MinWidth * rescaleFactorX));
            }

            if (w.MinHeight >= 0.0)
            {
                SetUnlessBound(w, FrameworkElement.MinHeightProperty, ClipByMonitorY(w.MinHeight * rescaleFactorY));
            }
        }

        void RescaleSizes()
        {
            // A NaN Width means auto sizing, so there is no explicit value to scale.
            if (!double.IsNaN(w.Width))
            {
                SetUnlessBound(w, FrameworkElement.WidthProperty, ClipByMonitorX(w.Width * rescaleFactorX));
            }

            if (!double.IsNaN(w.Height))
            {
                SetUnlessBound(w, FrameworkElement.HeightProperty, ClipByMonitorY(w.Height * rescaleFactorY));
            }
        }

        // Stored before any property is set, so the next call computes its ratio from these
        // factors.
        _lastAppliedScaleFactorX = scaleFactorX;
        _lastAppliedScaleFactorY = scaleFactorY;

        // Suspends dispatcher processing so layout and bindings do not react between the
        // individual min, size and max writes.
        using (w.Dispatcher.DisableProcessing())
        {
            // Order keeps min at or below max during the writes. When growing, max is raised first
            // so the size is not clamped by the old max, and min is raised last so it never
            // exceeds the current max. When shrinking, the reverse applies. Only the X ratio
            // chooses the order, and it is also used for height.
            if (rescaleFactorX >= 1)
            {
                RescaleMaxConstraints();
                RescaleSizes();
                RescaleMinConstraints();
            }
            else if (rescaleFactorX < 1)
            {
                RescaleMinConstraints();
                RescaleSizes();
                RescaleMaxConstraints();
            }
        }

        CenterWindow(w, workAreaSizePhysical);

        return new Size(_minWidthOriginal, _minHeightOriginal);
    }

    private void CenterWindow(DpiAwareWindow w, Size workAreaSizePhysical)
    {
        void CenterByScreen()
        {
            // For example, a work area 1920 wide and a window 800 wide give Left 560. Max with
            // zero keeps the left and top edges from going negative.
            w.Left = Math.Max((0.5 * workAreaSizePhysical.Width) - (0.5 * w.ActualWidth), 0.0);
            w.Top = Math.Max((0.5 * workAreaSizePhysical.Height) - (0.5 * w.ActualHeight), 0.0);
        }

        void CenterByOwner()
        {
            var screenscoords = w.Owner.PointToScreen(new(0, 0));

            w.Left = Math.Max(screenscoords.X + (0.5 * w.Owner.ActualWidth) - (0.5 * w.ActualWidth), 0.0);
            w.Top = Math.Max(screenscoords.Y + (0.5 * w.Owner.ActualHeight) - (0.5 * w.ActualHeight), 0.0);
        }

        // Centring runs at most once per instance, on the first rescale that gets this far. A
        // Manual startup location still uses up that one attempt.
        if (_ranCentering) return;

        _ranCentering = true;

        if (w.WindowStartupLocation == WindowStartupLocation.Manual) return;

        // Forces layout so ActualWidth and ActualHeight reflect the sizes just written.
        w.UpdateLayout();

        if (w.WindowStartupLocation == WindowStartupLocation.CenterScreen)
        {
            CenterByScreen();
            return;
        }

        if (w.WindowStartupLocation == WindowStartupLocation.CenterOwner)
        {
            if (w.Owner != null)
            {
                CenterByOwner();
                return;
            }

            // CenterOwner without an owner falls back to centring on the screen.
            CenterByScreen();
        }
    }
}
