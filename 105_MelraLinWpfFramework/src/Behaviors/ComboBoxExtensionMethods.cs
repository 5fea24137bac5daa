/*
 * Sizes a ComboBox to its widest item. It opens the drop-down through the automation
 * expand/collapse pattern so item containers exist, measures them once they are generated, and
 * then closes it again. The local handler listens to both generator status changes and
 * DropDownOpened, and it detaches itself after the first complete measurement.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Behaviors
{
    public static class ComboBoxExtensionMethods
    {
        public static void SetWidthFromItems(this ComboBox comboBox)
        {
            // A fixed allowance added to the widest item: with items measuring 80 and 120 the box
            // becomes 139 wide, and with no items it is just 19.
            double                     comboBoxWidth = 19; //Adjust for your combobox arrow button, scrollbar, padding, etc.
            var                        peer          = new ComboBoxAutomationPeer(comboBox);
            IExpandCollapseProvider?   provider      = (IExpandCollapseProvider?)peer.GetPattern(PatternInterface.ExpandCollapse);

            void DropDownElementsOnStatusChanged(object? sender, EventArgs e)
            {
                // Either event can arrive before the list is open or before its containers exist;
                // such calls return and wait for a later event.
                if (!comboBox.IsDropDownOpen || comboBox.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    return;
                }
                double maxWidth = 0;
                foreach (var item in comboBox.Items)
                {
                    // Items without a generated container are skipped and do not count toward the
                    // width.
                    if (comboBox.ItemContainerGenerator.ContainerFromItem(item) is ComboBoxItem comboBoxItem)
                    {
                        // Infinite space lets each item report its natural, unclipped width.
                        comboBoxItem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        if (comboBoxItem.DesiredSize.Width > maxWidth)
                        {
                            maxWidth = comboBoxItem!.DesiredSize.Width;
                        }
                    }
                }

                comboBox.Width = comboBoxWidth + maxWidth;
                comboBox.ItemContainerGenerator.StatusChanged -= DropDownElementsOnStatusChanged;
                comboBox.DropDownOpened                      -= DropDownElementsOnStatusChanged;
                provider?.Collapse();
            }

            comboBox.ItemContainerGenerator.StatusChanged += DropDownElementsOnStatusChanged;
            comboBox.DropDownOpened                      += DropDownElementsOnStatusChanged;
            // If the peer gives no expand pattern, nothing opens here, and measuring waits until
            // the drop-down is opened some other way.
            provider?.Expand();
        }
    }
}
