using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.WpfFramework.Dialogs;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Installation;
using TelnoRen.Model.Interfaces.Layout;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.ViewModel.Interfaces.Settings;
using ViewAnglesEnum = TelnoRen.ViewModel.Interfaces.ViewAnglesEnum;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
/// View model for the user's favourite screen layouts, limited to MaxSavedLayouts entries. Each
/// saved layout is wrapped in a SavedLayoutVM that calls back into SelectLayout and DeleteLayout.
/// </summary>
public sealed class LayoutFavoritesVM : ReactiveObject, ILayoutFavoritesVM
{
    #region Constructor and destructor
    private const int MaxSavedLayouts = 10;
    private readonly CompositeDisposable _disposables = new();
    private readonly ILayoutFavoritesModel _layoutFavoritesModel;
    private readonly ISettingsModel _settingsModel;
    private readonly IMultiViewVM _multiViewVM;
    private readonly SourceList<ISavedLayoutVM> _savedLayoutsSource = new();
    private bool _isAddingNewLayout;
    private ISavedLayoutVM _selectedLayout;
    private bool _isDisposed;

    public LayoutFavoritesVM(
        ISettingsModel settingsModel,
        ILayoutFavoritesModel layoutFavoritesModel,
        IMultiViewVM multiViewVM,
        ISettingsVM settingsVM)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _multiViewVM = multiViewVM ?? throw new ArgumentNullException(nameof(multiViewVM));
        _layoutFavoritesModel = layoutFavoritesModel;

        var startAddLayout = ReactiveCommand.Create(StartAddingNewLayout);
        _disposables.Add(startAddLayout);
        StartAddLayoutCommand = startAddLayout;

