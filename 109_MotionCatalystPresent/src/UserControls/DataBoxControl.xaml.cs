/*
 * Handles the UI events of a data box control whose layout is defined in XAML. Its handlers close
 * an info popup, a rerun popup and a combo box dropdown, and keep the selected list item scrolled
 * into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WpfFramework.Helpers;
using Xceed.Wpf.ListBox;

namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class DataBoxControl
    {
        /// <summary>
        /// A plain auto-property rather than a dependency property, so it can't be the target of a
        /// data binding.
        /// </summary>
        public ViewPort ViewPort { get; set; }

        public DataBoxControl()
        {
            InitializeComponent();
        }

        private void ClosePopupButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The popup is closed and its toggle button unchecked together, so the button's state
            // still matches the popup.
            InfoPopup.IsOpen = false;
            InfoButton.IsChecked = false;
        }

        private void DataBoxListBox_OnSelectionChanged(object sender, EventArgs e)
        {
            // Skips events raised before the list box has loaded, and any raised by a sender that
            // is not the Xceed list box.
            if (sender is not Xceed.Wpf.ListBox.ListBox listBox || !listBox.IsLoaded) return;
            
            // Scrolling is deferred to the helper, not done at once, before the dropdown holding
            // the list is closed.
            ListBoxScrollHelper.ScrollIntoViewDeferred(listBox, listBox.SelectedItem);

            DataBoxComboBox.IsOpen = false;
        }

        private void CloseRerunPopup_Click(object sender, RoutedEventArgs e)
        {
            RerunButton.IsChecked = false;
            RerunPopup.IsOpen = false;
        }
    }
}
