using System;
using System.Windows;
using MotionCatalyst.Logging;
using Xceed.Wpf.Data;
using Xceed.Wpf.ListBox;

namespace MelraLin.WpfFramework.Helpers;

/// <summary>
/// Scrolls a ListBox to its selected item. The call is deferred to Dispatcher.Background,
/// so that the visual children of the ListBox are present when it runs. If the ListBox is
/// not visible, waits for it to become visible and retries.
/// </summary>
public static class ListBoxScrollHelper
{
    /// <summary>
    /// Holds the item waiting for the list to become visible; a local value being set means a
    /// visibility handler is already attached.
    /// </summary>
    private static readonly DependencyProperty PendingItemProperty =
        DependencyProperty.RegisterAttached("PendingItem", typeof(object), typeof(ListBoxScrollHelper));

    public static void ScrollIntoViewDeferred(ListBox listBox, object item)
    {
        ArgumentNullException.ThrowIfNull(listBox);
        if (item == null) return;

        // Background priority runs after layout and render, so the item containers exist when
        // scrolling.
        listBox.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Background,
            () => ScrollIfStillSelected(listBox, item));
    }

    private static void ScrollIfStillSelected(ListBox listBox, object item)
    {
        // The selection may have changed before the deferred call runs; a stale item is not
        // scrolled to.
        if (!ReferenceEquals(listBox.SelectedItem, item))
        {
            return;
        }

        if (!listBox.IsVisible)
        {
            ScrollWhenShown(listBox, item);
            return;
        }

        try
        {
            listBox.ScrollIntoView(item);
        }
        catch (DataInternalException ex)
        {
            Log.Present.Error(ex, "The list box's selected item is not in its data source, so it could not scroll to it");
        }
        catch (Exception ex) when (ex is InvalidOperationException or NotSupportedException
                                        or NullReferenceException or ListBoxException)
        {
            Log.Present.Warn(ex, "Could not scroll the list box to the selected item");
        }
    }

    private static void ScrollWhenShown(ListBox listBox, object item)
    {
        // Store the item as an attached property so the handler doesn't
        // need to close over `item` (no per-call closure allocation).
        var alreadyPending = listBox.ReadLocalValue(PendingItemProperty) != DependencyProperty.UnsetValue;
        // A later request replaces the pending item, so only the newest one is scrolled to.
        listBox.SetValue(PendingItemProperty, item);
        // Prevents attaching the handler twice when several requests arrive while hidden.
        if (!alreadyPending)
        {
            listBox.IsVisibleChanged += OnPendingListBoxVisibleChanged;
        }
    }

    private static void OnPendingListBoxVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        // Ignores changes to hidden, so the handler stays attached until the list is shown.
        if (e.NewValue is not true)
        {
            return;
        }

        var lb = (ListBox)sender!;
        lb.IsVisibleChanged -= OnPendingListBoxVisibleChanged;

        var pending = lb.GetValue(PendingItemProperty);
        // Cleared before rescheduling so a later hidden request attaches a fresh handler.
        lb.ClearValue(PendingItemProperty);
        // Goes through the deferred path again, so the selection check repeats after the list is
        // shown.
        ScrollIntoViewDeferred(lb, pending);
    }
}
