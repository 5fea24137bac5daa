/*
 * Drives the login screen. A click on the view's login button checks that both fields are
 * non-empty and asks the persistence logic to log in. On success it shows an info dialog and plays
 * the view's FadeOut storyboard, and when that storyboard completes the owner window's main tab
 * control switches to the menu screen tab. ExplicitLoad plays the view's FadeIn storyboard, and
 * ExplicitUnload does nothing.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using TelnoRen.Model.System;
using TelnoRen.Present.Interfaces;
using TelnoRen.Present.GUI.Views;

namespace TelnoRen.Present.GUI.Controllers
{
    internal class LoginViewInteractionController : IExplicitLoadUnload
    {
        #region Private Fields

        private TelnoRenMainGui _ownerWindow;
        private LoginView _loginView;
        private System.Windows.Controls.TabItem _nextTab;
        
        #endregion
        
        #region Construction

        public LoginViewInteractionController(TelnoRenMainGui ownerWindow, LoginView loginView)
        {
            this._loginView = loginView;
            this._ownerWindow = ownerWindow;

            // Wired once at construction; nothing in this class removes the handler.
            _loginView.LoginButton.Click += LoginButton_Click;
        }
        #endregion
        #region Private Method
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty username or password skips the login call entirely, and a failed login
            // gives no feedback from this method.
            if (_loginView.UsernameTextBox.Text.Length > 0 && _loginView.PasswordTextBox.Text.Length > 0)
                if (SystemModel.Instance.Data.PersistenceLogic.Login(_loginView.UsernameTextBox.Text, _loginView.PasswordTextBox.Text))
                {
                    Present.Dialogs.MessageDialog.ShowInfoDialog("Info", "valid login");

                    FadeOut();
                    // Assigned after FadeOut has started the animation; FadeOut_Completed reads it
                    // when the storyboard finishes.
                    _nextTab = _ownerWindow.MenuScreenTab;
                }
        }

        private void FadeOut_Completed(object sender, EventArgs e)
        {
            this._ownerWindow.MainTab.SelectedItem = _nextTab;
        }

        #region IExplicitLoadUnload Members

        public void ExplicitLoad()
        {
            // A missing resource, or one that is not a Storyboard, gives null, and the fade-in is
            // skipped.
            var story = this._loginView.FindResource("FadeIn") as Storyboard;
            if (story != null)
            {
                story.Begin(this._loginView);
            }
        }

        public void ExplicitUnload()
        {
        }

        #endregion
        #endregion

        private void FadeOut()
        {
            Storyboard story = this._loginView.FindResource("FadeOut") as Storyboard;
            if (story != null)
            {
                story.Completed += FadeOut_Completed;
                story.Begin(this._loginView);
            }
        }
    }
}
