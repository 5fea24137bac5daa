/*
 * Shows a help window; Bind and Unbind take the view model but leave the window unchanged, so
 * nothing here reads from or subscribes to it.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs
{
    /// <summary>
    /// Interaction logic for HelpDialog.xaml
    /// </summary>
    public sealed partial class HelpDialog : CustomWindow, IBindWindow<IHelpVM>
    {
        public HelpDialog()
        {
            InitializeComponent();
        }

        public void Bind(IHelpVM viewModel)
        {
        }

        public void Unbind(IHelpVM viewModel)
        {
        }
    }
}
