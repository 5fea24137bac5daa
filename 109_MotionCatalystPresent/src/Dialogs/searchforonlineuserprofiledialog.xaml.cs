/*
 * A window that takes part in view-model binding through the bind interface. Bind and Unbind are
 * both empty, so the code-behind attaches nothing to the view model and has nothing to detach.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Dialogs;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class SearchForOnlineUserProfileDialog : MelraLin.WpfFramework.Controls.CustomWindow, MelraLin.WpfFramework.Managers.IBindWindow<ISearchForOnlineUserProfileVM>
    {
        public SearchForOnlineUserProfileDialog()
        {
            this.InitializeComponent();
        }

        public void Bind(ISearchForOnlineUserProfileVM viewModel)
        {
        }

        public void Unbind(ISearchForOnlineUserProfileVM viewModel)
        {
        }
    }
}
