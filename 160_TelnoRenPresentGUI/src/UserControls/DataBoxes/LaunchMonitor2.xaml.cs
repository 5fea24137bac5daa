/*
 * Code-behind for a data box derived from BaseDataBox; beyond what the base class provides, it
 * only loads its own markup when constructed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for LaunchMonitor2.xaml
    /// </summary>
    public partial class LaunchMonitor2 : BaseDataBox
    {
        public LaunchMonitor2()
        {
            // Must run in the constructor so the markup's elements exist before the control is
            // shown.
            InitializeComponent();
        }
    }
}
