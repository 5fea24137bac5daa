/*
 * Presents a list box of takes as a drag source and a double-click target. A left press records a
 * start point and, on a double click, opens the selected take through the view model read from
 * DataContext. Moving with the button held past the system drag distance hands the selected item's
 * container to the controller supplied through Bind, so no drag starts before Bind is called.
 * Holding the remove or delete buttons suspends dragging until release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.GUI.Controllers;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.General;

namespace TelnoRen.Present.GUI.Views {
    /// <summary>
    /// Interaction logic for StackUserControlV2.xaml
    /// </summary>
    public partial class StackUserControlV2 : UserControl {
        /// <summary>
        /// Stays false until Loaded fires, and is cleared while a remove or delete button is held
        /// down.
        /// </summary>
        private bool _dragAllowed = false;
        private AnalysisViewInteractionController _interaction;
        /// <summary>
        /// Set on every left press, relative to the root, as the origin for the drag-distance test.
        /// </summary>
        private Point _startPosition;
        private StackUserControlVM _vm;

        public StackUserControlV2() {
            InitializeComponent();
            Loaded += new RoutedEventHandler(StackUserControlV2Loaded);
            DataContextChanged += new DependencyPropertyChangedEventHandler(StackUserControlV2_DataContextChanged);
        }

        public TelnoRenMainGui Parent { get; set; }

        /// <summary>
        /// Keeps the view model in step when the data context is replaced after Loaded.
        /// </summary>
        private void StackUserControlV2_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            _vm = DataContext as StackUserControlVM;
        }

        private void StackUserControlV2Loaded(object sender, RoutedEventArgs e) {
            _dragAllowed = true;
            _vm = DataContext as StackUserControlVM;
        }

        private void LayoutRoot_PreviewMouseMove(object sender, MouseEventArgs e) {
            Point position = e.GetPosition(null);

            // Either axis is enough; e.g. from a start at (10,10), moving to (16,11) passes a
            // horizontal threshold of 4 by X alone.
            if (e.LeftButton == MouseButtonState.Pressed && _dragAllowed)
                if (Math.Abs(position.X - _startPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _startPosition.Y) > SystemParameters.MinimumVerticalDragDistance) {
                    // The dragged element is the container of the current selection, not
                    // necessarily the item under the cursor.
                    if (_interaction != null)
                        _interaction.StartDragInProcAdorner(e, StackListBox.ItemContainerGenerator.ContainerFromItem(StackListBox.SelectedItem) as ListBoxItem);
                }
        }

        private void LayoutRoot_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            _startPosition = e.GetPosition(null);
            // A ClickCount above one marks a double click; a single click only records the start
            // position.
            if (e.ClickCount > 1 && StackListBox.SelectedItem != null) {
                var take = ((TakeVM)StackListBox.SelectedItem).Take;
                if (take != null)
                    _vm.OpenTake(take);
            }
        }

        public void Bind(AnalysisViewInteractionController interaction) {
            _interaction = interaction;
        }

        public void ClearStack() {
            _vm.ClearStack();
        }

        private void LayoutRoot_QueryCursor(object sender, QueryCursorEventArgs e) {
            e.Cursor = Cursors.Hand;
        }

        private void RemoveButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            _dragAllowed = false;
        }

        private void DeleteButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            _dragAllowed = false;
        }

        private void DeleteButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            _dragAllowed = true;
        }

        private void RemoveButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            _dragAllowed = true;
        }

        /// <summary>
        /// Opens the selected take on a double click as the list does, then closes the popup when
        /// the sender is one.
        /// </summary>
        private void PopupGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ClickCount > 1 && StackListBox.SelectedItem != null) {
                var take = ((TakeVM)StackListBox.SelectedItem).Take;
                if (take != null) {
                    _vm.OpenTake(take);
                    if (sender is Popup)
                        ((Popup)sender).IsOpen = false;
                }
            }
            // Marked handled on every press, so routing stops here whether or not a take opened.
            e.Handled = true;
        }
    }
}
