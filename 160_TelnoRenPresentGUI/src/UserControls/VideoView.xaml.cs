/*
 * Code-behind for a video view. It turns bool properties into named visual states, keeps a
 * club-switch toggle button in step with its popup, and defines two button subclasses whose clicks
 * run their command without changing their own checked state. Each bool setter returns early when
 * the value is unchanged, so GoToState runs only on a real change. The view angle is a dependency
 * property defaulting to ViewAnglesEnum.Two, so it can be bound or styled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.ViewModel.Interfaces;
using System.Windows.Controls.Primitives;
using TelnoRen;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for Video.xaml
    /// </summary>
    public partial class VideoView : UserControl
    {
        private IVideoViewVM _vm;

        #region Constructor

        public VideoView()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties

        #region CurrentViewAngles
        /// <summary>
        /// Dependency Property for the current view angles
        /// </summary>
        public static readonly DependencyProperty CurrentViewProperty = DependencyProperty.Register("CurrentViewAngles", typeof(ViewAnglesEnum), typeof(VideoView),
               new PropertyMetadata(ViewAnglesEnum.Two));
        public ViewAnglesEnum CurrentViewAngles
        {
            get { return (ViewAnglesEnum)GetValue(CurrentViewProperty); }
            set { SetValue(CurrentViewProperty, value); }
        }
        #endregion

        #region Sync Slider Visible

        bool _syncSliderVisible;

        public bool SyncSliderVisible
        {
            get { return _syncSliderVisible; }
            set
            {
                // The backing fields start false, so assigning false before any true leaves the
                // visual state untouched. Transitions are animated because the last GoToState
                // argument is true.
                if (_syncSliderVisible == value) return;
                _syncSliderVisible = value;
                VisualStateManager.GoToState(this, _syncSliderVisible ? "ShowSyncTool" : "HideSyncTool", true);
            }
        }
        #endregion

        #region ShowBookmarkDescription

        bool _showBookmarkDescription;

        public bool ShowBookmarkDescription
        {
            get { return _showBookmarkDescription; }
            set
            {
                if (_showBookmarkDescription == value) return;
                _showBookmarkDescription = value;
                VisualStateManager.GoToState(this, _showBookmarkDescription ? "ShowBookmarkLabel" : "HideBookmarkLabel", true);
            }
        }
        #endregion

        #region FadeoutBookmark

        bool _fadeoutBookmark;

        public bool FadeoutBookmark
        {
            get { return _fadeoutBookmark; }
            set
            {
                if (_fadeoutBookmark == value) return;
                _fadeoutBookmark = value;
                VisualStateManager.GoToState(this, _fadeoutBookmark ? "FadeOut" : "FadeIn", true);
            }
        }
        #endregion

        #region ActiveBookmarkName

        public string ActiveBookmarkName
        {
            // Write-only, with no change check: it just replaces the content of the
            // BookmarkIdentifier label.
            set
            {
                BookmarkIdentifier.Content = value;
            }
        }
        #endregion

        #endregion

        #region CoerceValue
        /// <summary>
        /// Always returns true 
        /// </summary>
        /// <param name="value"></param>
        /// <returns>True in all cases</returns>
        private static bool SetMode(object value)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Closing the popup, however that happens, unchecks the button, so the next click checks
        /// it again and reopens the popup instead of needing two clicks. The uncheck then runs
        /// SwitchClubButtonUnchecked, which sets IsOpen to false again with no further effect.
        /// </summary>
        private void SwitchClubPopupClosed(object sender, System.EventArgs e)
        {
            SwitchClubButton.IsChecked = false;
        }

        private void SwitchClubButtonChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            SwitchClubPopup.IsOpen = true;
        }

        private void SwitchClubButtonUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            SwitchClubPopup.IsOpen = false;
        }
    }
    
    public class OneWayToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Replaces ToggleButton's click handling without calling the base. A click raises Click
        /// and runs Command if CanExecute allows it, but never toggles IsChecked, so the checked
        /// state follows only bindings or code.
        /// </summary>
        protected override void OnClick()
        {
            RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, this));

            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    public class OneWayRadioButton : RadioButton
    {
        /// <summary>
        /// Same pattern for a radio button: clicking fires Click and the command but does not check
        /// the button, so selection stays with whatever sets IsChecked.
        /// </summary>
        protected override void OnClick()
        {
            RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, this));

            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
