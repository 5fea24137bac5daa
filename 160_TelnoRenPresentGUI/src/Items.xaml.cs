using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI
{
    /// <summary>
    /// Interaction logic for Items.xaml
    /// </summary>
    public partial class Items : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no code-behind logic.
        /// </summary>
        public Items()
        {
            InitializeComponent();
        }
    }
}
