/*
 * Declares an enum naming three mouse handling modes.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls
{
    public enum MouseHandlingMode {
        /// <summary>
        /// As the first member, None is zero and the default value.
        /// </summary>
        None,
        Panning,
        Zooming
    }
}
