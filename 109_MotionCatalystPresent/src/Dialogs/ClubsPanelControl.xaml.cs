/*
 * Code-behind that only loads the panel's XAML layout and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs 
{ 
    public sealed partial class ClubsPanelControl
    {
        public ClubsPanelControl()
        {
            InitializeComponent();
        }
    }
}
