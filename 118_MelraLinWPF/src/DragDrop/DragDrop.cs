/*
 * Routes WPF drag and drop between elements and view-model handlers, with all state held in static
 * fields shared by every source and target. A left-button press on a drag source records the
 * element, point and item under the mouse. The first move past the system drag distance asks the
 * IDragSource for data and effects, then runs the blocking WPF drag. While that drag runs,
 * s_dragInfo holds it, so targets receive the source's own object instead of the WPF data object.
 * On the target side, a per-element TargetState and a dispatcher-deferred leave hide the
 * DragLeave/DragEnter pairs that WPF raises as the mouse crosses child elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using Effects = TelnoRen.Model.Interfaces.Interaction.DragDrop.DragDropEffects;
using WpfEffects = System.Windows.DragDropEffects;

namespace MelraLin.WPF.DragDrop
{
    /// <summary>
    /// Attached properties that hand WPF's drag and drop to the view models' IDragSource and
    /// IDropTarget. While a drag started here runs, every shown drop target whose handler is an
    /// IDropTargetEx is told DragStarted and, when it ends, DragStopped (the view models show their
    /// drop zones in between).
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// The payload goes into the data object under this one format; targets in this process
        /// read it from s_dragInfo instead, so only drags from elsewhere reach handlers as the raw
        /// data object.
        /// </summary>
        private const string DataFormatName = "MelraLin.WPF.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        /// <summary>
        /// Private attached slot for each target's TargetState, created on first use by StateOf.
        /// </summary>
        private static readonly DependencyProperty TargetStateProperty =
            DependencyProperty.RegisterAttached("TargetState", typeof(TargetState), typeof(DragDrop));

        /// <summary>
        /// Weak references keep an element that is marked as a drop target from being held alive by
        /// this list; dead entries are pruned in IsDropTargetChanged and ShownDropTargetsEx.
        /// </summary>
        private static readonly List<WeakReference<UIElement>> s_dropTargets = new List<WeakReference<UIElement>>();
        /// <summary>
        /// The pending press: set on mouse down, cleared on button up, on a move without the
        /// button, or when a drag starts from it.
        /// </summary>
        private static UIElement s_mouseDownElement;
        private static Point s_mouseDownPosition;
        private static object s_mouseDownItem;
        private static IEnumerable s_mouseDownCollection;
        /// <summary>
        /// Non-null only while DoDragDrop runs; it blocks a second drag from starting and tells
        /// targets that the drag began here.
        /// </summary>
        private static DragInfo s_dragInfo;

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);
        public static IDragSource GetDragHandler(UIElement element) => (IDragSource)element.GetValue(DragHandlerProperty);
        public static void SetDragHandler(UIElement element, IDragSource value) => element.SetValue(DragHandlerProperty, value);
        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        /// <summary>
        /// Enter/leave bookkeeping of one drop target: WPF raises DragLeave and DragEnter on the
        /// target each time the mouse moves from one of its children to another.
        /// </summary>
        private sealed class TargetState
        {
            public bool Inside;
            public bool LeavePending;
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so each handler is attached or
        /// detached once.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;

            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSourcePreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSourcePreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSourcePreviewMouseLeftButtonUp;
            }
            else
            {
                element.PreviewMouseLeftButtonDown -= DragSourcePreviewMouseLeftButtonDown;
                element.PreviewMouseMove -= DragSourcePreviewMouseMove;
                element.PreviewMouseLeftButtonUp -= DragSourcePreviewMouseLeftButtonUp;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;

            // Drops dead references and any earlier entry for this element, so the list holds an
            // element at most once whichever way the value changes.
            s_dropTargets.RemoveAll(r => !r.TryGetTarget(out UIElement t) || t == element);
            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.DragEnter += DropTargetDragEnter;
                element.DragOver += DropTargetDragOver;
                element.DragLeave += DropTargetDragLeave;
                element.Drop += DropTargetDrop;
                s_dropTargets.Add(new WeakReference<UIElement>(element));
            }
            else
            {
                element.AllowDrop = false;
                element.DragEnter -= DropTargetDragEnter;
                element.DragOver -= DropTargetDragOver;
                element.DragLeave -= DropTargetDragLeave;
                element.Drop -= DropTargetDrop;
            }
        }

        /// <summary>
        /// VisualTreeHelper.GetParent accepts only Visual or Visual3D, so content elements such as
        /// text runs are walked through their logical parent.
        /// </summary>
        private static DependencyObject ParentOf(DependencyObject d) =>
            d is Visual || d is Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);

        /// <summary>
        /// The item under the mouse: the item of the ItemsControl container that holds the element
        /// (when the source/target is an ItemsControl), or else the element's DataContext.
        /// </summary>
        private static object ItemUnder(UIElement element, object originalSource, out IEnumerable collection, out int index)
        {
            collection = null;
            index = -1;
            if (element is ItemsControl itemsControl && originalSource is DependencyObject hit)
            {
                // The bound source when there is one, else the control's own Items, so the handler
                // sees the collection the item belongs to.
                collection = itemsControl.ItemsSource ?? itemsControl.Items;
                DependencyObject container = ItemsControl.ContainerFromElement(itemsControl, hit);
                if (container != null)
                {
                    index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    return itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                }
            }
            // Also reached when an ItemsControl is hit outside any container; the collection is
            // then still set and the index stays -1.
            return (element as FrameworkElement)?.DataContext;
        }

        #region Drag source

        private static void DragSourcePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first, so a press that returns early leaves no stale start from an earlier
            // press.
            s_mouseDownElement = null;
            // A double click stays with the source (it opens a take), and a press on a control that
            // uses the mouse itself (button, text box, scroll bar or slider thumb) starts no drag.
            if (e.ClickCount > 1 || sender is not UIElement element)
                return;
            // The walk stops at the source element, so a button that contains the source does not
            // block dragging inside it.
            for (var d = e.OriginalSource as DependencyObject; d != null && d != element; d = ParentOf(d))
            {
                if (d is ButtonBase || d is TextBoxBase || d is PasswordBox || d is Thumb)
                    return;
            }

            s_mouseDownElement = element;
            s_mouseDownPosition = e.GetPosition(element);
            // Item and collection are taken at press time, so the dragged item is the one pressed
            // even if the mouse has crossed onto a neighbour by the time the threshold is reached.
            s_mouseDownItem = ItemUnder(element, e.OriginalSource, out s_mouseDownCollection, out _);
        }

        private static void DragSourcePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            s_mouseDownElement = null;
        }

        private static void DragSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
            UIElement element = s_mouseDownElement;
            // Preview events tunnel through every source on the route, so only the element that
            // recorded the press acts. Moves during the modal drag must not start a nested one.
            if (element == null || element != sender || s_dragInfo != null)
                return;
            // The button was released where this element saw no button-up, e.g. outside the
            // window, so the press is dropped.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                s_mouseDownElement = null;
                return;
            }

            Vector moved = e.GetPosition(element) - s_mouseDownPosition;
            // Either axis alone can start the drag. With a minimum of 4 on both axes, a move of
            // (3, 5) starts it and (3, 3) does not.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // Cleared before the drag, so the same press cannot start a second one after it ends.
            s_mouseDownElement = null;
            var dragInfo = new DragInfo(s_mouseDownItem, s_mouseDownCollection);
            IDragSource handler = GetDragHandler(element);
            if (handler != null)
                handler.StartDrag(dragInfo);
            else
                dragInfo.Data = dragInfo.SourceItem;

            // A handler refuses the drag by leaving Data null or allowing no effect.
            if (dragInfo.Data == null || dragInfo.AllowedEffects == Effects.None)
                return;

            DoDragDrop(element, dragInfo);
        }

        private static void DoDragDrop(UIElement element, DragInfo dragInfo)
        {
            s_dragInfo = dragInfo;
            // Targets are collected once, so the same set receives DragStarted and DragStopped
            // even if targets appear or vanish during the drag.
            List<IDropTargetEx> targets = ShownDropTargetsEx();
            try
            {
                foreach (IDropTargetEx target in targets)
                    target.DragStarted(dragInfo);

                System.Windows.DragDrop.DoDragDrop(element, new DataObject(DataFormatName, dragInfo.Data),
                    (WpfEffects)dragInfo.AllowedEffects);
            }
            finally
            {
                // The finally block clears the drag and sends DragStopped even when the drag or a
                // handler throws.
                s_dragInfo = null;
                foreach (IDropTargetEx target in targets)
                    target.DragStopped(dragInfo);
            }
        }

        /// <summary>
        /// The distinct IDropTargetEx handlers of the drop targets now in a window.
        /// </summary>
        private static List<IDropTargetEx> ShownDropTargetsEx()
        {
            var targets = new List<IDropTargetEx>();
            s_dropTargets.RemoveAll(r => !r.TryGetTarget(out _));
            foreach (WeakReference<UIElement> reference in s_dropTargets)
            {
                // PresentationSource.FromVisual is null for elements not connected to a window, so
                // hidden views get no notifications. Several elements can share a handler, and it
                // is told only once.
                if (reference.TryGetTarget(out UIElement element) && PresentationSource.FromVisual(element) != null &&
                    GetDropHandler(element) is IDropTargetEx target && !targets.Contains(target))
                    targets.Add(target);
            }
            return targets;
        }

        #endregion

        #region Drop target

        private static TargetState StateOf(UIElement element)
        {
            // The state is created lazily, on the first drag event an element receives.
            var state = (TargetState)element.GetValue(TargetStateProperty);
            if (state == null)
            {
                state = new TargetState();
                element.SetValue(TargetStateProperty, state);
            }
            return state;
        }

        private static DropInfo CreateDropInfo(UIElement element, DragEventArgs e)
        {
            object targetItem = ItemUnder(element, e.OriginalSource, out IEnumerable collection, out int index);
            // In-process drags pass the source's object itself; drags from other applications pass
            // the WPF data object.
            return new DropInfo(s_dragInfo != null ? s_dragInfo.Data : e.Data, s_dragInfo,
                (element as FrameworkElement)?.Name, targetItem, collection, index);
        }

        /// <summary>
        /// The handler's effect, limited to what the source allows. The source and the target pick
        /// their effects on their own (a library take is dragged as Move, the view ports take it as
        /// Copy) and no source acts on the result, so an accepted drop gets an effect the source
        /// allows.
        /// </summary>
        private static void ApplyEffects(DragEventArgs e, DropInfo dropInfo)
        {
            // The handler's effect is intersected with the source's. For example, a handler that
            // sets Copy while the source allows only Move gives None, and the loop then picks
            // Move. A handler that sets None keeps None and refuses the drop.
            var effects = (WpfEffects)dropInfo.ActiveEffects & e.AllowedEffects;
            if (effects == WpfEffects.None && dropInfo.ActiveEffects != Effects.None)
            {
                foreach (WpfEffects allowed in new[] { WpfEffects.Copy, WpfEffects.Move, WpfEffects.Link })
                {
                    if ((e.AllowedEffects & allowed) != 0)
                    {
                        effects = allowed;
                        break;
                    }
                }
            }
            e.Effects = effects;
        }

        private static void DropTargetDragEnter(object sender, DragEventArgs e) => DragOverTarget(sender, e, true);

        private static void DropTargetDragOver(object sender, DragEventArgs e) => DragOverTarget(sender, e, false);

        /// <summary>
        /// DragOver for DragEnter and DragOver; on a DragEnter that is not just a move between the
        /// target's children, an IDropTargetEnter is told DragEnter after it.
        /// </summary>
        private static void DragOverTarget(object sender, DragEventArgs e, bool isEnterEvent)
        {
            if (sender is not UIElement element || GetDropHandler(element) is not IDropTarget handler)
                return;

            TargetState state = StateOf(element);
            // Only the first DragEnter after being outside counts as an entry. While Inside stays
            // true, an enter caused by moving between children does not notify again.
            bool entered = isEnterEvent && !state.Inside;
            state.Inside = true;
            // Clearing LeavePending cancels the leave queued by the child-to-child move that
            // preceded this event.
            state.LeavePending = false;

            DropInfo dropInfo = CreateDropInfo(element, e);
            handler.DragOver(dropInfo);
            if (entered && handler is IDropTargetEnter enterHandler)
                enterHandler.DragEnter(dropInfo);
            ApplyEffects(e, dropInfo);
            e.Handled = true;
        }

        /// <summary>
        /// The leave is passed on only when no DragEnter/DragOver on this target follows it, i.e.
        /// when the mouse did not just move onto another child of the target.
        /// </summary>
        private static void DropTargetDragLeave(object sender, DragEventArgs e)
        {
            if (sender is not UIElement element || GetDropHandler(element) is not IDropTarget handler)
                return;

            TargetState state = StateOf(element);
            state.LeavePending = true;
            DropInfo dropInfo = CreateDropInfo(element, e);
            // The leave is queued at Input priority, so a DragEnter or DragOver raised right after
            // it runs first and cancels it. dropInfo is captured now, at the moment of leaving.
            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (!state.LeavePending)
                    return;
                state.LeavePending = false;
                state.Inside = false;
                if (handler is IDropTargetLeave leaveHandler)
                    leaveHandler.DragLeave(dropInfo);
            }));
            e.Handled = true;
        }

        private static void DropTargetDrop(object sender, DragEventArgs e)
        {
            if (sender is not UIElement element || GetDropHandler(element) is not IDropTarget handler)
                return;

            TargetState state = StateOf(element);
            // Resetting the state discards any queued leave, so the handler gets no DragLeave
            // after a drop, and the next drag's first DragEnter counts as an entry.
            state.Inside = false;
            state.LeavePending = false;

            DropInfo dropInfo = CreateDropInfo(element, e);
            handler.Drop(dropInfo);
            e.Handled = true;
        }

        #endregion
    }
}
