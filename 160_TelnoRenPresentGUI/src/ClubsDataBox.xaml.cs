/*
 * Code-behind for a user control that adds no logic of its own; the constructor only loads the
 * control's markup, which supplies its content and named elements.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Present.Common;
using TelnoRen.Utilities;

namespace TelnoRen.Present.GUI
{
    /// <summary>
    /// Interaction logic for ClubsDataBox.xaml
    /// </summary>
    public partial class ClubsDataBox : UserControl
    {
        public ClubsDataBox()
        {
            // Loads the markup that defines the control's content; without this call the control
            // would show nothing.
            InitializeComponent();
        }
    }
}