        var saveLayout = ReactiveCommand.Create(
            SaveLayout,
            this.WhenAnyValue(vm => vm.NewLayoutName)
                .Select(name =>
                {
                    // The name must have at least three non-blank characters and must not match an
                    // existing layout name, ignoring case. The null check matters because this
                    // lambda can run before SavedLayouts is assigned further down the constructor.
                    return !string.IsNullOrWhiteSpace(name) && name.Length >= 3 &&
                           SavedLayouts != null && !SavedLayouts.Any(layout =>
                               layout.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                }));
        _disposables.Add(saveLayout);
        SaveLayoutCommand = saveLayout;

        var cancelAddLayout = ReactiveCommand.Create(CancelAddingNewLayout);
        _disposables.Add(cancelAddLayout);
        CancelAddLayoutCommand = cancelAddLayout;

        NotificationSettings = settingsVM.NotificationSettings;

        // Initialize the saved layouts collection
        _savedLayoutsSource.Edit(innerList =>
        {
            // Items are added inside one Edit call, so subscribers get a single change set for the
            // initial load.
            foreach (var layout in _layoutFavoritesModel.GetSavedLayouts())
            {
                var vm = new SavedLayoutVM(
                    layout.ID,
                    layout.Name,
                    layout.CreatedDate,
                    SelectLayout,
                    DeleteLayout);
                innerList.Add(vm);
            }
        });

        // SavedLayouts only mirrors _savedLayoutsSource. Add and remove items through the source
        // list, never through this collection.
        var savedLayouts = new ObservableCollectionExtended<ISavedLayoutVM>();
        var connection = _savedLayoutsSource.Connect()
            .Bind(savedLayouts)
            .Subscribe();
        _disposables.Add(connection);
        SavedLayouts = savedLayouts;

        // Select the layout based on model's SelectedLayoutId
        var selectedLayoutId = _layoutFavoritesModel.SelectedLayoutId;
        // An empty ID leaves nothing selected. An ID with no matching layout also leaves the
        // selection null. The backing field is set directly, so the model is not written back
        // during construction.
        if (!string.IsNullOrEmpty(selectedLayoutId))
        {
            _selectedLayout = SavedLayouts.FirstOrDefault(l => l.ID == selectedLayoutId);
        }
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Collection of saved layouts.
    /// </summary>
    public IReadOnlyCollection<ISavedLayoutVM> SavedLayouts { get; }

    /// <summary>
    /// When true, the user is in the process of adding a new layout.
    /// </summary>
    public bool IsAddingNewLayout
    {
        get => _isAddingNewLayout;
        set
        {
            this.RaiseAndSetIfChanged(ref _isAddingNewLayout, value);
            // CanAddNewLayout is computed from this flag, so it has no change notification of its
            // own and must be raised here.
            this.RaisePropertyChanged(nameof(CanAddNewLayout));
        }
    }

    /// <summary>
    /// The name for the new layout being added.
    /// </summary>
    public string NewLayoutName
    {
        get => _newLayoutName;
        set => this.RaiseAndSetIfChanged(ref _newLayoutName, value);
    }
    private string _newLayoutName = string.Empty;

    /// <summary>
    /// Determines if a new layout can be added based on the current layout count.
    /// </summary>
    public bool CanAddNewLayout => !IsAddingNewLayout && SavedLayouts.Count < MaxSavedLayouts;

    /// <summary>
    /// Command to start the process of adding a new layout.
    /// </summary>
    public ICommand StartAddLayoutCommand { get; }

    /// <summary>
    /// Command to save the new layout.
    /// </summary>
    public ICommand SaveLayoutCommand { get; }

    /// <summary>
    /// Command to cancel the add layout operation.
    /// </summary>
    public ICommand CancelAddLayoutCommand { get; }

    public INotificationSettingsVM NotificationSettings { get; }

    /// <summary>
    /// The currently selected layout; its ID is stored in the model.
    /// </summary>
    public ISavedLayoutVM SelectedLayout
    {
        get => _selectedLayout;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedLayout, value);
            // Clearing the selection leaves the stored ID in the model unchanged. Only a non-null
            // layout is persisted.
            if (value == null)
            {
                return;
            }

            _layoutFavoritesModel.SelectedLayoutId = value.ID;
            _layoutFavoritesModel.SaveChanges();
        }
    }

    #endregion

    private void StartAddingNewLayout()
    {
        // The limit is checked against the model rather than the view-model list, because the
        // model is what actually stores the layouts.
        if (_layoutFavoritesModel.GetSavedLayouts().Count >= MaxSavedLayouts)
        {
            MessageDialog.Current.ShowWarningDialog(
                "Layout Limit Reached",
                $"You can save a maximum of {MaxSavedLayouts} layouts. Please delete unused layouts before adding new ones.");
            return;
        }

        IsAddingNewLayout = true;
        NewLayoutName = string.Empty;

        NotificationSettings.HideHighlightedFeature("Layout", "Favorite");
    }

    private void SaveLayout()
    {
        if (string.IsNullOrWhiteSpace(NewLayoutName))
        {
            return;
        }

        var currentViewMode = _multiViewVM.AnalysisViewMode.ViewMode;
        var dataBoxEntries = _settingsModel.Gui.Layout.CustomDataBoxLayout
            .Where(entry => entry.ViewMode == currentViewMode)
            .ToList();

        // Get preferred angle mode from current selected screen layout
        var angleMode = _multiViewVM.SelectedScreenLayout?.ViewMode ?? ViewAnglesEnum.Single;

        CameraAngleEnum[] cameraOrder = null;
        // Camera order is captured only for multi-camera modes. For Single and None it
        // stays null. Windows without a video source are skipped, so the array can be shorter than
        // the window count.
        if (angleMode != ViewAnglesEnum.Single && angleMode != ViewAnglesEnum.None)
        {
            var playbackWindowVMs = _multiViewVM.VideoViewA?.ReorderedWindowOrder?.ReorderedPlaybackWindowVMs;
            if (playbackWindowVMs?.Count > 0)
            {
                cameraOrder = playbackWindowVMs
                    .Where(vm => vm?.VideoSource != null)
                    .Select(vm => (CameraAngleEnum)vm.VideoSource.CameraAngle)
                    .ToArray();
            }
            else
            {
                Log.VM.Warn("No playback windows available to capture camera order");
            }
        }

        var success = _layoutFavoritesModel.AddSavedLayout(NewLayoutName, currentViewMode, dataBoxEntries, (MotionCatalyst.Settings.Gui.ViewAnglesEnum)angleMode, cameraOrder);
        if (success)
        {
            var savedLayouts = _layoutFavoritesModel.GetSavedLayouts();
            // This assumes AddSavedLayout appends to the end, so the last entry in the model is
            // the layout just added.
            var savedLayout = savedLayouts[savedLayouts.Count - 1];
            var savedLayoutVM = new SavedLayoutVM(
                savedLayout.ID,
                savedLayout.Name,
                savedLayout.CreatedDate,
                SelectLayout,
                DeleteLayout);
            _savedLayoutsSource.Add(savedLayoutVM);
            // The model is saved only after the view model has been added to the list, so the list
            // and the stored data change together.
            _layoutFavoritesModel.SaveChanges();
            IsAddingNewLayout = false;
            NewLayoutName = string.Empty;

            // Send analytics
            _ = _layoutFavoritesModel.TrackLayoutAddedAsync(
                savedLayout.Name,
                savedLayout.ViewMode,
                savedLayout.AngleMode,
                savedLayout.DataBoxEntries,
                savedLayout.PreferredCameraOrder);
        }
    }

    private void CancelAddingNewLayout()
    {
        IsAddingNewLayout = false;
        NewLayoutName = string.Empty;
    }

    private void SelectLayout(ISavedLayoutVM layoutVM)
    {
        SelectedLayout = layoutVM;
        // Fire-and-forget: Track layout applied event for analytics
        _ = _layoutFavoritesModel.TrackLayoutAppliedAsync();
    }

    private void DeleteLayout(ISavedLayoutVM layoutVM)
    {
        const string title = "Delete Layout";
        var message = $"Are you sure you want to delete the layout '{layoutVM.Name}'?";
        var userChoice = MessageDialog.Current.ShowQuestionDialog(
            null,
            title,
            message,
            TelnoRen.Model.Interfaces.Messages.MessageBoxButton.YesNo);

        // Only an explicit Yes goes ahead with the delete. Any other result aborts it.
        if (userChoice != TelnoRen.Model.Interfaces.Messages.MessageBoxResult.Yes)
        {
            return;
        }

        var success = _layoutFavoritesModel.RemoveSavedLayout(layoutVM.ID);
        if (success)
        {
            // The view-model list is changed only if the model removal succeeded, which keeps the
            // two in step.
            _savedLayoutsSource.Remove(layoutVM);
            this.RaisePropertyChanged(nameof(CanAddNewLayout));
            _layoutFavoritesModel.SaveChanges();

            // Fire-and-forget: Track layout deleted event for analytics
            _ = _layoutFavoritesModel.TrackLayoutDeletedAsync();
        }
    }

    public void Dispose()
    {
        // Guarded so that a second call does nothing.
        if (_isDisposed) return;
        _isDisposed = true;

        // Dispose all reactive subscriptions
        _disposables.Dispose();

        // Dispose the source list
        _savedLayoutsSource.Dispose();

        // Dispose the selected layout if it exists
        _selectedLayout?.Dispose();

        // Dispose all saved layout ViewModels
        foreach (var layoutVM in SavedLayouts)
        {
            layoutVM.Dispose();
        }
    }
}
