/*
 * Login screen as a WPF user control; Bind must be called after construction to attach its
 * interaction controller.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.Views {
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl {
        private Controllers.LoginViewInteractionController login;

        public LoginView() {
            InitializeComponent();
        }

        public void Bind(TelnoRenMainGui gui) {
            // Each call replaces any earlier controller with one tied to the given main GUI and
            // this view.
            login=new  Controllers.LoginViewInteractionController(gui,this);
        }
    }
}
