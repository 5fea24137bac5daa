/*
 * Shows the About window. After the window has loaded, WpfHyperlinkFixer wires its hyperlinks to
 * Hyperlink_OnClick, which opens each clicked link's absolute URI through ProcessExtensions.Start
 * with an empty argument string.
 */
using System.Windows;
using System.Windows.Documents;
using MotionCatalyst.Present.Utilities;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities.Processes;

namespace MotionCatalyst.Present.Dialogs 
{
    /// <summary>
    /// Modal presentation of the software version
    /// and copyright.
    /// </summary>
    public sealed partial class AboutScreen : CustomWindow, IBindWindow<IHelpVM>
    {

        public AboutScreen()
        {
            InitializeComponent();

            Loaded += AboutScreen_Loaded;
        }

        private void AboutScreen_Loaded(object sender, RoutedEventArgs e)
        {
            WpfHyperlinkFixer.AttachClickHandlersToLinks(this, Hyperlink_OnClick);
        }

        /// <summary>
        /// Nothing is subscribed here, so Unbind has nothing to undo, and the view model is not
        /// used.
        /// </summary>
        public void Bind(IHelpVM viewModel)
        {
        }

        public void Unbind(IHelpVM viewModel)
        {
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Clicks from any other sender are ignored.
            if (sender is Hyperlink hyperlink)
                ProcessExtensions.Start(hyperlink.NavigateUri.AbsoluteUri, "");
        }
    }
}
