using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Command;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Layout;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
/// Keeps up to ten named screen layouts in sync between the favorites model and a bindable list,
/// and persists the chosen layout ID through the model.
/// </summary>
public sealed class LayoutFavoritesVM : ReactiveUI.ReactiveObject, ILayoutFavoritesVM
{
    private readonly CompositeDisposable _disposables = [];
    private readonly ILayoutFavoritesModel _layoutFavoritesModel;
    private readonly ISettingsModel _settingsModel;
    private readonly IMultiViewVM _multiViewVM;
    private readonly SourceList<ISavedLayoutVM> _savedLayoutsSource = new();
    private bool _isAddingNewLayout;
    private string _newLayoutName = string.Empty;
    private ISavedLayoutVM? _selectedLayout;
    private bool _isDisposed;

    // Modal service for dialogs (desktop only)
    private readonly IMessageDialogService _messageDialogService;

    private const int MaxSavedLayouts = 10;

    public LayoutFavoritesVM(
        ISettingsModel settingsModel,
        ILayoutFavoritesModel layoutFavoritesModel,
        IMultiViewVM multiViewVM,
        ISettingsVM settingsVM,
        IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _multiViewVM = multiViewVM ?? throw new ArgumentNullException(nameof(multiViewVM));
        _layoutFavoritesModel = layoutFavoritesModel;

        StartAddLayoutCommand = ReactiveUI.ReactiveCommand.Create(StartAddingNewLayout);
        _disposables.Add((IDisposable)StartAddLayoutCommand);

        // Save is enabled only for names of three or more characters that don't match an existing
        // layout name, ignoring case. The check reruns only when NewLayoutName changes, not when
        // layouts are added or removed.
        SaveLayoutCommand = ReactiveUI.ReactiveCommand.Create(
            SaveLayout,
            this.WhenAnyValue(vm => vm.NewLayoutName)
                .Select(name => !string.IsNullOrWhiteSpace(name) && name.Length >= 3 && SavedLayouts != null && !SavedLayouts.Any(layout => layout.Name.Equals(name, StringComparison.OrdinalIgnoreCase))));
        _disposables.Add((IDisposable)SaveLayoutCommand);

        CancelAddLayoutCommand = ReactiveUI.ReactiveCommand.Create(CancelAddingNewLayout);
        _disposables.Add((IDisposable)CancelAddLayoutCommand);

        NotificationSettings = settingsVM.NotificationSettings;

        // Initialize the layouts from storage
        _savedLayoutsSource.Edit(innerList =>
        {
            // Each row gets SelectLayout and DeleteLayout as callbacks, so selecting or deleting
            // from a row goes through this view model.
            foreach (var savedLayout in _layoutFavoritesModel.GetSavedLayouts())
            {
                
                var savedLayoutVV = new SavedLayoutVM(savedLayout.ID, savedLayout.Name, savedLayout.CreatedDate, SelectLayout, DeleteLayout);
                innerList.Add(savedLayoutVV);
            }
        });

        // Set up the observable collection with all favorites
        var targetCollection = new ObservableCollectionExtended<ISavedLayoutVM>();
        var subscription = _savedLayoutsSource
        .Connect()
        .Bind(targetCollection)
        .Subscribe();
        _disposables.Add(subscription);
        SavedLayouts = targetCollection;

        // Try to select the layout that matches the currently selected layout ID in settings
        string? currentSelectedLayoutId = _layoutFavoritesModel.SelectedLayoutId;
        if (!string.IsNullOrEmpty(currentSelectedLayoutId))
        {
            // Writes the backing field rather than SelectedLayout so that restoring the stored
            // selection does not save it back to the model again. If the stored ID has no match,
            // nothing is selected.
            _selectedLayout = SavedLayouts.FirstOrDefault(l => l.ID == currentSelectedLayoutId);
        }
    }

    public IReadOnlyCollection<ISavedLayoutVM> SavedLayouts { get; }

    public bool IsAddingNewLayout
    {
        get => _isAddingNewLayout;
        set
        {
            this.RaiseAndSetIfChanged(ref _isAddingNewLayout, value);
            // CanAddNewLayout is computed from this flag, so its change has to be raised by hand.
            this.RaisePropertyChanged(nameof(CanAddNewLayout));
        }
    }

    public string NewLayoutName
    {
        get => _newLayoutName;
        set => this.RaiseAndSetIfChanged(ref _newLayoutName, value);
    }

    /// <summary>
    /// Reads the bound collection, while StartAddingNewLayout counts the model's layouts; the two
    /// agree only while every add and remove updates both.
    /// </summary>
    public bool CanAddNewLayout => !IsAddingNewLayout && SavedLayouts.Count < MaxSavedLayouts;

    public ICommand StartAddLayoutCommand { get; }

    public ICommand SaveLayoutCommand { get; }

    public ICommand CancelAddLayoutCommand { get; }

    public INotificationSettingsVM NotificationSettings { get; }

    public ISavedLayoutVM? SelectedLayout
    {
        get => _selectedLayout;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedLayout, value);

