/*
 * Wraps a media element named Video and a toggle named PlayButton in a user control.
 * OpenMediaElement sets the source and switches the element to manual control. After that,
 * playback follows the button's state: checking pauses and unchecking plays. Two slider-thumb
 * handlers keep a flag that is false while the thumb is being dragged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using TelnoRen.Present.GUI.CustomControls;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for MediaElementControl.xaml
    /// </summary>
    public partial class MediaElementControl : UserControl
    {
        public MediaElementControl()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent, because Video and PlayButton only
            // exist once the markup is loaded.
            Video.MediaOpened += new RoutedEventHandler(Video_MediaOpened);
            
            PlayButton.Checked += new RoutedEventHandler(PlayButton_Checked);
            PlayButton.Unchecked += new RoutedEventHandler(PlayButton_Unchecked);
        }
        Thumb sliderThumb;
        /// <summary>
        /// Starts true. It is cleared when the left button goes down on the thumb and set again
        /// when the drag completes, so it is false for the length of a drag.
        /// </summary>
        private bool _enableSliderAutoUpdate = true;
        private void PlayButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // The unchecked state means playing, so the button reads as checked while the video is
            // paused.
            Video.Play();
        }

        private void PlayButton_Checked(object sender, RoutedEventArgs e)
        {
            Video.Pause();
        }

        void Video_MediaOpened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// This method is called frequently by the Media Player.
        /// So it is important that this method executes quickly.
        /// </summary>
        void MediaTimeChanged(object sender, EventArgs e)
        {
        }
        public void OpenMediaElement(Uri source)
        {
            Video.Source = source;
            // Manual mode stops the element from playing by itself, and Play and Pause work only
            // in this mode.
            Video.LoadedBehavior = MediaState.Manual;
        }

        private void Timeline_CurrentStateInvalidated(object sender, EventArgs e)
        {
        }
        #region slider
        private void sliderThumb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _enableSliderAutoUpdate = false;
        }
        private void sliderThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _enableSliderAutoUpdate = true;
        }

        #endregion

    }
}
