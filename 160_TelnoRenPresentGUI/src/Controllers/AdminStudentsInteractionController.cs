/*
 * Runs the admin students screen. ExplicitLoad plays the view's FadeIn storyboard. The main menu
 * button plays the FadeOut storyboard, and when that finishes its Completed handler switches the
 * owner window's MainTab to the menu screen tab. _nextTab carries the chosen tab from the click to
 * the end of the fade, so the tab does not change until the animation is done.
 */
using System;
using System.Windows;
using TelnoRen.Present.GUI.Views;

namespace TelnoRen.Present.GUI.Controllers
{
    class AdminStudentsInteractionController : Present.Interfaces.IExplicitLoadUnload
    {
        private TelnoRenMainGui _ownerWindow;
        private AdminStudentsView _adminStudentsView;
        /// <summary>
        /// Set in the click handler and read in FadeOut_Completed; it is null until the first
        /// click.
        /// </summary>
        private System.Windows.Controls.TabItem _nextTab;

        public AdminStudentsInteractionController(TelnoRenMainGui ownerWindow, AdminStudentsView adminStudentsView)
        {
            _adminStudentsView = adminStudentsView;
            _ownerWindow = ownerWindow;
            // The button handler is wired in the constructor, so the view's controls must already
            // exist when the controller is built.
            _adminStudentsView.MainMenuButton.Click += MainMenuButton_Click;
        }

        void FadeOut_Completed(object sender, EventArgs e)
        {
            _ownerWindow.MainTab.SelectedItem = _nextTab;
        }

        private void MainMenuButton_Click(object sender, RoutedEventArgs e)
        {
            _nextTab = _ownerWindow.MenuScreenTab;
            FadeOut();
        }

        #region IExplicitLoadUnload Members

        public void ExplicitLoad()
        {
            // FindResource throws if no resource has this key. The as-cast gives null when the
            // resource is not a Storyboard, and then only the fade is skipped.
            var storyboard = _adminStudentsView.FindResource("FadeIn") as System.Windows.Media.Animation.Storyboard;
            if(storyboard != null)
                storyboard.Begin(_adminStudentsView);
            LoadUsers();
        }

        public void ExplicitUnload()
        {

        }

        #endregion

        private void FadeOut()
        {
            var fadeOutStoryboard = _adminStudentsView.FindResource("FadeOut") as System.Windows.Media.Animation.Storyboard;
            if (fadeOutStoryboard != null)
            {
                // The tab switch happens only in Completed, so if no FadeOut storyboard is found,
                // a main menu click leaves the current tab showing.
                fadeOutStoryboard.Completed += FadeOut_Completed;
                fadeOutStoryboard.Begin(_adminStudentsView);
            }
        }

        private void LoadUsers()
        {
           
        }
    }
}
