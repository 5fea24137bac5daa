/*
 * Drives navigation away from the administration view. Button clicks record a target tab on the
 * owner window and play the view's FadeOut storyboard. Only when that storyboard completes does
 * the owner's main tab control switch to the recorded tab. ExplicitLoad plays the FadeIn
 * storyboard when the view is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.Present.GUI.Views;

namespace TelnoRen.Present.GUI.Controllers
{
    internal class AdministrationInteractionController : TelnoRen.Present.Interfaces.IExplicitLoadUnload
    {
        private TelnoRenMainGui _ownerWindow;
        private AdministrationView _administrationView;
        /// <summary>
        /// Tab to select once the fade-out finishes; the click handlers set it before FadeOut is
        /// called.
        /// </summary>
        private TabItem _nextTab;

        public AdministrationInteractionController(TelnoRenMainGui ownerWindow, AdministrationView administrationView)
        {
            this._administrationView = administrationView;
            this._ownerWindow = ownerWindow;
            _administrationView.MainMenuButton.Click += MainMenuButton_Click;
            _administrationView.OptionsButton.Click += new RoutedEventHandler(OptionsButton_Click);
            _administrationView.UsersButton.Click += new RoutedEventHandler(UsersButton_Click);
        }

        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            _nextTab = _ownerWindow.AboutTab;
            FadeOut();
        }

        private void UsersButton_Click(object sender, RoutedEventArgs e)
        {
            FadeOut();
        }


        /// <summary>
        /// Runs on the storyboard's Completed event, so the tab switch waits until the view has
        /// faded instead of cutting the animation off.
        /// </summary>
        private void FadeOut_Completed(object sender, System.EventArgs e)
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
            Storyboard fadeInAnimation = _administrationView.FindResource("FadeIn") as Storyboard;
            if (fadeInAnimation != null)
            {
                fadeInAnimation.Begin(_administrationView);
            }
        }

        public void ExplicitUnload()
        {
        }

        #endregion

        private void FadeOut()
        {
            // FindResource throws if no resource with this key exists; the null check only covers
            // a resource that is not a Storyboard.
            Storyboard fadeInAnimation = _administrationView.FindResource("FadeOut") as Storyboard;
            if (fadeInAnimation != null)
            {

                fadeInAnimation.Completed += FadeOut_Completed;
                fadeInAnimation.Begin(_administrationView);
            }
        }
    }
}
