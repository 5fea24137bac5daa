/*
 * Window whose constructor only loads its XAML-defined content.
 */
using System.Windows;

namespace TelnoRen.Present.GUI.StudentWindow
{
    public partial class StudentScreenWindow : Window
    {
        public StudentScreenWindow()
        {
            InitializeComponent();
        }
    }
}
