using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Present.Common;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.Menu
{
    public partial class MailSettingsUserControl : UserControl
    {
        public MailSettingsUserControl()
        {
            // Loads the provider choices, text boxes, buttons and progress bar declared in markup.
            InitializeComponent();
        }
    }
}
