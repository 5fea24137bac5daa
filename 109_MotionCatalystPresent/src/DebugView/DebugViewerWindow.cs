/*
 * Opens the folder and file pickers that the view model asks for. Bind hooks two view-model
 * events, and Unbind detaches the same ones. Each handler shows a modal picker on the UI thread
 * and writes the outcome into the event args for the raiser to read. Closing the window runs the
 * view model's closing command if it can execute.
 */
using System.ComponentModel;
using System.IO;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using Ookii.Dialogs.Wpf;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using CommonDialog = Microsoft.Win32.CommonDialog;
using FileDialog = Microsoft.Win32.FileDialog;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for DebugViewerWindow.xaml
/// </summary>
public sealed partial class DebugViewerWindow : CustomWindow, IBindWindow<IDebugViewerVM>
{
    public DebugViewerWindow()
    {
        InitializeComponent();
    }

    public void Bind(IDebugViewerVM vm)
    {
        // Subscribing twice without an Unbind in between would run each handler, and so each
        // dialog, twice per request.
        vm.FakeHardwareSettings.LoadFileDialogEvent += HandleOpenNewFileBrowserDialogs;
        vm.LaunchMonitor.BrowseDirectoryDialogEvent += HandleBrowseDirectoryDialog;
    }

    public void Unbind(IDebugViewerVM vm)
    {
        vm.FakeHardwareSettings.LoadFileDialogEvent -= HandleOpenNewFileBrowserDialogs;
        vm.LaunchMonitor.BrowseDirectoryDialogEvent -= HandleBrowseDirectoryDialog;
    }

    /// <summary>
    /// Runs the view model's WindowClosingCommand as the window closes (the X button; the
    /// Ctrl+Shift+D toggle only hides it).
    /// </summary>
    private void OnClosing(object? sender, CancelEventArgs e)
    {
        if (DataContext is IDebugViewerVM vm && vm.WindowClosingCommand.CanExecute(null))
            vm.WindowClosingCommand.Execute(null);
    }

    private void HandleBrowseDirectoryDialog(object? sender, OpenBrowseDirectoryDialogEventArgs? args)
    {
        // With null args there is nowhere to store a result, so the request is ignored.
        if (args == null) return;
        // Invoke blocks until the dialog closes, so Result is set before the event raiser
        // continues.
        Dispatcher.Invoke(() =>
        {
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog
            {
                ShowNewFolderButton = true,
                Description = "Select KIT recording directory"
            };

            bool? result = dialog.ShowDialog();
            // Cancel, an empty path or a path that no longer exists all yield a null directory.
            DirectoryInfo? chosenDirectory = result is true && dialog.SelectedPath != null && Directory.Exists(dialog.SelectedPath)
                ? new DirectoryInfo(dialog.SelectedPath)
                : null;

            args.Result = new BrowseDirectoryResult(chosenDirectory);
        });
    }

    private void HandleOpenNewFileBrowserDialogs(object? sender, OpenFileBrowserDialogEventArgs? e)
    {
        if (e == null) return;
        Dispatcher.Invoke(() =>
        {
            VistaOpenFileDialog dialog = new VistaOpenFileDialog()
            {
                Filter = ProductGlobals.ImportDialogFilter,
                FilterIndex = 1,
                RestoreDirectory = true,
                Title = "Import recordings",
                Multiselect = true
            };
            bool? result = dialog.ShowDialog();

            // A null dialog result counts as failure, and File is then set to null.
            e.Result.Success = result ?? false;
            e.Result.File = e.Result.Success ? new FileInfo(dialog.FileName) : null;
        });
    }
}
