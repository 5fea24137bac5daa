/*
 * Plays a fade-in storyboard on the session view when it is loaded, and a fade-out storyboard
 * before the owner window's main tab changes. The end-session click starts the fade-out and
 * records the menu screen tab as the target. When the animation completes, FadeOut_Completed
 * selects that tab, so the view fades out fully before the switch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using TelnoRen.Model.Common;
using TelnoRen.Studio;
using TelnoRen.Present.Dialogs;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.Persistence;
using TelnoRen.Present.GUI.Views;
using TelnoRen.Model.Data;
using TelnoRen.Model.Analysis;
using Castle.ActiveRecord;
using TelnoRen.Present.GUI.Controllers;
using TelnoRen.Present.Interfaces;

namespace TelnoRen.Present.GUI.Controllers
{
    class SimpleSessionInteractionController : IExplicitLoadUnload
    {
        private TelnoRenMainGui _ownerWindow = null;
        private SimpleSessionView _simpleSessionView = null;
        /// <summary>
        /// Tab to select when the fade-out ends; the click handler writes it and FadeOut_Completed
        /// reads it.
        /// </summary>
        private TabItem _nextTab = null;
        private UserControls.VideoControlControl _videoControlController = null;
        private StudentScreenController _studentScreenController;

        #region Constructors
        public SimpleSessionInteractionController(TelnoRenMainGui ownerWindow, SimpleSessionView simpleSessionView)
        {
            _simpleSessionView = simpleSessionView;
            _ownerWindow = ownerWindow;
            _videoControlController = new UserControls.VideoControlControl();
            _studentScreenController = new StudentScreenController();

            _simpleSessionView.EndSessionButton.Click += new RoutedEventHandler(EndSessionButton_Click);
        }

        #endregion

        /// <summary>
        /// Assigning _nextTab after FadeOut() still works: Begin only starts the animation, and
        /// Completed is raised later on the dispatcher, after this handler has returned.
        /// </summary>
        private void EndSessionButton_Click(object sender, RoutedEventArgs e)
        {
            FadeOut();
            _nextTab = _ownerWindow.MenuScreenTab;
        }

        /// <summary>
        /// Runs when the fade-out storyboard finishes and switches the main tab to whichever tab
        /// was recorded in _nextTab.
        /// </summary>
        private void FadeOut_Completed(object sender, EventArgs e)
        {
            _ownerWindow.MainTab.SelectedItem = _nextTab;
        }

        private void MainMenuButton_Click(object sender, RoutedEventArgs e)
        {
            FadeOut();
        }


        public void ExplicitLoad()
        {
            // The as cast yields null when the resource is not a Storyboard, and then no fade-in
            // runs.
            Storyboard storyboard = _simpleSessionView.FindResource("FadeIn") as Storyboard;

            if (storyboard != null)
                storyboard.Begin(_simpleSessionView);
        }

        public void ExplicitUnload()
        {
        }

        private void FadeOut()
        {
            Storyboard storyboard = _simpleSessionView.FindResource("FadeOut") as Storyboard;

            if (storyboard != null)
            {
                // The Completed handler is attached before Begin, so the tab switch waits for the
                // end of the animation rather than happening at the click.
                storyboard.Completed += new EventHandler(FadeOut_Completed);
                storyboard.Begin(_simpleSessionView);
            }
        }
    }
}