            // Update the selected favorite in settings when a new one is selected
            // Skip if value is null (can happen when collection is repopulated)
            if (value == null)
                return;
            _layoutFavoritesModel.SelectedLayoutId = value.ID;
            _layoutFavoritesModel.SaveChanges();
        }
    }

    private void StartAddingNewLayout()
    {
        // Check if we've reached the maximum number of saved layouts
        if (_layoutFavoritesModel.GetSavedLayouts().Count >= MaxSavedLayouts)
        {
            _messageDialogService.ShowWarningDialog(
                "Layout Limit Reached",
                $"You can save a maximum of {MaxSavedLayouts} layouts. Please delete unused layouts before adding new ones.");
            return;
        }

        IsAddingNewLayout = true;
        NewLayoutName = string.Empty; // Clear any previous text
        NotificationSettings.HideHighlightedFeature("Layout", "Favorite");
    }

    private void SaveLayout()
    {
        if (string.IsNullOrWhiteSpace(NewLayoutName))
            return;

        // Get all data box layouts for the current view mode
        ViewMode currentViewMode = _multiViewVM.AnalysisViewMode.ViewMode;

        // Only the data box entries for the current view mode are saved with the layout.
        List<DataBoxLayoutEntry> currentLayout = [.. _settingsModel.Gui.Layout.CustomDataBoxLayout.Where(entry => entry.ViewMode == currentViewMode)];

        // Get the current angle mode from the selected screen layout
        ViewAnglesEnum currentAngleMode = ViewAnglesEnum.Single;
        if (_multiViewVM.SelectedScreenLayout != null)
        {
            currentAngleMode = _multiViewVM.SelectedScreenLayout.ViewMode;
        }

        // Capture the current playback video camera order (only for multi-camera layouts)
        CameraAngleEnum[]? preferredCameraOrder = null;
        // Camera order is kept only for multi-camera angle modes; Single and MultiView save null.
        if (currentAngleMode != ViewAnglesEnum.Single && currentAngleMode != ViewAnglesEnum.MultiView)
        {
            // Get the actual playback window VMs from the ReorderedWindowOrder which respects user's drag-and-drop selection
            var playbackWindowVMs = _multiViewVM.VideoViewA?.ReorderedWindowOrder?.ReorderedPlaybackWindowVMs;

            if (playbackWindowVMs != null && playbackWindowVMs.Count > 0)
            {
                // Extract camera angles from the actual playback window VMs
                // This respects the user's drag-and-drop reordering and only includes visible cameras
                preferredCameraOrder = [.. playbackWindowVMs
                    .Where(vm => vm?.VideoSource != null)
                    .Select(vm => vm.VideoSource.CameraAngle)];
            }
            else
            {
                MotionCatalyst.Logging.Log.VM.Warn("No playback windows available to capture camera order");
            }
        }

        if (_layoutFavoritesModel.AddSavedLayout(NewLayoutName, currentViewMode, currentLayout, currentAngleMode, preferredCameraOrder))
        {
            // Get the newly added layout from the settings
            SavedLayout addedLayout = _layoutFavoritesModel.GetSavedLayouts()[_layoutFavoritesModel.GetSavedLayouts().Count - 1];

            // Create a new SavedLayoutVM with the model data
            var layoutFavoriteVM = new SavedLayoutVM(addedLayout.ID, addedLayout.Name, addedLayout.CreatedDate, SelectLayout, DeleteLayout);

            // Add to the source list - this will automatically update the ObservableCollectionExtended
            _savedLayoutsSource.Add(layoutFavoriteVM);

            // Save changes to settings
            _layoutFavoritesModel.SaveChanges();

            // Hide the name entry panel
            IsAddingNewLayout = false;
            NewLayoutName = string.Empty;

            // Track analytics
            _ = _layoutFavoritesModel.TrackLayoutAddedAsync(
                addedLayout.Name,
                addedLayout.ViewMode,
                addedLayout.AngleMode,
                addedLayout.DataBoxEntries,
                addedLayout.PreferredCameraOrder);
        }
    }

    private void CancelAddingNewLayout()
    {
        IsAddingNewLayout = false;
        NewLayoutName = string.Empty;
    }

    private void SelectLayout(ISavedLayoutVM layoutVM)
    {
        // Set the selected layout in the settings
        SelectedLayout = layoutVM;
        _ = _layoutFavoritesModel.TrackLayoutAppliedAsync();
    }

    private void DeleteLayout(ISavedLayoutVM layoutVM)
    {
        // Ask for confirmation before deleting
        // Create a custom modal confirmation dialog (WPF only)
        var dialogResult = _messageDialogService.ShowQuestionDialog(
            "Delete Layout",
            $"Are you sure you want to delete the layout '{layoutVM.Name}'?",
            MessageBoxButton.YesNo);
        if (dialogResult != MessageBoxResult.Yes)
            return;

        // Remove from settings
        if (!_layoutFavoritesModel.RemoveSavedLayout(layoutVM.ID))
            return;

        // Remove from source list - this will automatically update the ObservableCollectionExtended
        _savedLayoutsSource.Remove(layoutVM);
        this.RaisePropertyChanged(nameof(CanAddNewLayout));

        // Save changes to settings
        _layoutFavoritesModel.SaveChanges();

        // Track analytics
        _ = _layoutFavoritesModel.TrackLayoutDeletedAsync();
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;

        // Dispose commands and subscriptions
        _disposables.Dispose();

        // Dispose source list and selected layout
        _savedLayoutsSource.Dispose();
        // The selected layout is also one of SavedLayouts, so it can be disposed twice here.
        _selectedLayout?.Dispose();

        // Dispose all saved layout VMs
        foreach (var layout in SavedLayouts)
        {
            layout.Dispose();
        }
    }
}
