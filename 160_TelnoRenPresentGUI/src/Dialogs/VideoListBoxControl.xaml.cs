/*
 * Hosts a list box of sessions, exposes the session list as a bindable Sessions dependency
 * property, and writes debug log entries when that property changes or when the user selects a
 * list entry.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class VideoListBoxControl : UserControl
    {
        public VideoListBoxControl()
        {
            InitializeComponent();
            // SelectionChanged is hooked in the Loaded handler rather than here, so no selection
            // is logged before the control has loaded.
            Loaded += VideoListBoxControlLoaded;
        }

        public System.Collections.Generic.IList<ISession> Sessions
        {
            get { return (System.Collections.Generic.IList<ISession>)GetValue(SessionsProperty); }
            set { SetValue(SessionsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Sessions.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SessionsProperty =
            DependencyProperty.Register("Sessions", typeof(System.Collections.Generic.IList<ISession>), typeof(VideoListBoxControl),
                                        new FrameworkPropertyMetadata(new PropertyChangedCallback(StudentsChanged)));

        private void VideoListBoxControlLoaded(object sender, RoutedEventArgs e)
        {
            VideoListBox.SelectionChanged += VideoListBox_SelectionChanged;
        }

        void VideoListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is logged, and it must be an ISession or the cast
            // throws; a change that only deselects items adds nothing and logs nothing.
            if (e.AddedItems.Count > 0)
            {
                Log.Present.Debug("List selection changed. Student fullname: " + ((ISession)e.AddedItems[0]).Student.FullName);
            }
        }

        /// <summary>
        /// Runs for every change of Sessions through the metadata callback; a null new value logs
        /// the fixed "Sessions == 0" text instead of a name.
        /// </summary>
        private static void StudentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var session = e.NewValue as ISession;
                if (session != null) 
                    Log.Present.Debug(session.Student.FullName);
            }
            else
                Log.Present.Debug("Sessions == 0");
        }
    }
}
