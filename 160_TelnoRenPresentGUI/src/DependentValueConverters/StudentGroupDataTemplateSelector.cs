/*
 * Chooses the item template for a bound view model. Student view models get the
 * StudentDataTemplate resource and group view models get GroupDataTemplate. Any other item falls
 * back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

using TelnoRen.ViewModel.General;

namespace TelnoRen.Present.GUI.DependentValueConverters
{
    internal class StudentGroupDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is StudentVM)
            {
                return (DataTemplate)((ContentPresenter)container).FindResource("StudentDataTemplate");
            }
            else if (item is GroupVM)
            {
                return (DataTemplate)((ContentPresenter)container).FindResource("GroupDataTemplate");
            }

            return base.SelectTemplate(item, container);
        }
    }
}
