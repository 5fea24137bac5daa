/*
 * User control whose constructor only loads its XAML; it also keeps drag and adorner fields and a
 * private expanded-state event.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class StackItemControl : UserControl
    {
        #region Private Fields

        Point position;
        Point startPosition;

        bool isDragging;
        AdornerLayer layer;
        #endregion


        private delegate void IsExpandedDelegate(bool expanded);
        private event IsExpandedDelegate IsExpanded;

        private void InvokeIsExpandedEvent(bool expanded)
        {
            // Copying the event to a local before the null check means a handler removed in
            // between cannot cause a call on null.
            IsExpandedDelegate handler = IsExpanded;
            if (handler != null)
            {
                handler(expanded);
            }
        }

        public StackItemControl()
        {
            InitializeComponent();
        }
    }
}
