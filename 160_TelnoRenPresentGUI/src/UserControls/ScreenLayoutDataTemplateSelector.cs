/*
 * Chooses a camera-layout data template for screen layout items. When the item is an
 * IScreenLayoutItemVM and the container is a FrameworkElement, the item's ViewMode picks one of
 * four named resources looked up from the container. Every other case returns null, including the
 * Unknown mode; a ViewMode outside the named cases throws.
 */
namespace TelnoRen.Present.GUI.UserControls
{
    using System;
    using System.Windows;
    using TelnoRen.Present.Common.Selectors;
    using TelnoRen.ViewModel.Interfaces;

    public class ScreenLayoutDataTemplateSelector : TypeDataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;

            if (element != null && item is IScreenLayoutItemVM)
            {
                var vm = (IScreenLayoutItemVM)item;
                switch (vm.ViewMode)
                {
                    // Unknown leaves the switch and reaches the null return, unlike an unnamed
                    // enum value, which throws.
                    case ViewAnglesEnum.Unknown: break;
                    // FindResource throws if the key is not found up the element tree or in
                    // application resources, and the as cast gives null when the resource is not a
                    // DataTemplate.
                    case ViewAnglesEnum.OneCamera:
                        {
                            // To get templates defined in the other themes use the FindResource method
                            return element.FindResource("1CameraDataTemplate") as DataTemplate;
                        }
                    case ViewAnglesEnum.TwoCameras:
                        {
                            return element.FindResource("2CamerasDataTemplate") as DataTemplate;
                        }
                    case ViewAnglesEnum.ThreeCameras:
                        {
                            return element.FindResource("3CamerasDataTemplate") as DataTemplate;
                        }
                    case ViewAnglesEnum.FourCameras:
                        {
                            return element.FindResource("4CamerasDataTemplate") as DataTemplate;
                        }
                    default:
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                }
            }

            return null;
        }
    }
}
