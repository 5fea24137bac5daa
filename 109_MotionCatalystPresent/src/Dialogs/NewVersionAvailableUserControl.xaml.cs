/*
 * Hosts the new-version notice, whose content comes wholly from its markup.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class NewVersionAvailableUserControl : UserControl
{
    public NewVersionAvailableUserControl()
    {
        InitializeComponent();
    }
}
