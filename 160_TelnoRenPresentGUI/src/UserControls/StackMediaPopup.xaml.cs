/*
 * Shows media in a popup whose playback follows the bindable ShouldPlayMedia flag: setting it true
 * calls Play, and setting it false calls Stop. Once the control has loaded outside the designer, a
 * MediaEnded handler rewinds and restarts the player, so playback loops until the flag turns
 * false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class StackMediaPopup : UserControl
    {
        public StackMediaPopup()
        {
            InitializeComponent();
            Loaded += StackMediaPopup_Loaded;
        }

        /// <summary>
        /// The default is false, and the change callback runs only when the value actually changes,
        /// so nothing plays until the flag first becomes true.
        /// </summary>
        public static readonly DependencyProperty ShouldPlayMediaProperty =
DependencyProperty.Register(
    "ShouldPlayMedia",
    typeof (bool),
    typeof (StackMediaPopup),
    new PropertyMetadata(false, ValidateChangedCallback));

        public bool ShouldPlayMedia
        {
            get { return (bool) GetValue(ShouldPlayMediaProperty); }
            set { SetValue(ShouldPlayMediaProperty, value); }
        }

        private void StackMediaPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the registered default of the design-mode property; the looping handler is
            // attached only when that default is false.
            bool designMode = (bool)DependencyPropertyDescriptor
                                          .FromProperty(DesignerProperties.IsInDesignModeProperty,
                                                                        typeof(DependencyObject))
                                          .Metadata.DefaultValue;
            if (!designMode)
            {
                MediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
            }
        }

        private void MediaPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Position = new TimeSpan(0);
            MediaPlayer.Play();
        }

        /// <summary>
        /// This callback can run before Loaded, so media may start playing before the looping
        /// handler is attached.
        /// </summary>
        private static void ValidateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (StackMediaPopup) d;
            if (me != null)
            {
                if ((bool) e.NewValue)
                {
                    me.MediaPlayer.Play();
                }
                else
                {
                    me.MediaPlayer.Stop();
                }
            }
        }
    }
}
