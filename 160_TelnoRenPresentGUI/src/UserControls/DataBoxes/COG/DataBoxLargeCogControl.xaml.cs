/*
 * Code-behind for a WPF user control in the COG data box group; constructing it just loads its
 * XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Model;
using TelnoRen.Present.GUI.UserControls.DataBoxes.COG.COGPathVisual;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG
{
    public partial class DataBoxLargeCogControl : UserControl 
    {
        public DataBoxLargeCogControl()
        {
            // The generated loader builds the control's element tree from the compiled markup.
            InitializeComponent();
        }
    }
}
