/*
 * Hosts at most one FrameworkElement as both its logical and visual child. The child fills the
 * whole arranged area, and the host takes on the child's desired size. The lock keeps layout and
 * visual-tree queries consistent while the child is swapped.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace MelraLin.Video.GUI.WPF;

/// <summary>
/// A highly optimized/limited UIElement that contains a single child element.
/// </summary>
public sealed class SingleChildFrameworkElement : FrameworkElement
{
    readonly Lock _syncRoot = new();
    FrameworkElement? _child;

    /// <summary>
    /// Reports 0 or 1, so WPF asks GetVisualChild only for index 0.
    /// </summary>
    protected override int VisualChildrenCount => _child is { } ? 1 : 0;

    protected override Size ArrangeOverride(Size sizeFinal)
    {
        base.ArrangeOverride(sizeFinal);
        using (_syncRoot.EnterScope())
        {
            _child?.Arrange(new(0, 0, sizeFinal.Width, sizeFinal.Height));
            return sizeFinal;
        }
    }

    protected override Visual GetVisualChild(int index)
    {
        // Any index above 0 throws. Index 0 returns the current child, read under the lock.
        if (index > 0)
            throw new IndexOutOfRangeException();

        using (_syncRoot.EnterScope())
            return _child!;
    }

    /// <summary>
    /// With a child, the result is the child's desired size. Without one, it is the base
    /// measurement.
    /// </summary>
    protected override Size MeasureOverride(Size sizeAvailable)
    {
        var result = base.MeasureOverride(sizeAvailable);
        using (_syncRoot.EnterScope())
        {
            if (_child != null)
            {
                _child.Measure(sizeAvailable);
                return _child.DesiredSize;
            }
        }

        return result;
    }

    /// <summary>
    /// The old child is detached from both trees before the new one is attached. Measure is
    /// invalidated after the lock is released, so layout can take it again.
    /// </summary>
    void SetChild(FrameworkElement? child)
    {
        using (_syncRoot.EnterScope())
        {
            if (_child != null)
            {
                RemoveLogicalChild(_child);
                RemoveVisualChild(_child);
            }

            _child = child;

            if (child != null)
            {
                AddVisualChild(child);
                AddLogicalChild(child);
            }
        }

        InvalidateMeasure();
    }
}
