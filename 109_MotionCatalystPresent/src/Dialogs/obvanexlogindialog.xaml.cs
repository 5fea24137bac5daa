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
        private IObvaNexLoginDialogVM _vm;

        public ObvaNexLoginDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the login that a menu's online entry asks for (IObvaNexCurrentLoginVM.ShowLoginDialogAsync).
        /// </summary>
        public static async Task ShowAsync(DependencyObject owner, IObvaNexLoginDialogVM vm)
        {
            using var win = WindowManager.Instance.CreateChildWindow<ObvaNexLoginDialog, IObvaNexLoginDialogVM>(owner, vm);
            await win.ShowDialogAsync();
        }

        /// <summary>
        /// A PasswordBox cannot bind, so the box starts with the view model's (remembered) password and
        /// hands each change back to it; Unbind detaches the handler.
        /// </summary>
        public void Bind(IObvaNexLoginDialogVM viewModel)
        {
            _vm = viewModel;
            LoginPasswordBox.Password = viewModel.Password ?? string.Empty;
            LoginPasswordBox.PasswordChanged += LoginPasswordBoxPasswordChanged;
        }

        public void Unbind(IObvaNexLoginDialogVM viewModel)
        {
            LoginPasswordBox.PasswordChanged -= LoginPasswordBoxPasswordChanged;
            _vm = null;
        }

        private void LoginPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.Password = LoginPasswordBox.Password;
            }
        }
    }
}
