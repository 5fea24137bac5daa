/*
 * Code-behind for a license details view that handles two user actions. Clicking a hyperlink
 * passes its absolute URI to ProcessExtensions.Start instead of letting WPF navigate. Clicking the
 * reference id label copies the id from the view model to the clipboard on the UI thread. It then
 * shows a confirmation tooltip for 1.5 seconds and restores the old one. Any exception raised
 * during the copy is ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using TelnoRen.Licensing.Core;
using TelnoRen.Utilities.Processes;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using System.Windows.Threading;

namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class LicenseInfoControl : UserControl
    {
        public LicenseInfoControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessExtensions.Start(e.Uri.AbsoluteUri);
            // Marking the event handled stops it from routing further, so no other handler acts on
            // the same link.
            e.Handled = true;
        }

        private void LicenseReferenceIdLabel_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If there is no license view model or it has no reference id, the click does nothing.
            if (DataContext is not ILicenseDialogInfoScreenVM vm ||
                string.IsNullOrEmpty(vm.LicenseReferenceId))
                return;

            // Clipboard access can throw, for example while another process holds the clipboard,
            // so failures are ignored.
            try
            {
                ThreadingDiscipline.Instance.MainUiThreadInvoke(() =>
                {
                    // Copy the reference id that the user can see and enter it in an email if needed
                    Clipboard.SetText(vm.LicenseReferenceId);

                    if (sender is not TextBlock textBlock)
                        return;
                    
                    // The closure captures the original tooltip, so the timer tick can put it
                    // back.
                    var originalToolTip = textBlock.ToolTip;
                    textBlock.ToolTip = "Copied to clipboard!";

                    // Reset the tooltip after 1.5 seconds
                    var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
                    timer.Tick += (_, _) =>
                    {
                        textBlock.ToolTip = originalToolTip;
                        // The timer is stopped on its first tick, so the tooltip is restored only
                        // once.
                        timer.Stop();
                    };
                    timer.Start();
                });
            }
            catch (Exception)
            {
                // We tried our best
            }
        }
    }
}
