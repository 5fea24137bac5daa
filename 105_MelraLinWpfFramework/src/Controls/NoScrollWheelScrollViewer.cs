using System.Windows.Controls;
using System.Windows.Input;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class NoScrollWheelScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Skipping base leaves the wheel event unhandled, so it keeps bubbling to ancestor
        /// elements.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            //Deliberately do nothing to disable scrolling via mouse wheel
        }
    }
}
