/*
 * User control whose code-behind only loads its XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows;
using TelnoRen.Model.DataComputation;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class SwingParametersToolBoxControl : UserControl
    {
        public SwingParametersToolBoxControl()
        {
            InitializeComponent();
        }
    }

}
