/*
 * Closes the student, club and group drop-down toggles on mouse clicks. Once loaded it subscribes
 * to the host window's MouseDown so a click there unchecks all three toggles. The list boxes'
 * preview handlers also close the group or student toggle when the clicked item is already the
 * selected one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.General;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    /// <summary>
    /// Interaction logic for SessionMenuControl.xaml
    /// </summary>
    public partial class SessionMenuControl : UserControl
    {
        public SessionMenuControl()
        {
            InitializeComponent();

            Loaded += SessionMenuControlLoaded;
            
        }

        private void SessionMenuControlLoaded(object sender, RoutedEventArgs e)
        {
            // The window is only reachable after loading; with no window, clicks elsewhere never
            // close the toggles.
            var myWindow = Window.GetWindow(this);
            if (myWindow != null)
            {
                myWindow.MouseDown += WindowMouseDown;
            }
        }

        private void WindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != this)
            {
                StudentsToggleButton.IsChecked = false;
                ClubsToggleButton.IsChecked = false;
                GroupsToggleButton.IsChecked = false;
            }
        }

        private void GroupListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CheckIfAlreadySelected(sender, e);

        }

        private void GolferListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CheckIfAlreadySelected(sender, e);
        }

        private void CheckIfAlreadySelected(object sender, MouseEventArgs e)
        {
            // Runs in the preview phase, before the list box updates its selection, so equality
            // with SelectedItem means the click landed on the item that was already selected.
            var listItem = GetElementFromPoint(sender as ListBox, e.GetPosition(sender as ListBox));
            if (listItem != null)
            {
                if (listItem is GroupVM && GroupListBox.SelectedItem == listItem)
                {
                    GroupsToggleButton.IsChecked = false;
                }
                else if (listItem is StudentVM && GolferListBox.SelectedItem == listItem)
                {
                    StudentsToggleButton.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the hit element to the first item container and returns
        /// its data item; reaching the list box itself means the click was on empty space, so null
        /// is returned.
        /// </summary>
        private static object GetElementFromPoint(ItemsControl box, Point point)
        {
            var hit = VisualTreeHelper.HitTest(box, point);
            var element = hit.VisualHit as UIElement;
            while (element != null)
            {
                if (element == box)
                    return null;
                var item = box.ItemContainerGenerator.ItemFromContainer(element);
                // ItemFromContainer returns DependencyProperty.UnsetValue for elements that are
                // not item containers.
                bool found = !item.Equals(DependencyProperty.UnsetValue);
                if (found)
                    return item;
                element = (UIElement)VisualTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
