/*
 * Drives a three-panel sliding menu. It builds a tree of MenuElement nodes over the view's buttons
 * and grids, and tracks which panel is showing in lastLevel (0 first, 1 second, 2 third). It plays
 * the view's storyboard resources to slide between panels when buttons are toggled, the search
 * text changes or the golfer list selection changes. When the user jumps to another branch, a
 * slide-back storyboard plays first and its Completed handler then activates the new element and
 * slides forward, so lastLevel and lastActiveMenuElement must already hold the target before that
 * animation ends. Golfer create, edit and delete dialogs, the about screen and exit requests go
 * through the bound IMenuVM.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Common;
using TelnoRen.Present.Common;
using TelnoRen.Present.Common.Helpers;
using TelnoRen.Present.GUI.Dialogs;
using TelnoRen.Present.GUI.Menu;
using TelnoRen.Present.GUI.UserControls.Views;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using UserControl = System.Windows.Controls.UserControl;

namespace TelnoRen.Present.GUI.Controllers
{
    public class MenuViewInteractionController : IExplicitLoadUnload
    {
        private readonly MenuView m_MenuView;
        private readonly Storyboard storyboardSlideFromSecondToFirstBase;
        private readonly Storyboard storyboardSlideFromThirdToFirstBase;
        private readonly Storyboard storyboardSlideFromThirdToSecondBase;
		/// <summary>
		/// Element whose button was last toggled, or whose list drives the third panel; the
		/// storyboard completion handlers activate, deactivate and read the Level and Header of
		/// this element.
		/// </summary>
		private MenuElement lastActiveMenuElement;
		/// <summary>
		/// Index of the panel currently slid into view: 0 for the first, 1 for the second, 2 for
		/// the third. It is compared against MenuElement.Level to pick which slide to play.
		/// </summary>
		private int lastLevel;
        private Storyboard slideToHome;
        private Storyboard storyboardLite;
        /// <summary>
        /// Holds only the three top-level elements, so the mutual-exclusion loop and the
        /// deactivate-all loops touch only those.
        /// </summary>
        private List<MenuElement> menuElements = new List<MenuElement>();
        /// <summary>
        /// Set when the camera-selection panel starts sliding in, and consumed when that forward
        /// slide completes to switch the camera view on.
        /// </summary>
        private bool _isCameraLoaded;
        private readonly MenuElement _selectCameras;
        /// <summary>
        /// Guards ExplicitLoad and ExplicitUnload so each does its work once per load/unload pair.
        /// </summary>
        private bool _loaded;
        private IMenuVM _menuVm;

        public MenuViewInteractionController(MenuView menuView)
        {
            m_MenuView = menuView;

            // Handlers read the view model from _menuVm, so it is captured now and refreshed
            // whenever the view's DataContext changes.
            m_MenuView.DataContextChanged += HandleDataContextChanged;
            Bind(m_MenuView.DataContext);

            menuView.ExitButton.Click += ExitButton_Click;
            m_MenuView.ListView.SelectionChanged += ListView_SelectionChanged;
            m_MenuView.SearchTextBox.TextChanged += SearchTextBox_TextChanged;
            // Builds the menu tree from parent to child: swing analysis leads to the search grid
            // and then the student grid; setup leads to the camera, hardware, general and screen
            // settings buttons, each with its own settings panel.
            var swingAnalysis = new MenuElement(null, m_MenuView.SwingAnalysisButton, "Select Golfer");
            var search = new MenuElement(swingAnalysis, m_MenuView.SearchGrid, "Golfer Info");
            var student = new MenuElement(search, m_MenuView.StudentGrid, "Golfer Info");

            var setup = new MenuElement(null, m_MenuView.SetupButton, "Settings");
            _selectCameras = new MenuElement(setup, m_MenuView.SelectCamerasButton, "Camera Settings");
            _selectCameras.ActiveChanged += selectCameras_ActiveChanged;
            var hardware = new MenuElement(setup, m_MenuView.HardwareButton, "Hardware Settings");
            var hardwareSettings = new MenuElement(hardware, m_MenuView.HardwareSettings, "Hardware Settings");

            var cameraSettings =
                new MenuElement(_selectCameras, m_MenuView.CameraSettings, "Select Cameras view");
            var generalSettingsButton = new MenuElement(setup, m_MenuView.GeneralSettingsButton, "General Settings");
            var generalSettings = new MenuElement(
                generalSettingsButton,
                m_MenuView.GeneralSettings,
                "General Settings");
            var screenSettingsButton = new MenuElement(setup, m_MenuView.ScreenSettingsButton, "Screen Settings");
            var screenSettings = new MenuElement(screenSettingsButton, m_MenuView.ScreenSettings, "Screen Settings");

            var exit = new MenuElement(null, m_MenuView.ExitButton, "Exit");

            menuElements.Add(swingAnalysis);
            menuElements.Add(setup);
            menuElements.Add(exit);

            // Only the top-level elements are subscribed, so activating one of them deactivates
            // the other two.
            foreach (MenuElement element in menuElements)
            {
                element.ActiveChanged += element_ActiveChanged;
            }

            m_MenuView.AboutButton.Checked += HandleAboutButtonChecked;

            m_MenuView.SwingAnalysisButton.Click += MenuButton_Click;
            m_MenuView.SetupButton.Click += MenuButton_Click;
            m_MenuView.AboutButton.Click += MenuButton_Click;
            m_MenuView.SelectCamerasButton.Click += MenuButton_Click;
            m_MenuView.HardwareButton.Click += MenuButton_Click;
            m_MenuView.GeneralSettingsButton.Click += MenuButton_Click;
            m_MenuView.ScreenSettingsButton.Click += MenuButton_Click;

            m_MenuView.NewStudentButton.Click += NewStudentButton_Click;
            m_MenuView.EditStudentButton.Click += EditStudentButton_Click;
            m_MenuView.DeleteStudentButton.Click += DeleteStudentButton_Click;

            // Starts with no golfer selected, so the list does not open the third panel on
            // start-up.
            m_MenuView.ListView.SelectedIndex = -1;

            lastLevel = 0;

            // These three slide-back storyboards share storyboard_Completed, which activates
            // lastActiveMenuElement and plays the matching forward slide. They are fetched once so
            // that handler is attached once.
            storyboardSlideFromThirdToFirstBase =
                m_MenuView.FindResource("SlideFromThirdToFirstBase") as Storyboard;
            storyboardSlideFromThirdToFirstBase.Completed += storyboard_Completed;

            storyboardSlideFromThirdToSecondBase =
                m_MenuView.FindResource("SlideFromThirdToSecondBase") as Storyboard;
            storyboardSlideFromThirdToSecondBase.Completed += storyboard_Completed;

            storyboardSlideFromSecondToFirstBase =
                m_MenuView.FindResource("SlideFromSecondToFirstBase") as Storyboard;
            storyboardSlideFromSecondToFirstBase.Completed += storyboard_Completed;
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both helpers assign _menuVm, so after this pair it holds the new context cast to
            // IMenuVM, or null if the new context is not one.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            IMenuVM vm = newValue as IMenuVM;
            _menuVm = vm;
        }

        private void Unbind(object oldValue)
        {
            IMenuVM vm = oldValue as IMenuVM;
            _menuVm = vm;
        }

        public List<MenuElement> MenuElements
        {
            // Returns the stored list of elements the handlers loop over.
            get { return menuElements; }
        }

        private void FacilityButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DeleteStudentButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog visual state is entered before the question is sent and is left in
            // DeleteCallback, whatever the answer.
            VisualStateController.GoToState(
                m_MenuView,
                "ShowDialog");

            #region show dialog

            string message;
            string header;

            // The wording says "Golfer" only when the selected item is a student; any other
            // selection, including none, is treated as a group.
            if (m_MenuView.ListView.SelectedItem is IStudentVM)
            {
                header = "Delete Golfer";
                message = "Are you sure you want to permanently delete this Golfer?";
            }
            else
            {
                header = "Delete Golfer group";
                message = "Are you sure you want to permanently delete this Golfer group?";
            }
            var callback = new Action<MessageBoxResult>(DeleteCallback);

            var confirmationDialog =
                    new NotificationMessageAction<MessageBoxResult>(string.Empty, callback);

            var openDialogMessage =
                new TelnoRenQuestionDialogMessage(
                    header, message, MessageBoxButton.YesNo,
                    confirmationDialog);
            // Whoever handles this message shows the question; the answer comes back through
            // DeleteCallback.
            Messenger.Default.Send(openDialogMessage);
            #endregion // show dialog
        }

        private void DeleteCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                // The selection is passed as IStudentGroupVM, so a selected item of another type
                // reaches Delete as null.
                if (m_MenuView.ListView.SelectedItem != null && _menuVm != null)
                {
                    _menuVm.Delete(m_MenuView.ListView.SelectedItem as IStudentGroupVM);
                }
                // Select first element after delete!
                if (m_MenuView.ListView.Items != null && m_MenuView.ListView.Items.Count > 0)
                {
                    m_MenuView.ListView.SelectedItem = m_MenuView.ListView.Items[0];
                    m_MenuView.ListView.ScrollIntoView(m_MenuView.ListView.Items[0]);
                }
                else
                {
                    if (lastLevel != 1)
                    {
                        FindAndPlayStoryboard("SlideFromThirdToSecondBase");
                    }
                    lastLevel = 1;
                }
            }
            // Runs for both Yes and No, so the dialog state set in DeleteStudentButton_Click is
            // always cleared.
            VisualStateController.GoToState(
                m_MenuView,
                "HideDialog");
        }

        private void selectCameras_ActiveChanged(MenuElement menuElement, bool active)
        {
            // Leaving the camera-selection panel switches the camera view off. It is switched on
            // again in tempStoryboard_Completed once a slide into that panel finishes.
            if (!active && _menuVm != null && _menuVm.CameraSettings != null)
            {
                _menuVm.CameraSettings.ViewActive = false;
            }
        }

        private void EditStudentButton_Click(object sender, RoutedEventArgs e)
        {
            VisualStateController.GoToState(
                m_MenuView,
                "ShowDialog");

            #region Show Dialog
            IStudentGroupVM selectedItem = m_MenuView.ListView.SelectedItem as IStudentGroupVM;
            if (selectedItem != null)
            {
                // ShowDialog blocks until the dialog closes, so HideDialog below only runs
                // afterwards. A group opens GroupDialog and a student opens StudentDialog; each
                // receives false and the selected item.
                if (!selectedItem.IsStudent)
                    using (var groupDialog = new GroupDialog(false, selectedItem)
                    {
                        Owner = Window.GetWindow(m_MenuView),
                        DataContext = ViewModelLocator.ViewModel.Analysis.Dialogs.Group,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    })
                    {
                        groupDialog.ShowDialog();
                    }
                else
                {
                    using (var studentDialog = new StudentDialog(false, selectedItem)
                    {
                        Owner = Window.GetWindow(m_MenuView),
                        DataContext = ViewModelLocator.ViewModel.Analysis.Dialogs.Student,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    })
                    {
                        studentDialog.ShowDialog();
                    }
                }
            }
            #endregion // Show Dialog

            VisualStateController.GoToState(
                m_MenuView,
                "HideDialog");
        }

        private void NewStudentButton_Click(object sender, RoutedEventArgs e)
        {

            using (var dialog = new CreateGolferGroupDialog
            {
                Owner = Window.GetWindow(m_MenuView),
                DataContext = ViewModelLocator.ViewModel.Analysis.Dialogs.Student,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            })
            {
                // Here the dialog state follows the dialog's own Loaded and Unloaded events rather
                // than being set around ShowDialog.
                dialog.Loaded +=
                    (dialogSender, dialogArgs) =>
                    VisualStateController.GoToState(
                        m_MenuView,
                        "ShowDialog");

                dialog.Unloaded +=
                    (dialogSender, dialogArgs) =>
                    VisualStateController.GoToState(
                        m_MenuView,
                        "HideDialog");

                dialog.ShowDialog();
            }
        }

        private void SlideToHome(string resource)
        {
            slideToHome = m_MenuView.FindResource(resource) as Storyboard;
            if (slideToHome != null)
            {
                slideToHome.Stop(m_MenuView);
                slideToHome.Completed += slideToHome_Completed;
                slideToHome.Begin(m_MenuView);
            }
        }

        /// <summary>
        /// Deactivates every active top-level element and marks the first panel as showing.
        /// </summary>
        private void slideToHome_Completed(object sender, EventArgs e)
        {
            foreach (MenuElement menuElement in menuElements)
            {
                if (menuElement.Active)
                {
                    menuElement.Active = false;
                }
            }

            lastLevel = 0;
        }

		private void HandleAboutButtonChecked(Object sender, RoutedEventArgs e)
		{
            if (_menuVm != null)
            {
                _menuVm.ShowAboutScreen();
            }
		}

		private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tempTextBox1 = sender as TextBox;

			// Clearing the search returns from the third panel to the second and drops the
			// selection. lastLevel becomes 1 even if it was 0.
			if (tempTextBox1.Text.Length == 0)
			{
				if (lastLevel > 1)
				{
					m_MenuView.ListView.SelectedIndex = -1;
					FindAndPlayStoryboard("SlideFromThirdToSecondBase");
				}

				lastLevel = 1;
				return;
			}

			// A search that leaves the list empty also closes the third panel, since there is no
			// golfer to show.
			if (m_MenuView.ListView.Items.Count <= 0)
			{
				if (lastLevel != 1)
				{
					FindAndPlayStoryboard("SlideFromThirdToSecondBase");
				}
				lastLevel = 1;
			}
		}

		private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Events that only remove items, such as setting SelectedIndex to -1, are ignored, so
			// deselecting never opens a panel.
			if (e.AddedItems == null || e.AddedItems.Count <= 0) return;

			FrameworkElement searchGrid = m_MenuView.SearchGrid;

			if (searchGrid != null)
			{
				var element = searchGrid.Tag as MenuElement;

				if (element != null)
				{
					// Slides only when coming from the second panel; at level 2 a new selection
					// just updates the header and activation.
					if (lastLevel == 1)
					{
						FindAndPlayStoryboard("SlideToThirdBase");
					}

					lastLevel = 2;

					lastActiveMenuElement = element;
					m_MenuView.Header3Label.Content = element.Header;
					element.Active = true;
				}
			}
		}


		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
            if (_menuVm != null)
                _menuVm.RequestExitApplication(this);
		}

		private void element_ActiveChanged(MenuElement menuElement, bool active)
		{
			foreach (MenuElement item in menuElements)
			{
				if (active && menuElement != item)
				{
					item.Active = false;
				}
			}
		}

		private void MenuButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton button = sender as ToggleButton;

			if (button != null)
			{
				// Only elements with children open a panel. Other buttons, and buttons whose Tag
				// holds no MenuElement, skip straight to the selection reset at the end.
				var element = button.Tag as MenuElement;
				if (element != null && element.Children.Count > 0)
				{
					lastActiveMenuElement = element;
					if (button.IsChecked.Value)
					{
						// At the same level as the panel showing, the menu slides forward one
						// panel directly. Otherwise a slide back plays first and
						// storyboard_Completed finishes the move. For example, at lastLevel 2
						// pressing a level-0 button plays third-to-first and sets lastLevel to 1;
						// on completion the level-1, Level-0 case slides to the second panel with
						// the new header.
						if (lastLevel == element.Level)
						{
							switch (element.Level)
							{
								case 0:
									FindAndPlayStoryboard("SlideToSecondBase");
									m_MenuView.Header2Label.Content = element.Header;
									break;
								case 1:
									FindAndPlayStoryboard("SlideToThirdBase");
									m_MenuView.Header3Label.Content = element.Header;
									// The flag defers enabling the camera view until
									// SlideToThirdBase completes.
									if (element == _selectCameras)
									{
										_isCameraLoaded = true;
									}
									break;
							}
							element.Active = true;
						}
						else
						{
							PlayStoryboardWithEvent();
						}
						// Set now, before any slide back completes, because storyboard_Completed
						// reads the new level to choose the forward slide.
						lastLevel = element.Level + 1;
					}
					else
					{
						// Unchecking slides back to the element's own level. For example,
						// unchecking a level-0 button at lastLevel 2 plays third-to-first, and the
						// completion handler then deactivates the element.
						if (lastLevel >= element.Level)
						{
							switch (element.Level)
							{
								case 1:
									PlayStoryboardAndSetActive("SlideFromThirdToSecondBase");
									break;
								case 0:
									if (lastLevel == 2)
									{
										PlayStoryboardAndSetActive("SlideFromThirdToFirstBase");
									}
									else
									{
										PlayStoryboardAndSetActive("SlideFromSecondToFirstBase");
									}
									break;
							}
						}
						lastLevel = element.Level;
					}
				}
			}
			// Clears the golfer selection whenever the third panel is not the one showing.
			if (lastLevel != 2)
			{
				m_MenuView.ListView.SelectedIndex = -1;
			}
		}

        public void ExplicitLoad()
        {
            // A second load without an unload only logs, leaving the menu where it is.
            if (!_loaded)
            {
                m_MenuView.AboutButton.IsChecked = false;
                var animation = m_MenuView.FindResource("SlideToStart") as Storyboard;

                if (animation != null)
                {
                    animation.Begin(m_MenuView);
                }

                lastLevel = 0;
                _loaded = true;
            }
            else
            {
                Log.Present.Debug("MenuVIController.ExplicitLoad() skipped! Bug?");
            }
        }

        private void Workspace_WorkSessionStarted()
        {
            m_MenuView.SearchTextBox.Text = "";
        }

        public void ExplicitUnload()
        {
            if (_loaded)
            {
                Log.Present.Debug("MenuVIController.ExplicitUnload()");
                foreach (MenuElement menuElement in menuElements)
                {
                    menuElement.Active = false;
                }
                // Plays the same start slide as ExplicitLoad, after all top-level elements have
                // been deactivated.
                var storyboardLite = m_MenuView.FindResource("SlideToStart") as Storyboard;
                if (storyboardLite != null)
                {
                    storyboardLite.Begin(m_MenuView);
                }

                lastLevel = 0;
            }
            else
            {
                Log.Present.Debug("MenuVIController.ExplicitUnload() skipped! Bug?");
            }
            // Cleared in both branches, so the next ExplicitLoad always runs.
            _loaded = false;
        }

        private void PlayStoryboardWithEvent()
        {
            // Chooses the slide back from the panel showing (lastLevel, still the old value here)
            // to the panel of the newly pressed element. Combinations not listed play nothing, so
            // storyboard_Completed does not run and the forward slide does not happen.
            if (lastLevel == 2 && lastActiveMenuElement.Level == 0 && storyboardSlideFromThirdToFirstBase != null)
            {
                storyboardSlideFromThirdToFirstBase.Begin(m_MenuView);
            }
            else
            {
                if (lastLevel == 2 && lastActiveMenuElement.Level == 1 && storyboardSlideFromThirdToSecondBase != null)
                {
                    storyboardSlideFromThirdToSecondBase.Begin(m_MenuView);
                }
                else
                {
                    if (lastLevel == 1 && lastActiveMenuElement.Level == 0 && storyboardSlideFromSecondToFirstBase != null)
                    {
                        storyboardSlideFromSecondToFirstBase.Begin(m_MenuView);
                    }
                }
            }
        }

        private void PlayStoryboardAndSetActive(string resource)
        {
            // Kept in the field so the completion handler can detach itself from the same
            // storyboard.
            storyboardLite = m_MenuView.FindResource(resource) as Storyboard;
            if (storyboardLite != null)
            {
                storyboardLite.Completed += storyboardLite_Completed;
                storyboardLite.Begin(m_MenuView);
            }
        }

        private void FindAndPlayStoryboard(string resource)
        {
            Storyboard tempStoryboard = m_MenuView.FindResource(resource) as Storyboard;
            if (tempStoryboard != null)
            {
                tempStoryboard.Completed += tempStoryboard_Completed;
                tempStoryboard.Begin(m_MenuView);
            }
        }

        private void tempStoryboard_Completed(object sender, EventArgs e)
        {
            // Only a forward slide into the camera panel sets the flag, so other completions leave
            // the camera view alone.
            if (_isCameraLoaded)
            {
                _menuVm.CameraSettings.ViewActive = true;
                _isCameraLoaded = false;
            }
        }

        private void storyboardLite_Completed(object sender, EventArgs e)
        {
            // Runs after a slide back caused by unchecking: the element is deactivated only once
            // its panel is off screen, and then the handler detaches.
            lastActiveMenuElement.Active = false;
            storyboardLite.Completed -= storyboardLite_Completed;
        }

        private void storyboard_Completed(object sender, EventArgs e)
        {
            // Second half of a cross-branch move: the new element is activated, then lastLevel
            // (already the target level) and the element's Level pick the forward slide. A level-0
            // element ends on the second panel; a level-1 element at lastLevel 2 ends on the
            // third.
            lastActiveMenuElement.Active = true;
            if ((lastLevel == 2 && lastActiveMenuElement.Level == 0) || (lastLevel == 1 && lastActiveMenuElement.Level == 0))
            {
                m_MenuView.Header2Label.Content = lastActiveMenuElement.Header;
                FindAndPlayStoryboard("SlideToSecondBase");
            }
            else
            {
                if (lastLevel == 2 && lastActiveMenuElement.Level == 1)
                {
                    m_MenuView.Header3Label.Content = lastActiveMenuElement.Header;
                    FindAndPlayStoryboard("SlideToThirdBase");

                    if (lastActiveMenuElement == _selectCameras)
                    {
                        _isCameraLoaded = true;
                    }
                }
            }
        }
    }
}
