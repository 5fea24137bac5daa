/*
 * Resource dictionary code-behind whose constructor does nothing.
 */
using System.Windows;

namespace TelnoRen.Present.GUI.Resources
{
    public partial class ButtonVectors2 : ResourceDictionary
    {
        public ButtonVectors2()
        {}
    }
}
