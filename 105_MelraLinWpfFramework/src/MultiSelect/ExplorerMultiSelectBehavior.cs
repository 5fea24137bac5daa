/*
 * Keeps a ListBox's selection in step with a bound external collection, and sends clicks,
 * double-clicks and navigation keys to bindable commands instead of the ListBox's own selection
 * logic. Mouse and key handlers read Shift and Ctrl to choose between selecting one item, toggling
 * one, or selecting a range anchored at LastSelectedItem, then call the matching command. When the
 * bound collection raises CollectionChanged, UpdateListBoxSelection copies those of its items that
 * this ListBox holds into ListBox.SelectedItems. Arrow keys move through the items as a grid, with
 * the column count read from the items panel or estimated from layout. At the top or bottom edge,
 * arrow keys can jump into the inner ListBox of the next or previous item of an enclosing ListBox.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Point = System.Windows.Point;
using Orientation = System.Windows.Controls.Orientation;

namespace MelraLin.WpfFramework.MultiSelect
{
    /// <summary>
    /// Attached to a ListBox. The handlers set Handled on mouse input, so selection changes reach
    /// the ListBox mainly through the commands and through the sync from SelectedItems.
    /// </summary>
    public sealed class ExplorerMultiSelectBehavior : Behavior<ListBox>
    {
        #region Properties

        /// <summary>
        /// The external selection. It is typed as INotifyCollectionChanged so changes can be
        /// observed, but every read casts it to IEnumerable; a value that is not enumerable makes
        /// all syncing a no-op. Replacing the value moves the CollectionChanged subscription from
        /// the old collection to the new one.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems),
            typeof(INotifyCollectionChanged),
            typeof(ExplorerMultiSelectBehavior),
            new PropertyMetadata(
                null,
                OnSelectedItemsChanged));

        public INotifyCollectionChanged SelectedItems
        {
            get => (INotifyCollectionChanged)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Anchor for Shift range selection. This class only reads it, so the anchor has to come
        /// from its binding; while it is null, Shift clicks and Shift navigation fall through to
        /// plain selection or toggling.
        /// </summary>
        public static readonly DependencyProperty LastSelectedItemProperty = DependencyProperty.Register(
            nameof(LastSelectedItem),
            typeof(object),
            typeof(ExplorerMultiSelectBehavior));

        public object LastSelectedItem
        {
            get => GetValue(LastSelectedItemProperty);
            set => SetValue(LastSelectedItemProperty, value);
        }

        #endregion

        #region Command Properties

        /// <summary>
        /// Executed with the clicked or navigated-to item as its parameter. CanExecute is queried
        /// with null.
        /// </summary>
        public static readonly DependencyProperty SelectItemCommandProperty = DependencyProperty.Register(
            nameof(SelectItemCommand),
            typeof(ICommand),
            typeof(ExplorerMultiSelectBehavior));

        public ICommand SelectItemCommand
        {
            get => (ICommand)GetValue(SelectItemCommandProperty);
            set => SetValue(SelectItemCommandProperty, value);
        }

        /// <summary>
        /// Executed with a null parameter once per double-click gesture on an item, so the bound
        /// side must find the target itself, for example from its current selection.
        /// </summary>
        public static readonly DependencyProperty DoubleClickItemCommandProperty = DependencyProperty.Register(
            nameof(DoubleClickItemCommand),
            typeof(ICommand),
            typeof(ExplorerMultiSelectBehavior));

        public ICommand DoubleClickItemCommand
        {
            get => (ICommand)GetValue(DoubleClickItemCommandProperty);
            set => SetValue(DoubleClickItemCommandProperty, value);
        }

        /// <summary>
        /// Used for Ctrl+click and executed with the clicked item. Unlike the other commands, its
        /// CanExecute receives that item.
        /// </summary>
        public static readonly DependencyProperty ToggleItemSelectionCommandProperty = DependencyProperty.Register(
            nameof(ToggleItemSelectionCommand),
            typeof(ICommand),
            typeof(ExplorerMultiSelectBehavior));

        public ICommand ToggleItemSelectionCommand
        {
            get => (ICommand)GetValue(ToggleItemSelectionCommandProperty);
            set => SetValue(ToggleItemSelectionCommandProperty, value);
        }

        /// <summary>
        /// Executed with an object[] of two elements: the anchor (LastSelectedItem) first, then the
        /// target item.
        /// </summary>
        public static readonly DependencyProperty SelectRangeCommandProperty = DependencyProperty.Register(
            nameof(SelectRangeCommand),
            typeof(ICommand),
            typeof(ExplorerMultiSelectBehavior));

        public ICommand SelectRangeCommand
        {
            get => (ICommand)GetValue(SelectRangeCommandProperty);
            set => SetValue(SelectRangeCommandProperty, value);
        }

        public static readonly DependencyProperty ClearAllSelectionsCommandProperty = DependencyProperty.Register(
            nameof(ClearAllSelectionsCommand),
            typeof(ICommand),
            typeof(ExplorerMultiSelectBehavior));

        public ICommand ClearAllSelectionsCommand
        {
            get => (ICommand)GetValue(ClearAllSelectionsCommandProperty);
            set => SetValue(ClearAllSelectionsCommandProperty, value);
        }

        public static readonly DependencyProperty SelectAllVisibleCommandProperty = DependencyProperty.Register(
            nameof(SelectAllVisibleCommand),
            typeof(ICommand),
            typeof(ExplorerMultiSelectBehavior));

        public ICommand SelectAllVisibleCommand
        {
            get => (ICommand)GetValue(SelectAllVisibleCommandProperty);
            set => SetValue(SelectAllVisibleCommandProperty, value);
        }

        #endregion

        #region SelectedItems Sync

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ExplorerMultiSelectBehavior behavior)
                behavior.OnSelectedItemsChanged(e.OldValue as INotifyCollectionChanged, e.NewValue as INotifyCollectionChanged);
        }

        /// <summary>
        /// Unsubscribes from the old collection before subscribing to the new one. Without this, a
        /// replaced collection would keep calling back into this behavior.
        /// </summary>
        private void OnSelectedItemsChanged(INotifyCollectionChanged? oldValue, INotifyCollectionChanged? newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= OnGlobalSelectionChanged;

            if (newValue != null)
            {
                newValue.CollectionChanged += OnGlobalSelectionChanged;
                // Before the behavior is attached, AssociatedObject is null and this call does
                // nothing.
                UpdateListBoxSelection();
            }
        }

        #endregion

        #region Attach / Detach

        /// <summary>
        /// The same mouse handlers are registered for both the preview (tunnelling) and the
        /// bubbling phase, with handledEventsToo so they still run after an inner element marks the
        /// event handled. The timestamp check in OnPreviewDoubleClick stops the double-click
        /// command from running twice for one gesture.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // PreviewMouseDoubleClick and MouseDoubleClick both route to OnPreviewDoubleClick,
            // which collapses repeats of one gesture by comparing their timestamps.
            AssociatedObject.PreviewMouseDoubleClick += OnPreviewDoubleClick;

            AssociatedObject.SelectionChanged += OnSelectionChanged;

            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;

            AssociatedObject.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewMouseDown), handledEventsToo: true);

            AssociatedObject.AddHandler(UIElement.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewRightMouseDown), handledEventsToo: true);

            AssociatedObject.MouseDoubleClick += OnPreviewDoubleClick;

            AssociatedObject.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewMouseDown), handledEventsToo: true);

            AssociatedObject.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewRightMouseDown), handledEventsToo: true);

            if (SelectedItems != null)
                SelectedItems.CollectionChanged += OnGlobalSelectionChanged;

            // Hook into container generation
            AssociatedObject.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;

            // Initialize any already-generated containers
            HookGeneratedContainers();
        }

        /// <summary>
        /// Runs on every generator status change but acts only once containers exist. Items
        /// realized later, for example after scrolling or a collection change, then receive their
        /// per-container handlers.
        /// </summary>
        private void OnItemContainerGeneratorStatusChanged(object? sender, EventArgs e)
        {
            if (AssociatedObject?.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                HookGeneratedContainers();
        }

        /// <summary>
        /// Walks every item and hooks only containers that exist and are not yet marked. Items
        /// without a container, such as virtualized ones, are skipped until a later generation
        /// pass.
        /// </summary>
        private void HookGeneratedContainers()
        {
            if (AssociatedObject == null) return;

            foreach (var item in AssociatedObject.Items)
            {
                if (AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) is not ListBoxItem container)
                    continue;
                // The ItemHooked flag keeps repeated generation passes from adding the same
                // handlers to a container several times.
                if ((bool)container.GetValue(ItemHookedProperty))
                    continue;
                container.SetValue(ItemHookedProperty, true);
                container.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewMouseDown), handledEventsToo: true);
                container.AddHandler(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(OnPreviewDoubleClick), handledEventsToo: true);
                container.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewRightMouseDown), handledEventsToo: true);
            }
        }

        /// <summary>
        /// RemoveHandler with a newly created delegate still finds the registered one, because
        /// delegates compare equal when they have the same target and method.
        /// </summary>
        protected override void OnDetaching()
        {
            if (SelectedItems != null)
                SelectedItems.CollectionChanged -= OnGlobalSelectionChanged;

            AssociatedObject.PreviewMouseDoubleClick -= OnPreviewDoubleClick;

            AssociatedObject.SelectionChanged -= OnSelectionChanged;

            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;

            AssociatedObject.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewMouseDown));

            AssociatedObject.RemoveHandler(UIElement.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewRightMouseDown));

            AssociatedObject.MouseDoubleClick -= OnPreviewDoubleClick;

            AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewMouseDown));

            AssociatedObject.RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewRightMouseDown));

            // Unhook generation
            AssociatedObject.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;

            // Unhook all containers
            foreach (var item in AssociatedObject.Items)
            {
                // Only containers marked by HookGeneratedContainers are unhooked, and their mark
                // is cleared so a later attach can hook them again.
                if (AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) is not ListBoxItem container)
                    continue;
                if (!(bool)container.GetValue(ItemHookedProperty))
                    continue;
                container.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewMouseDown));
                container.RemoveHandler(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(OnPreviewDoubleClick));
                container.RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnListBoxItemPreviewRightMouseDown));
                container.SetValue(ItemHookedProperty, false);
            }

            base.OnDetaching();
        }

        #endregion

        #region Attached Property for per-container hooking

        /// <summary>
        /// Private attached bool set on each ListBoxItem that has received handlers. Defaults to
        /// false.
        /// </summary>
        private static readonly DependencyProperty ItemHookedProperty =
            DependencyProperty.RegisterAttached(
                "ItemHooked",
                typeof(bool),
                typeof(ExplorerMultiSelectBehavior),
                new PropertyMetadata(false));

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles only navigation keys. Other keys keep the ListBox's default behaviour, and a
        /// handled key is marked Handled so the ListBox does not also move focus.
        /// </summary>
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (sender is not ListBox listBox)
                return;

            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                    HandleArrowKeyNavigation(listBox, e);
                    break;
                case Key.Home:
                    HandleHomeKey(listBox, e);
                    break;
                case Key.End:
                    HandleEndKey(listBox, e);
                    break;
                case Key.PageUp:
                case Key.PageDown:
                    HandlePageKey(listBox, e);
                    break;
            }
        }

        /// <summary>
        /// Treats the items as a row-major grid. Example with 4 columns and 10 items: Up from 6
        /// goes to 2; Down from 6 would be 10, which is out of range, so it stays at 6. A key that
        /// leaves the index unchanged leaves the key unhandled unless an adjacent group takes it.
        /// </summary>
        private void HandleArrowKeyNavigation(ListBox listBox, System.Windows.Input.KeyEventArgs e)
        {
            if (listBox.Items.Count == 0)
                return;

            bool shiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            bool ctrlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            int currentIndex = GetFocusedItemIndex(listBox);
            int targetIndex = currentIndex;

            var (columns, rows) = GetGridDimensions(listBox);
            // A column count of 0 can come from a UniformGrid whose Columns is left at its default
            // 0. The key is then left to the ListBox.
            if (columns <= 0)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    targetIndex = GetUpIndex(currentIndex, columns);
                    // Only when Up cannot move within this list and the focus is in the first row
                    // is a jump to the previous enclosing item attempted. If that jump fails, the
                    // method returns below without marking the key handled.
                    if (targetIndex == currentIndex && IsAtTopRow(currentIndex, columns))
                    {
                        if (NavigateToAdjacentSession(listBox, true, shiftPressed, ctrlPressed))
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    break;
                case Key.Down:
                    targetIndex = GetDownIndex(currentIndex, columns, listBox.Items.Count);
                    // IsAtBottomRow also catches a short last row. With 4 columns and 10 items,
                    // Down from 9 stays at 9, and 9 lies in row 2, the last row.
                    if (targetIndex == currentIndex && IsAtBottomRow(currentIndex, columns, listBox.Items.Count))
                    {
                        if (NavigateToAdjacentSession(listBox, false, shiftPressed, ctrlPressed))
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    break;
                case Key.Left:
                    targetIndex = GetLeftIndex(currentIndex, columns);
                    break;
                case Key.Right:
                    targetIndex = GetRightIndex(currentIndex, columns, listBox.Items.Count);
                    break;
            }

            if (targetIndex == currentIndex || targetIndex < 0 || targetIndex >= listBox.Items.Count)
                return;

            NavigateToItem(listBox, targetIndex, shiftPressed, ctrlPressed);
            e.Handled = true;
        }

        /// <summary>
        /// With 4 columns, indices 0 to 3 are the top row.
        /// </summary>
        private static bool IsAtTopRow(int currentIndex, int columns)
        {
            return currentIndex < columns;
        }

        /// <summary>
        /// Example: 10 items in 4 columns give ceil(2.5) = 3 rows. Index 9 is in row 9 / 4 = 2,
        /// which equals 3 - 1, so it is on the bottom row.
        /// </summary>
        private static bool IsAtBottomRow(int currentIndex, int columns, int totalItems)
        {
            int totalRows = (int)Math.Ceiling((double)totalItems / columns);
            return (currentIndex / columns) == (totalRows - 1);
        }

        /// <summary>
        /// Works on nested lists: the current ListBox sits inside a ListBoxItem of an outer
        /// ListBox. The method finds the outer item's data in the outer Items, steps one index back
        /// or forward, locates the inner ListBox of that neighbour and moves focus there, keeping
        /// the column. It returns false when there is no outer list, no neighbour, no generated
        /// neighbour container or no reachable inner list.
        /// </summary>
        private bool NavigateToAdjacentSession(ListBox currentTakeListBox, bool isPrevious, bool shiftPressed, bool ctrlPressed)
        {
            ListBox? sessionListBox = FindParent<ListBox>(currentTakeListBox);
            // FindParent starts at the visual parent, so this is the nearest enclosing ListBox. If
            // none exists, the list is not nested.
            if (sessionListBox == null || sessionListBox == currentTakeListBox)
                return false;

            ListBoxItem currentSessionContainer = FindParent<ListBoxItem>(currentTakeListBox)!;
            if (currentSessionContainer == null)
                return false;

            // Get the session data context
            var currentSession = currentSessionContainer.DataContext;
            // The outer item is identified by its container's DataContext; if that object is not
            // in the outer Items, no neighbour can be computed.
            int currentSessionIndex = sessionListBox.Items.IndexOf(currentSession);

            if (currentSessionIndex < 0)
                return false;

            // Calculate target session index
            int targetSessionIndex = isPrevious ? currentSessionIndex - 1 : currentSessionIndex + 1;

            if (targetSessionIndex < 0 || targetSessionIndex >= sessionListBox.Items.Count)
                return false;

            // Get the target session
            var targetSession = sessionListBox.Items[targetSessionIndex];
            if (sessionListBox.ItemContainerGenerator.ContainerFromItem(targetSession) is not ListBoxItem targetSessionContainer)
                return false;

            // Find the take ListBox within the target session
            ListBox? targetTakeListBox = FindChild<ListBox>(targetSessionContainer);
            // No inner ListBox in the neighbour's visual tree is treated as a collapsed Expander.
            // After expanding it, navigation is deferred to Loaded priority so the inner list can
            // be built first. True is returned at once so the key counts as handled even though
            // the move happens later.
            if (targetTakeListBox == null)
            {
                // Session is collapsed, expand it
                if (!ExpandSession(targetSessionContainer))
                    return false;

                // The take list box should now exist; schedule navigation on next layout pass
                targetSessionContainer.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Loaded,
                    () =>
                    {
                        var newTakeListBox = FindChild<ListBox>(targetSessionContainer);
                        if (newTakeListBox == null || newTakeListBox.Items.Count <= 0) return;
                        // The column is recomputed inside the callback from the source list, whose
                        // focus has not changed yet when the callback runs.
                        int preferredColumn = GetFocusedItemIndex(currentTakeListBox) % GetGridDimensions(currentTakeListBox).Columns;
                        int destinationIndex = CalculateTargetItemIndex(newTakeListBox, preferredColumn, isPrevious);
                        if (destinationIndex >= 0 && destinationIndex < newTakeListBox.Items.Count)
                        {
                            NavigateToItem(newTakeListBox, destinationIndex, shiftPressed, ctrlPressed);
                            sessionListBox.ScrollIntoView(targetSession);
                        }
                    });
                return true;
            }

            // Take ListBox exists, check if it has items
            if (targetTakeListBox.Items.Count == 0)
                return false;

            // Expand expander if collapsed
            var expander = FindChild<Expander>(targetSessionContainer);
                // The inner list can exist while its Expander is collapsed, so it is opened before
                // focus moves into it.
                if (expander != null && !expander.IsExpanded)
                    expander.IsExpanded = true;

            // Focus the appropriate take in the target session
            int column = GetFocusedItemIndex(currentTakeListBox) % GetGridDimensions(currentTakeListBox).Columns;
            int targetIndex = CalculateTargetItemIndex(targetTakeListBox, column, isPrevious);

            if (targetIndex < 0 || targetIndex >= targetTakeListBox.Items.Count)
                return false;

            // Focus the target session and take
                targetSessionContainer.Focus();
            NavigateToItem(targetTakeListBox, targetIndex, shiftPressed, ctrlPressed);

            // Scroll the target session into view
            sessionListBox.ScrollIntoView(targetSession);

            return true;
        }

        /// <summary>
        /// Expands the first Expander found depth-first in the container; returns false when there
        /// is none, which aborts the jump.
        /// </summary>
        private static bool ExpandSession(FrameworkElement sessionContainer)
        {
            var expander = FindChild<Expander>(sessionContainer);
            if (expander == null)
                return false;

            expander.IsExpanded = true;
            return true;
        }

        /// <summary>
        /// Entering from below (isPrevious) lands in the last row, entering from above lands in the
        /// first row, in both cases clamped to the last item. Example: 10 items in 4 columns,
        /// column 3, moving up: the last row starts at (3 - 1) * 4 = 8, so 8 + 3 = 11 is clamped to
        /// 9.
        /// </summary>
        private static int CalculateTargetItemIndex(ListBox targetTakeListBox, int preferredColumn, bool isPrevious)
        {
            var (columns, _) = GetGridDimensions(targetTakeListBox);

            if (isPrevious)
            {
                // When moving UP (previous), go to the last row, same column
                int lastRowIndex = ((int)Math.Ceiling((double)targetTakeListBox.Items.Count / columns) - 1) * columns;
                return Math.Min(lastRowIndex + preferredColumn,
                    targetTakeListBox.Items.Count - 1);
            }
            else
            {
                // When moving DOWN (next), go to the first row, same column
                return Math.Min(preferredColumn, targetTakeListBox.Items.Count - 1);
            }
        }

        /// <summary>
        /// Uses the first matching panel found depth-first under the ItemsPresenter, checked in a
        /// fixed order: ResponsiveUniformGrid, then UniformGrid, then WrapPanel. Without a
        /// presenter or a known panel, it measures item positions instead.
        /// </summary>
        private static (int Columns, int Rows) GetGridDimensions(ListBox listBox)
        {
            var itemsPresenter = FindChild<ItemsPresenter>(listBox);
            if (itemsPresenter == null)
                return EstimateGridDimensionsFromLayout(listBox);

            // Check for ResponsiveUniformGrid
            var responsiveGrid = FindChild<MelraLin.WpfFramework.Controls.ResponsiveUniformGrid>(itemsPresenter);
            if (responsiveGrid != null)
                return GetResponsiveUniformGridDimensions(responsiveGrid);

            // Check for UniformGrid
            var uniformGrid = FindChild<System.Windows.Controls.Primitives.UniformGrid>(itemsPresenter);
            if (uniformGrid != null)
                return (uniformGrid.Columns, uniformGrid.Rows);

            // Check for WrapPanel
            var wrapPanel = FindChild<WrapPanel>(itemsPresenter);
            if (wrapPanel != null)
                return CalculateWrapPanelDimensions(wrapPanel, listBox.Items.Count);

            return EstimateGridDimensionsFromLayout(listBox);
        }

        /// <summary>
        /// Reads the instance fields named "_columns" and "_rows" by reflection. If either field is
        /// not found, the counts are measured from child positions instead. A null field value
        /// counts as 1.
        /// </summary>
        private static (int Columns, int Rows) GetResponsiveUniformGridDimensions(MelraLin.WpfFramework.Controls.ResponsiveUniformGrid grid)
        {
            // Use reflection to access current columns and rows
            var columnsField = typeof(MelraLin.WpfFramework.Controls.ResponsiveUniformGrid).GetField("_columns", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var rowsField = typeof(MelraLin.WpfFramework.Controls.ResponsiveUniformGrid).GetField("_rows", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            if (columnsField != null && rowsField != null)
            {
                int columns = (int)(columnsField.GetValue(grid) ?? 1);
                int rows = (int)(rowsField.GetValue(grid) ?? 1);
                return (columns, rows);
            }

            // Fallback: estimate from actual rendered layout
            return EstimateResponsiveGridDimensions(grid);
        }

        /// <summary>
        /// Counts leading children whose top edge lies within 1 device-independent pixel of the
        /// first child's. The first child in a different row ends the count. Rows are then
        /// ceil(children / columns). With no children, or a first child that is not a
        /// FrameworkElement, it returns 1 by 1.
        /// </summary>
        private static (int Columns, int Rows) EstimateResponsiveGridDimensions(MelraLin.WpfFramework.Controls.ResponsiveUniformGrid grid)
        {
            if (grid.Children.Count == 0)
                return (1, 1);

            // Get the first child to determine row positions
            var firstChild = grid.Children[0] as FrameworkElement;
            if (firstChild == null)
                return (1, 1);

            // Measure the first child's position
            var firstPosition = firstChild.TransformToAncestor(grid)
                .Transform(new Point(0, 0));

            // Count columns in the first row by checking Y positions
            int columns = 1;
            for (int i = 1; i < grid.Children.Count; i++)
            {
                if (grid.Children[i] is FrameworkElement child)
                {
                    var position = child.TransformToAncestor(grid)
                        .Transform(new Point(0, 0));

                    // If Y position is the same (with tolerance), it's in the same row
                    if (Math.Abs(position.Y - firstPosition.Y) < 1.0)
                        columns++;
                    else
                        break; // Different row, stop counting
                }
            }

            // Calculate rows based on column count and total children
            int rows = (int)Math.Ceiling((double)grid.Children.Count / columns);

            return (columns, rows);
        }

        /// <summary>
        /// Assumes all items have the first child's size. Horizontal example: panel width 500 and
        /// child width 120 give 4 columns, so 10 items need 3 rows. Vertical flow divides the
        /// height into rows the same way. Before layout, when sizes are 0, one column of itemCount
        /// rows is returned.
        /// </summary>
        private static (int Columns, int Rows) CalculateWrapPanelDimensions(WrapPanel wrapPanel, int itemCount)
        {
            if (itemCount == 0)
                return (1, 1);

            // Estimate based on orientation
            if (wrapPanel.Orientation == Orientation.Horizontal)
            {
                // Items flow left to right, calculate columns based on width
                var firstChild = wrapPanel.Children.Count > 0 ? wrapPanel.Children[0] as FrameworkElement : null;
                if (firstChild != null && firstChild.ActualWidth > 0)
                {
                    int columns = Math.Max(1, (int)(wrapPanel.ActualWidth / firstChild.ActualWidth));
                    int rows = (int)Math.Ceiling((double)itemCount / columns);
                    return (columns, rows);
                }
                return (1, itemCount); // Single column fallback
            }
            else
            {
                // Items flow top to bottom
                var firstChild = wrapPanel.Children.Count > 0 ? wrapPanel.Children[0] as FrameworkElement : null;
                if (firstChild != null && firstChild.ActualHeight > 0)
                {
                    int rows = Math.Max(1, (int)(wrapPanel.ActualHeight / firstChild.ActualHeight));
                    int columns = (int)Math.Ceiling((double)itemCount / rows);
                    return (columns, rows);
                }
                return (1, itemCount); // Single column fallback
            }
        }

        /// <summary>
        /// Samples only the first 20 containers that are generated. Fewer than two sampled
        /// containers give 1 by 1. Otherwise the columns are the sampled containers whose Y offset
        /// is within 1.0 of the first one's, and the rows follow from the total item count.
        /// </summary>
        private static (int Columns, int Rows) EstimateGridDimensionsFromLayout(ListBox listBox)
        {
            // Fallback: Look at the actual layout positions of items
            if (listBox.Items.Count == 0)
                return (1, 1);

            var itemPositions = new List<(FrameworkElement item, Point position)>();

            // Sample up to 20 items to estimate the grid structure, using the container Y positions
            for (int i = 0; i < Math.Min(listBox.Items.Count, 20); i++)
            {
                if (listBox.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container)
                {
                    var position = container.TransformToAncestor(listBox)
                        .Transform(new Point(0, 0));
                    itemPositions.Add((container, position));
                }
            }

            if (itemPositions.Count < 2)
                return (1, 1);

            // Group items by their Y position (rows)
            var (_, firstPos) = itemPositions[0];
            double firstRowY = firstPos.Y;

            // Count how many items are in the first row
            int columns = itemPositions.Count(p => Math.Abs(p.position.Y - firstRowY) < 1.0);

            if (columns <= 0)
                columns = 1;

            // Calculate rows based on total items and columns
            int rows = (int)Math.Ceiling((double)listBox.Items.Count / columns);

            return (columns, rows);
        }

        private static int GetUpIndex(int currentIndex, int columns)
        {
            int targetIndex = currentIndex - columns;
            return targetIndex < 0 ? currentIndex : targetIndex;
        }

        private static int GetDownIndex(int currentIndex, int columns, int totalItems)
        {
            int targetIndex = currentIndex + columns;
            return targetIndex >= totalItems ? currentIndex : targetIndex;
        }

        /// <summary>
        /// Left stops at the start of a row instead of wrapping. With 4 columns, index 4 is column
        /// 0 and stays at 4.
        /// </summary>
        private static int GetLeftIndex(int currentIndex, int columns)
        {
            int columnIndex = currentIndex % columns;
            return columnIndex == 0 ? currentIndex : currentIndex - 1;
        }

        /// <summary>
        /// Right stops at the last column or at the last item. With 4 columns and 10 items, index 3
        /// stays at 3 and index 9 stays at 9.
        /// </summary>
        private static int GetRightIndex(int currentIndex, int columns, int totalItems)
        {
            int columnIndex = currentIndex % columns;
            int maxColumn = columns - 1;
            return columnIndex == maxColumn || currentIndex >= totalItems - 1 ? currentIndex : currentIndex + 1;
        }

        /// <summary>
        /// Depth-first pre-order search of the visual tree: each child is tested before its own
        /// descendants, and the first match is returned. A null parent or no match gives null.
        /// </summary>
        private static T? FindChild<T>(DependencyObject? parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            int childCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild)
                    return typedChild;

                T? foundChild = FindChild<T>(child);
                if (foundChild != null)
                    return foundChild;
            }

            return null;
        }

        private void HandleHomeKey(ListBox listBox, System.Windows.Input.KeyEventArgs e)
        {
            if (listBox.Items.Count == 0)
                return;

            bool shiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            bool ctrlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            NavigateToItem(listBox, 0, shiftPressed, ctrlPressed);
            e.Handled = true;
        }

        private void HandleEndKey(ListBox listBox, System.Windows.Input.KeyEventArgs e)
        {
            if (listBox.Items.Count == 0)
                return;

            bool shiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            bool ctrlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            NavigateToItem(listBox, listBox.Items.Count - 1, shiftPressed, ctrlPressed);
            e.Handled = true;
        }

        /// <summary>
        /// Moves by about one screen of rows as counted by GetVisibleItemCount, clamped to the
        /// first and last index. Example: 400 px high with 50 px rows gives 7, so PageDown from 3
        /// goes to 10.
        /// </summary>
        private void HandlePageKey(ListBox listBox, System.Windows.Input.KeyEventArgs e)
        {
            if (listBox.Items.Count == 0)
                return;

            bool shiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            bool ctrlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            int currentIndex = GetFocusedItemIndex(listBox);
            int visibleItems = GetVisibleItemCount(listBox);

            int targetIndex;
            if (e.Key == Key.PageUp)
                targetIndex = Math.Max(0, currentIndex - visibleItems);
            else
                targetIndex = Math.Min(listBox.Items.Count - 1, currentIndex + visibleItems);

            NavigateToItem(listBox, targetIndex, shiftPressed, ctrlPressed);
            e.Handled = true;
        }

        /// <summary>
        /// Focus moves only when the target's container is generated; ScrollIntoView still brings
        /// the item into view. With Ctrl alone, the selection is left untouched and only the focus
        /// moves. Shift without an anchor falls through to the Ctrl check.
        /// </summary>
        private void NavigateToItem(ListBox listBox, int index, bool shiftPressed, bool ctrlPressed)
        {
            if (index < 0 || index >= listBox.Items.Count)
                return;

            var item = listBox.Items[index];

            // Focus the item container
            if (listBox.ItemContainerGenerator.ContainerFromIndex(index) is ListBoxItem container)
                container.Focus();

            // Handle selection based on modifiers
            if (shiftPressed && LastSelectedItem != null)
            {
                // Range selection
                if (SelectRangeCommand?.CanExecute(null) == true)
                    SelectRangeCommand.Execute(new object[] { LastSelectedItem, item });
            }
            else if (!ctrlPressed)
            {
                // Regular selection (not with ctrl — ctrl is for toggling)
                if (SelectItemCommand?.CanExecute(null) == true)
                    SelectItemCommand.Execute(item);
            }

            // Scroll into view
            listBox.ScrollIntoView(item);
        }

        /// <summary>
        /// Uses the global keyboard focus. If the focused container does not belong to this
        /// ListBox, ItemFromContainer returns UnsetValue and the method falls back to the selected
        /// item's index, or 0. IndexOf can return -1 when that item is not in Items.
        /// </summary>
        private static int GetFocusedItemIndex(ListBox listBox)
        {
            if (Keyboard.FocusedElement is not ListBoxItem focusedContainer)
                return listBox.SelectedItem != null ? listBox.Items.IndexOf(listBox.SelectedItem) : 0;

            object? item = listBox.ItemContainerGenerator.ItemFromContainer(focusedContainer);
            if (item != null && item != DependencyProperty.UnsetValue)
                return listBox.Items.IndexOf(item);

            return listBox.SelectedItem != null ? listBox.Items.IndexOf(listBox.SelectedItem) : 0;
        }

        /// <summary>
        /// Uses 10 when no layout exists yet. Otherwise the list height is divided by the first
        /// container's height, minus one so a partly shown row is not counted, with a minimum of 1.
        /// </summary>
        private static int GetVisibleItemCount(ListBox listBox)
        {
            if (listBox.ActualHeight <= 0)
                return 10;

            var firstContainer = listBox.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
            if (firstContainer == null || firstContainer.ActualHeight <= 0)
                return 10;

            double estimatedRowHeight = firstContainer.ActualHeight;
            return Math.Max(1, (int)(listBox.ActualHeight / estimatedRowHeight) - 1);
        }

        /// <summary>
        /// The bound collection may change on another thread, so the update is marshalled to the UI
        /// thread synchronously through Dispatcher.Invoke.
        /// </summary>
        private void OnGlobalSelectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateListBoxSelection();
                return;
            }
            Dispatcher.Invoke(UpdateListBoxSelection);
        }

        /// <summary>
        /// Set while UpdateListBoxSelection writes to ListBox.SelectedItems, so that
        /// OnSelectionChanged ignores the changes it triggers instead of sending them back to the
        /// commands.
        /// </summary>
        private bool _isUpdatingListBoxSelection;

        /// <summary>
        /// Makes ListBox.SelectedItems equal to the members of the bound collection that are in
        /// this ListBox's Items. Members belonging to other lists are ignored. The method applies
        /// only the difference and returns early when nothing differs.
        /// </summary>
        private void UpdateListBoxSelection()
        {
            if (AssociatedObject == null || SelectedItems is not IEnumerable enumerable)
                return;

            var globalItems = enumerable.Cast<object>()
                .Where(item => AssociatedObject.Items.Contains(item))
                .ToHashSet();

            var listBoxItems = AssociatedObject.SelectedItems.Cast<object>().ToHashSet();

            var toAdd = globalItems.Except(listBoxItems).ToList();
            var toRemove = listBoxItems.Except(globalItems).ToList();

            if (toAdd.Count == 0 && toRemove.Count == 0)
                return;

            _isUpdatingListBoxSelection = true;
            try
            {
                // Removing before adding keeps the selection from holding both old and new items
                // at once while it is rebuilt.
                foreach (var item in toRemove)
                    AssociatedObject.SelectedItems.Remove(item);

                foreach (var item in toAdd)
                    AssociatedObject.SelectedItems.Add(item);
            }
            finally
            {
                _isUpdatingListBoxSelection = false;
            }
        }

        /// <summary>
        /// Selects by command from either phase. Shift with an anchor executes a range selection,
        /// Ctrl toggles the item, and any other click, including Shift without an anchor or Ctrl
        /// when toggling is refused, selects only the item. The item is the clicked container's
        /// DataContext, so clicks outside any item are ignored.
        /// </summary>
        private void OnListBoxItemPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is not DependencyObject source)
                return;

            var container = ItemsControl.ContainerFromElement(AssociatedObject, source) as ListBoxItem;
            var item = container?.DataContext;
            if (item == null)
                return;

            container!.Focus();

            bool ctrlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && LastSelectedItem != null &&
                SelectRangeCommand?.CanExecute(null) == true)
            {
                SelectRangeCommand.Execute(new object[] { LastSelectedItem, item });
            }
            else if (ctrlPressed && ToggleItemSelectionCommand?.CanExecute(item) == true)
            {
                ToggleItemSelectionCommand.Execute(item);
            }
            else
            {
                if (SelectItemCommand?.CanExecute(null) == true)
                    SelectItemCommand.Execute(item);
            }

            // Sync selection so command state reflects immediately
            if (AssociatedObject.SelectedItems is IEnumerable ready &&
                ready.Cast<object>().Contains(item))
            {
                AssociatedObject.SelectedItem = item;
            }

            // Prevent the base ListBox from processing the event again
            e.Handled = true;
        }

        /// <summary>
        /// A right-click on an item that is already in the bound selection keeps the whole
        /// selection, so a context menu applies to all selected items. A right-click anywhere else
        /// selects just that item.
        /// </summary>
        private void OnListBoxItemPreviewRightMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is not DependencyObject source)
                return;

            var container = ItemsControl.ContainerFromElement(AssociatedObject, source) as ListBoxItem;
            var item = container?.DataContext;
            if (item == null)
                return;

            container!.Focus();

            // If the item is already selected, leave the selection as-is
            if (SelectedItems is IEnumerable enumerable && enumerable.Cast<object>().Contains(item))
            {
            }
            else
            {
                if (SelectItemCommand?.CanExecute(null) == true)
                    SelectItemCommand.Execute(item);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Timestamp of the last double-click that was acted on. One gesture reaches
        /// OnPreviewDoubleClick through several registrations that all carry the same timestamp,
        /// and this stops the command from running more than once for it.
        /// </summary>
        private int? _lastDoubleClickTimestamp;

        private void OnPreviewDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the ListBox or one of its containers. ContainerFromElement works from
            // either, because a container resolves to itself.
            var listBox = sender as ItemsControl ?? AssociatedObject;

            if (listBox == null)
                return;

            if (e.OriginalSource is not DependencyObject source)
                return;

            var container = ItemsControl.ContainerFromElement(listBox, source);
            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            // A repeat of the same gesture is only marked handled and is otherwise skipped.
            if (e.Timestamp == _lastDoubleClickTimestamp)
            {
                e.Handled = true;
                return;
            }
            _lastDoubleClickTimestamp = e.Timestamp;

            // The item is looked up only to check that the container belongs to a real item; the
            // command itself receives null.
            var item = listBox.ItemContainerGenerator.ItemFromContainer(container);
            if (item != null && DoubleClickItemCommand?.CanExecute(null) == true)
                DoubleClickItemCommand.Execute(null);

            e.Handled = true;
        }

        /// <summary>
        /// Handles selection changes that come from the ListBox itself, such as keyboard selection
        /// not covered above. If the ListBox gained items missing from the bound collection, the
        /// first of them goes to SelectItemCommand. Otherwise the ListBox is reset to the bound
        /// collection, so the bound collection decides the final selection.
        /// </summary>
        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingListBoxSelection)
                return;

            if (SelectedItems is not IEnumerable enumerable)
                return;

            var listBoxItems = AssociatedObject.SelectedItems.Cast<object>().ToHashSet();
            var globalItems = enumerable.Cast<object>()
                .Where(item => AssociatedObject.Items.Contains(item))
                .ToHashSet();

            // Compares only items of this ListBox, so bound items from other lists do not count as
            // a difference.
            if (listBoxItems.SetEquals(globalItems))
                return;

            var addedItems = listBoxItems.Except(globalItems).ToList();
            if (addedItems.Count > 0 && SelectItemCommand?.CanExecute(null) == true)
                SelectItemCommand.Execute(addedItems[0]);
            else
                UpdateListBoxSelection();
        }

        private object? GetItemFromPoint(ListBox listBox, Point point)
        {
            if (listBox.InputHitTest(point) is FrameworkElement element)
            {
                while (element != null && element != listBox)
                {
                    if (element is ListBoxItem listBoxItem)
                        return listBoxItem.DataContext;

                    var parent = element.Parent as FrameworkElement ?? element.TemplatedParent as FrameworkElement;
                    element = parent!;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks visual parents only and returns the nearest ancestor of type T, or null at the
        /// root of the tree. The starting element itself is never returned.
        /// </summary>
        private static T? FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject? parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);

            if (parentObject == null)
                return null;

            if (parentObject is T parent)
                return parent;

            return FindParent<T>(parentObject);
        }

        #endregion
    }
}
