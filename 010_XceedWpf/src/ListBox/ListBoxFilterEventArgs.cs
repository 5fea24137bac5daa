/*
 * Carries one item through a filtering pass, so a handler can read it and reject it by clearing
 * Accepted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xceed.Wpf.Data;
using Xceed.Wpf.DragDrop;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
    public class ListBoxFilterEventArgs : EventArgs
    {
        #region Constructors

        internal ListBoxFilterEventArgs( object item )
        {
            Item = item;

            // Every item passes unless a handler sets this to false.
            Accepted = true;
        }

        #endregion

        #region Properties
        public bool Accepted { get; set; }
        public object Item { get; private set; }
        #endregion
    }
}
