/*
 * A settings window that binds to ISettingsVM through the bind interface. Bind and Unbind are
 * empty, so the code-behind only loads the XAML and keeps no reference to the view model.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Settings;
using System.Windows.Controls;
using MotionCatalyst.Present.UserControls.Settings;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class SettingsDialog : CustomWindow, MelraLin.WpfFramework.Managers.IBindWindow<ISettingsVM>
    {
        public SettingsDialog()
        {
            InitializeComponent();
        }

        public void Bind(ISettingsVM viewModel)
        { }

        public void Unbind(ISettingsVM viewModel)
        { }
    }
}
