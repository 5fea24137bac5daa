/*
 * Items control that wraps every item in a SensorPlateLayoutEntryControl. It passes its own item
 * template or template selector down to that container, and removes them again when the container
 * is cleared.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Menu;

public sealed class SensorPlateLayoutItemsControl : ItemsControl
{
    protected override DependencyObject GetContainerForItemOverride() => new SensorPlateLayoutEntryControl();

    /// <summary>
    /// Returning false gives every item a new entry container, even an item that is already an
    /// entry control, so each item gets the template handling below.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item) => false;

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);
        if (element is not SensorPlateLayoutEntryControl entry)
            return;
        // Only templates that are actually set are copied, so a container keeps whatever template
        // it already had when the control has none.
        if (ItemTemplate is not null)
            entry.ContentTemplate = ItemTemplate;

        if (ItemTemplateSelector is not null) entry.ContentTemplateSelector = ItemTemplateSelector;
    }

    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
        if (element is SensorPlateLayoutEntryControl entry)
        {
            entry.ClearValue(ContentControl.ContentTemplateProperty);
            entry.ClearValue(ContentControl.ContentTemplateSelectorProperty);
        }
        base.ClearContainerForItemOverride(element, item);
    }

}
