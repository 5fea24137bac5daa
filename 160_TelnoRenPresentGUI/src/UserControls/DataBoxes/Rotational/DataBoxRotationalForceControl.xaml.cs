/*
 * Code-behind for the rotational data box WPF user control, whose constructor only loads the
 * paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Model;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Rotational
{
    public partial class DataBoxRotationalForceControl : UserControl 
    {
        public DataBoxRotationalForceControl()
        {
            // Builds the visual tree that the markup defines.
            InitializeComponent();
        }
    }
}
