/*
 * Attached SelectedItems property that copies a ListBox's current selection into a bound IList,
 * one way only, from the list box to the list. Setting the property copies the selection at once
 * and subscribes to SelectionChanged, so each later selection change copies it again.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.Helpers
{
    public class ListBoxHelper
    {
        public static IList GetSelectedItems(DependencyObject d)
        {
            return (IList)d.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(DependencyObject d, IList value)
        {
            d.SetValue(SelectedItemsProperty, value);
        }
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(ListBoxHelper),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedItemsChanged)));

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to anything other than a ListBox.
            ListBox listBox = (ListBox)d;

            ReSetSelectedItems(listBox);

            // The handler is added after the first copy, so the bound list is filled before any
            // selection change happens.
            listBox.SelectionChanged += (a, b) => ReSetSelectedItems(listBox);
        }

        private static void ReSetSelectedItems(ListBox listBox)
        {
            IList selectedItems = GetSelectedItems(listBox);
            if (selectedItems == null)
                return;

            // Clearing first keeps the bound list an exact copy; a fixed-size list throws
            // here.
            selectedItems.Clear();

            if (listBox.SelectedItems != null)
            {
                foreach (var item in listBox.SelectedItems)
                {
                    selectedItems.Add(item);
                }
            }
        }
    }
}
