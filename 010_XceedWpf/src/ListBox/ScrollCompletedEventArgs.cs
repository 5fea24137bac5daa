/*
 * Event data naming the navigation action that a completed scroll belongs to; the action can be
 * reassigned inside the assembly.
 */
using System;

namespace Xceed.Wpf.ListBox
{
    internal class ScrollCompletedEventArgs : EventArgs
    {
        public ScrollCompletedEventArgs( PanelNavigationActionBase navigationAction )
        {
            this.NavigationAction = navigationAction;
        }

        public PanelNavigationActionBase NavigationAction { get; internal set; }
    }
}
