/*
 * A ScrollViewer with limited key handling: arrow keys are marked handled before they reach the
 * base logic, and other keys never reach the base OnKeyDown.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class NoKeyboardScrollViewer : ScrollViewer
    {
        public NoKeyboardScrollViewer()
        {
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Up) || (e.Key == Key.Left) || (e.Key == Key.Down) || (e.Key == Key.Right))
            {
                e.Handled = true;
                base.OnKeyDown(e);
            }
        }
    }
}
