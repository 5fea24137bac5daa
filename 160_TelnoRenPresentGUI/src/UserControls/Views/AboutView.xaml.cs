/*
 * Closes the About screen on any key press or mouse press by calling ExitAboutScreen on the data
 * context. When the data context is null or is not an IAboutVM, nothing happens.
 */
using System.Windows;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using Key = System.Windows.Input.Key;
using UserControl = System.Windows.Controls.UserControl;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView
    {
        public AboutView()
        {
            InitializeComponent();
            // The mouse handler and focus wait for Loaded, so they apply only once the view is in
            // the visual tree.
            Loaded += AboutViewLoaded;
        }

        void AboutViewLoaded(object sender, RoutedEventArgs e)
        {
            // Uses the tunnelling preview event, so a press on any child element reaches this
            // handler before the child can handle it.
            PreviewMouseDown += AboutViewPreviewMouseDown;
            // Gives the view keyboard focus so that key presses are delivered to it and OnKeyDown
            // runs.
            FocusBox.Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (DataContext != null)
            {
                var aboutVM = DataContext as IAboutVM;
                if (aboutVM != null)
                {
                    aboutVM.ExitAboutScreen();
                }
            }

            // Marked handled even when there is no view model, so the key does not travel on to
            // parent elements.
            e.Handled = true;

            base.OnKeyDown(e);
        }

        void AboutViewPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null)
            {
                var aboutVM = DataContext as IAboutVM;
                if (aboutVM != null)
                {
                    aboutVM.ExitAboutScreen();
                }
            }
        }

        /// <summary>
        /// Calls ExitAboutScreen the same way as OnKeyDown but leaves the event unhandled.
        /// </summary>
        private void LayoutRootKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext != null)
            {
                var aboutVM = DataContext as IAboutVM;
                if (aboutVM != null)
                {
                    aboutVM.ExitAboutScreen();
                }
            }
        }
    }
}
