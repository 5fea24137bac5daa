/*
 * Code-behind for a general settings view that opens clicked hyperlinks through
 * ProcessExtensions.Start and copies the view model's license reference id to the clipboard when
 * its label is clicked. After copying, the label's tooltip briefly changes to a confirmation and
 * is then restored by a timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using TelnoRen.Utilities.Processes;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.Settings;
using System.Windows.Threading;

namespace MotionCatalyst.Present.UserControls.Settings;

public sealed partial class GeneralControl
{
    public GeneralControl()
    {
        InitializeComponent();
    }

    void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // The absolute URI is passed with an empty second argument, and marking the event handled
        // stops it routing further.
        ProcessExtensions.Start(e.Uri.AbsoluteUri, "");
        e.Handled = true;
    }

    void LicenseReferenceIdLabel_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs a)
    {
        var d = DataContext;
        var vm = d as IGeneralSettingsVM;
        // Nothing is copied when the DataContext is not an IGeneralSettingsVM or the id is null or
        // empty.
        if (vm is null || string.IsNullOrEmpty(vm.LicenseReferenceId))
        {
            return;
        }
        
        try
        {
            // The clipboard and tooltip work runs on the main UI thread, and any exception thrown
            // here is caught and ignored.
            ThreadingDiscipline.Instance.MainUiThreadInvoke(() =>
            {
                Clipboard.SetText(vm.LicenseReferenceId);

                // Show a tooltip confirmation
                var block = sender as TextBlock;
                if (block is null)
                {
                    return;
                }
                
                // The current tooltip is kept so the timer can put it back.
                var originalToolTip = block.ToolTip;
                block.ToolTip = "Copied to clipboard!";
                
                // Reset tooltip after 1.5 seconds
                var timer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(1.5)
                };
                
                // The timer stops itself on its first tick, so the tooltip is restored once, 1.5
                // seconds after the click.
                timer.Tick += (_, _) =>
                {
                    block.ToolTip = originalToolTip;
                    timer.Stop();
                };
                timer.Start();                
            });
        }
        catch (Exception)
        {
        }
    }
}
