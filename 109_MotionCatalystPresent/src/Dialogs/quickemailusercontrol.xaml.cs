/*
 * Loads the control's XAML-defined content; the code-behind adds no behaviour of its own.
 */
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Controls;
namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class QuickEmailUserControl : UserControl
    {
        public QuickEmailUserControl()
        {
            InitializeComponent();
        }
    }
}
