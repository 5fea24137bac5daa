/*
 * Supplies a design-time swing explorer view model built from fixed sample data, with no behaviour
 * behind it. The constructor creates the child design view models and adds two sample sessions to
 * a DynamicData source list. It then puts the first take of the first session into the selection
 * collections and binds the source list into SortedSessions. Commands return null and the action
 * methods return at once, so a view sees only the data built here. Dispose releases the child view
 * models, the session list and the binding subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.Model.Interfaces.Interaction.MultiSelect;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Design.Users;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SwingExplorerDesignVM : ViewModelDialogBase, ISwingExplorerVM, IMultiSelectManager<IExplorerTakeVM>
    {
        public SwingExplorerDesignVM()
        {
            PreviewControl = new ExplorerPreviewControlDesignVM();
            StudentsList = new Users.SelectStudentGroupDesignVM();
            SwingExplorerOnline = new SwingExplorerOnlineDesignVM();
            SwingExplorerLessons = new SwingExplorerLessonsDesignVM();

            // Two sessions are added before anything reads the list; the First() calls below need
            // at least one entry, and with none they throw InvalidOperationException.
            for (var i = 0; i < 2; i++)
            {
                var session = new SessionDesignVM();

                _sessions.Add(session);
            }

            // FirstOrDefault yields null when the first session has no takes; then nothing is
            // selected, and LastSelectedTake, LastSelectedItem and SelectedItems are not assigned.
            IExplorerTakeVM? selectedTake = _sessions.Items.First().Takes.Items.FirstOrDefault();
            if (selectedTake != null)
            {
                // The same take goes into both the total and the visible selection, so
                // TotalSelectedCount and VisibleSelectedCount are both 1 and HasHiddenSelections
                // is false.
                _selectedTakes.Add(selectedTake);
                _visibleSelectedTakes.Add(selectedTake);
                LastSelectedTake = selectedTake;
                LastSelectedItem = selectedTake;
                // The read-only wrapper views _selectedTakes rather than copying it, so it follows
                // later changes made to that collection.
                SelectedItems = new ReadOnlyObservableCollection<IExplorerTakeVM>(_selectedTakes);
            }
            
            // Both drop targets get the same first take, or null when the first session has none.
            TakeDropA = new TakeDropDesignVM {Take = _sessions.Items.First().Takes.Items.FirstOrDefault()};
            TakeDropB = new TakeDropDesignVM {Take = _sessions.Items.First().Takes.Items.FirstOrDefault()};

            // Connect replays the two sessions already in the list to the new subscriber, so
            // _sortedSessions starts out holding both; the returned subscription is kept so
            // Dispose can end the binding.
            _sub = _sessions.Connect()
                .Bind(out _sortedSessions)
                .Subscribe();
        }

        public IExplorerMenuVM? ExplorerMenu { get; set; }

        public IStudentMediaVM? StudentMedia { get; set; }

        public IImportVideoVM? ImportVideo { get; set; }

        public ISwingExplorerOnlineVM SwingExplorerOnline { get; }

        public IExplorerPreviewControlVM PreviewControl { get; }
        
        public ICommand OpenCommand => null!;
        
        public IStudentOrGroupVM? SelectedStudentOrGroup { get; set; }

        public IStudentOrGroupVM? SelectedRegularStudentOrGroup { get; set; }

        public IStudentOrGroupVM? SelectedDownloadableStudent { get; set; }
        
        public bool ShowInfoText { get; set; }
        
        public string InfoText { get; set; }

        // Selection-related properties with proper field backing
        private readonly ObservableCollection<IExplorerTakeVM> _selectedTakes = new();
        private readonly ObservableCollection<IExplorerTakeVM> _visibleSelectedTakes = new();
        
        /// <summary>
        /// Each read builds a new read-only wrapper around the same backing collection, so callers
        /// see current contents but get a different instance every time.
        /// </summary>
        public ReadOnlyObservableCollection<IExplorerTakeVM> SelectedTakes => new(_selectedTakes);
        public ReadOnlyObservableCollection<IExplorerTakeVM> VisibleSelectedTakes => new(_visibleSelectedTakes);
        public IExplorerTakeVM? LastSelectedTake { get; set; }

        public int TotalSelectedCount => _selectedTakes.Count;
        public int VisibleSelectedCount => _visibleSelectedTakes.Count;
        /// <summary>
        /// With one take selected, as after construction, this gives "1 takes selected"; with none
        /// it is the empty string.
        /// </summary>
        public string SelectionCountText => TotalSelectedCount > 0 ? $"{TotalSelectedCount} takes selected" : "";
        public bool AllVisibleSelected => false; // Simple design implementation
        /// <summary>
        /// True when some selected takes are not among the visible ones, for example 3 selected in
        /// total against 1 visible gives true.
        /// </summary>
        public bool HasHiddenSelections => TotalSelectedCount > VisibleSelectedCount;
        public bool HasMultipleTakesSelected => TotalSelectedCount > 1;

        public ISessionVM? SelectedSession { get; set; }
        
        public ICommand ShopTourSwingsWebsiteCommand => null!;
        
        public ICommand UploadTakesToObvaNexCommand => null!;
        
        public ICommand DownloadableContentPopupCommand => null!;
        
        public event Action<ExplorerSection>? SelectedSectionChanged;
        
        public event Action<ISessionVM>? SelectedSessionChanged;
        
        public event Action<ILessonPreviewDialogVM>? ShowLessonPreviewDialog;
        
        public event Action<IObvaNexLoginDialogVM>? ShowOnlineLoginDialog;
        
        public event Action<IUploadToObvaNexDialogVM>? ShowOnlineUploadDialog;

        public event Action<IStudentOrGroupVM>? ScrollIntoView;
        
        public event Action<IExplorerTakeVM?>? LastSelectedTakeChanged;
        
        public void DeleteSession(int? studentSessionId, int? groupSessionId)
        {
        }

        public void DeleteSelectedTakes()
        {
        }

        public void AddSessionToExportList(int? studentSessionId, int? groupSessionId)
        {
        }

        public void AddTakeToExportList(ITakeVM takeVm)
        {
        }
        
        public void AddSessionToStack(int? studentSessionId, int? groupSessionId)
        {
        }

        public Task OpenTakeAsync(ViewPort viewPort, ITakeVM take)
        {
            return Task.CompletedTask;
        }
        
        public ExplorerSection SelectedSection { get; set; }
        
        public bool CanUploadTakesToObvaNex { get; set; }
        
        public ISelectStudentOrGroupVM StudentsList { get; }

        public ISearchFilterVM? SearchFilter { get; set; }

        public ITakeDropVM TakeDropA { get; }

        public ITakeDropVM TakeDropB { get; }

        public ISwingExplorerLessonsVM SwingExplorerLessons { get; }

        public INotificationSettingsVM? NotificationSettings { get; set; }

        public bool EnableFreeContent { get; set; }
        
        public bool ShowFreeContent { get; set; }
        
        public bool ExpandAllSessions { get; set; }
        
        public bool ShowShop
        {
            get => _showShop;
            // RaiseAndSetIfChanged stores the value and raises a property-change notification only
            // when it differs from the current one; the other settable properties in this class
            // are plain auto-properties that raise nothing.
            set => this.RaiseAndSetIfChanged(ref _showShop, value);
        }

        public bool IsBusy { get; private set; }

        public ReadOnlyObservableCollection<ISessionVM> SortedSessions => _sortedSessions;

        /// <summary>
        /// Each selection command returns null and the matching selection methods below have empty
        /// bodies, so the selection stays as the constructor left it.
        /// </summary>
        public ICommand SelectTakeCommand => null!;
        public ICommand ToggleTakeSelectionCommand => null!;
        public ICommand SelectRangeCommand => null!;
        public ICommand ClearAllSelectionsCommand => null!;
        public ICommand SelectAllVisibleCommand => null!;
        public ICommand ClearVisibleSelectionCommand => null!;
        public ICommand ClearHiddenSelectionsCommand => null!;
        public ICommand OpenSelectedTakesCommand => null!;
        public ICommand DeleteSelectedTakesCommand => null!;
        public ICommand AddSelectedToStackCommand => null!;
        public ICommand AddSelectedToExportCommand => null!;

        public void SelectTake(IExplorerTakeVM take) { }
        public void ToggleTakeSelection(IExplorerTakeVM take) { }
        public void SelectRange(IExplorerTakeVM fromTake, IExplorerTakeVM toTake) { }
        public void ClearAllSelections() { }
        public void SelectAllInSession(ISessionVM session, bool visibleOnly = true) { }
        
        private readonly ReadOnlyObservableCollection<ISessionVM> _sortedSessions;
        private readonly IDisposable _sub;
        private readonly SourceList<ISessionVM> _sessions = new();
        private bool _showShop;
        #region IMultiSelectManager<IExplorerTakeVM> Implementation
        
        /// <summary>
        /// It has no setter, so the constructor is the only place it can be assigned.
        /// </summary>
        public ReadOnlyObservableCollection<IExplorerTakeVM> SelectedItems { get; }
        public IExplorerTakeVM? LastSelectedItem { get; }
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler? SelectionChanged;
        
        public void SelectItem(IExplorerTakeVM item) { }
        public void ToggleItemSelection(IExplorerTakeVM item) { }
        public void SelectRange(IExplorerTakeVM fromItem, IExplorerTakeVM toItem, IEnumerable<IExplorerTakeVM> availableItems) { }
        public void SelectAll(IEnumerable<IExplorerTakeVM> items) { }
        
        #endregion
        
        public void Close() { }

        /// <summary>
        /// Disposes the preview, student list and lessons view models first, then the session
        /// source list, then the subscription that binds it to SortedSessions.
        /// </summary>
        public void Dispose()
        {
            PreviewControl.Dispose();
            StudentsList.Dispose();
            SwingExplorerLessons.Dispose();
            _sessions.Dispose();
            _sub.Dispose();
        }
    }
}
