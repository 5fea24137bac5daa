using Ookii.Dialogs.Wpf;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsDebugUserControl : UserControl
{
	#region Methods

	public CameraSettingsDebugUserControl()
	{
		// Must run first so named elements exist before any handler touches them.
		InitializeComponent();

		// Subscribe to DataContextChanged to wire up the event
		this.DataContextChanged += OnDataContextChanged;

		// Cleanup on unload
		this.Unloaded += OnUnloaded;

		// Re-attach when loaded again after an unload
		this.Loaded += OnLoaded;
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		// Unsubscribe from old DataContext
		if (e.OldValue is ICameraSettingsEntryDebugVM oldVM)
		{
			// Detaching from the old view model keeps it from holding this control alive and from
			// opening dialogs for a panel no longer shown.
			oldVM.SelectFolderRequested -= HandleSelectFolderRequested;
		}

		// Subscribe to new DataContext
		if (e.NewValue is ICameraSettingsEntryDebugVM newVM)
		{
			// The view model raises this event and reads SelectedPath back from the args once the
			// handler returns, so the dialog is shown from here rather than from the view model.
			newVM.SelectFolderRequested += HandleSelectFolderRequested;
		}
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		if (this.DataContext is ICameraSettingsEntryDebugVM vm)
		{
			// Remove first so the handler is never attached twice.
			vm.SelectFolderRequested -= HandleSelectFolderRequested;
			vm.SelectFolderRequested += HandleSelectFolderRequested;
		}
	}

	private void OnUnloaded(object sender, RoutedEventArgs e)
	{
		// Cleanup when control is unloaded
		if (this.DataContext is ICameraSettingsEntryDebugVM vm)
		{
			// Unloaded does not change DataContext, so without this the view model keeps a
			// reference to the control.
			vm.SelectFolderRequested -= HandleSelectFolderRequested;
		}
	}

	private void HandleSelectFolderRequested(object sender, SelectFolderEventArgs e)
	{
		var dialog = new VistaFolderBrowserDialog
		{
			Description = e.Description,
			ShowNewFolderButton = true,
			SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
		};

		// Passing the owning window makes the dialog modal to it; GetWindow returns null when the
		// control is not in a window.
		var result = dialog.ShowDialog(Window.GetWindow(this));

		// On cancel or an empty choice SelectedPath on the args is left untouched, so the
		// requester keeps whatever it set.
		if (result == true && !string.IsNullOrEmpty(dialog.SelectedPath))
		{
			e.SelectedPath = dialog.SelectedPath;
		}
	}

	#endregion
}
