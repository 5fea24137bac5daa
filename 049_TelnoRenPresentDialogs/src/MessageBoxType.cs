/*
 * Names three message box kinds: CD, USB and Report.
 */
using System.Windows;

namespace TelnoRen.Present.Dialogs
{
    public enum MessageBoxType
    {
        CD,
        USB,
        Report
    }
}
