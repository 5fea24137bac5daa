/*
 * Connects an auto import/export settings view model's requests to WPF dialogs. The view model
 * raises events asking for a folder choice, the operation history or an import confirmation, and
 * the handlers answer by writing results back into the event args. Subscription follows
 * DataContext and load state, and one field records the view model currently hooked so handlers
 * are attached to at most one instance and detached on unload.
 */
namespace MotionCatalyst.Present.UserControls.Settings;

using Microsoft.Win32;

using MotionCatalyst.Present.Dialogs;

using Ookii.Dialogs.Wpf;

using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Auto Import/Export settings panel
/// </summary>
public sealed partial class AutoExportControl
{
    /// <summary>
    /// View model whose events are currently hooked, or null when none is. UnsubscribeFromVm
    /// detaches from this instance rather than from DataContext, so it still works after
    /// DataContext has already changed.
    /// </summary>
    private IAutoExportSettingsVM? _subscribedVm;

    public AutoExportControl()
    {
        this.InitializeComponent();

        this.DataContextChanged += OnDataContextChanged;
        // WPF can unload and reload the same control, for example on a tab switch, without
        // DataContext changing, so Loaded re-subscribes what Unloaded removed.
        this.Loaded += OnLoaded;
        this.Unloaded += OnUnloaded;
    }

    #region Lifecycle and Subscriptions

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.SubscribeToVm(this.DataContext as IAutoExportSettingsVM);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        this.UnsubscribeFromVm();
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The old view model is detached first so its requests stop reaching this control. If the
        // new value is not an IAutoExportSettingsVM, the control stays unsubscribed.
        this.UnsubscribeFromVm();
        this.SubscribeToVm(e.NewValue as IAutoExportSettingsVM);
    }

    private void SubscribeToVm(IAutoExportSettingsVM? vm)
    {
        // Makes a repeated call for the same instance a no-op, such as Loaded after
        // DataContextChanged. Without it the handlers would be added twice and each dialog would
        // open twice.
        if (vm == null || this._subscribedVm == vm) return;

        this._subscribedVm = vm;
        vm.SelectFolderRequested += this.OnSelectFolderRequested;
        vm.ViewHistoryRequested += this.OnViewHistoryRequested;
        vm.ConfirmImportExistingRequested += this.OnConfirmImportExistingRequested;
    }

    private void UnsubscribeFromVm()
    {
        if (this._subscribedVm != null)
        {
            this._subscribedVm.SelectFolderRequested -= this.OnSelectFolderRequested;
            this._subscribedVm.ViewHistoryRequested -= this.OnViewHistoryRequested;
            this._subscribedVm.ConfirmImportExistingRequested -= this.OnConfirmImportExistingRequested;
            this._subscribedVm = null;
        }
    }
    #endregion

    /// <summary>
    /// Handles the Select Folder command by showing a folder browser dialog
    /// </summary>
    private void OnSelectFolderRequested(object? sender, SelectFolderEventArgs e)
    {
        VistaFolderBrowserDialog folderDialog = new()
        {
            Description = e.Description,
            ShowNewFolderButton = true,
            UseDescriptionForTitle = true
        };

        // Opens the browser at the path the view model passed in. When that path is null or empty,
        // the dialog keeps its default start location.
        if (!string.IsNullOrEmpty(e.SelectedPath))
        {
            folderDialog.SelectedPath = e.SelectedPath;
        }

        // ShowDialog returns bool?, and GetValueOrDefault treats null as false. The path is
        // written back only on OK; on cancel the args keep the incoming path, so the view model
        // reads its original value.
        if (folderDialog.ShowDialog(Window.GetWindow(this)).GetValueOrDefault())
        {
            e.SelectedPath = folderDialog.SelectedPath;
        }
    }

    /// <summary>
    /// Shows the Operation History dialog
    /// </summary>
    private void OnViewHistoryRequested(object? sender, EventArgs e)
    {
        // The history window shares this control's DataContext, so it binds to the same settings
        // view model. ShowDialog blocks until it closes.
        var historyWindow = new OperationHistoryWindow
        {
            DataContext = this.DataContext,
            Owner = Window.GetWindow(this)
        };
        historyWindow.ShowDialog();
    }

    /// <summary>
    /// Handles the Configure button for raw data export settings.
    /// Opens the RawDataExportConfigWindow as a modal dialog.
    /// </summary>
    private void ConfigureRawDataExportButton_Click(object sender, RoutedEventArgs e)
    {
        // The config window is given the same DataContext, so any edits it makes land on this
        // settings view model.
        var configWindow = new RawDataExportConfigWindow
        {
            DataContext = this.DataContext,
            Owner = Window.GetWindow(this)
        };
        configWindow.ShowDialog();
    }

    /// <summary>
    /// Shows a Yes/No dialog asking the user to confirm importing existing recordings.
    /// Sets the Confirmed flag on the event args so the VM knows the user's answer.
    /// </summary>
    private void OnConfirmImportExistingRequested(object? sender, ConfirmImportExistingEventArgs e)
    {
        // A FileCount of 1 gets the singular wording, and any other count, including 0, gets the
        // plural; for example, 3 gives "Found 3 recordings…".
        string message = e.FileCount == 1
            ? "Found 1 recording in the selected folder.\n\nDo you want to import it now?"
            : $"Found {e.FileCount} recordings in the selected folder.\n\nDo you want to import them now?";

        Window? owner = Window.GetWindow(this);
        // When the control has no host window, no box is shown and Confirmed keeps whatever value
        // the view model gave it.
        if (owner == null) return;

        MessageBoxResult result = MessageBox.Show(
            owner,
            message,
            "Import Existing Recordings",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        // Only Yes sets true; No, or closing the box, sets false.
        e.Confirmed = (result == MessageBoxResult.Yes);
    }
}
