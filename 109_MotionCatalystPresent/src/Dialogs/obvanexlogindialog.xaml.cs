using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class ObvaNexLoginDialog : CustomWindow, IBindWindow<IObvaNexLoginDialogVM>
    {
        public ObvaNexLoginDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing is subscribed here, so Unbind has nothing to detach.
        /// </summary>
        public void Bind(IObvaNexLoginDialogVM viewModel)
        {
        }

        public void Unbind(IObvaNexLoginDialogVM viewModel)
        {
        }
    }
}
