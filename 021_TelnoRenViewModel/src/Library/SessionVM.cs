/*
 * Keeps one session's takes in a DynamicData source list and derives from it a filtered list
 * driven by the search filters. That filtered list is bound to a UI-scheduled collection and also
 * feeds the take count and visibility properties. Repository add and delete events for takes of
 * this session, and the public Add/Remove methods, change the source list, and the filtered view
 * follows. Selection, focus and opening of takes are passed on to the swing explorer view model.
 * Dispose tears down the derived list, the subscriptions, the properties and each take view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using MelraLin.DomainModel.Session;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.WPF.DragDrop;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using System.Windows;
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library
{
    public sealed class SessionVM : ReactiveObject, ISessionVM, IDragSource, IDisposable
    {
        private readonly ISwingExplorerVM _swingExplorerVM;

        private bool _isSelected;
        private bool _isExpanded = false;
        private ICommand? _handleTakeDoubleClick;
        private IExplorerTakeVM? _focusedTake = null;

        /// <summary>
        /// Source of truth for the session's takes; every filtered view, count and visibility value
        /// is derived from it.
        /// </summary>
        private readonly SourceList<IExplorerTakeVM> _takes;
        private readonly ObservableAsPropertyHelper<bool> _isVisibleProperty;
        private readonly ObservableAsPropertyHelper<int> _takesCountProperty;
        private readonly TakeRelatedViewModelFactory _vmFactory;

        private readonly ReadOnlyObservableCollection<IExplorerTakeVM> _filteredTakes;
        /// <summary>
        /// Filtered list built once, so the UI binding and both count-based properties share the
        /// same filter pipeline.
        /// </summary>
        private readonly IObservableList<IExplorerTakeVM> _filteredTakesList;
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        public SessionVM(
            ISwingExplorerVM swingExplorerVM,
            IList<IExplorerTakeVM> takes,
            bool isExpanded,
            int? studentSessionId,
            int? groupSessionId,
            SessionTypeEnum type,
            DateTime date,
            TakeRelatedViewModelFactory vmFactory,
            ISearchFiltersVM searchFiltersVM,
            IDbRepository repository)
        {
            ArgumentNullException.ThrowIfNull(takes);
            ArgumentNullException.ThrowIfNull(repository);
            
            _swingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
            StudentSessionId = studentSessionId;
            GroupSessionId = groupSessionId;
            Type = type;
            Date = date;
            _vmFactory = vmFactory;
            _isExpanded = isExpanded;

            _takes = new SourceList<IExplorerTakeVM>();
            _takes.AddRange(takes);

            // Each change to the search filters produces a new predicate. Filters are grouped by
            // FilterGroupId: a take must pass at least one filter in every group. For example,
            // with groups A {a1, a2} and B {b1}, a take passes only if (a1 or a2) and b1 are true.
            IObservable<Func<IExplorerTakeVM, bool>> filterObservable = searchFiltersVM.SearchFilters
                .Connect()
                .ToCollection()
                .Select<IReadOnlyCollection<ISearchFilter>, Func<IExplorerTakeVM, bool>>(filters =>
                {
                    // With no filters at all, every take passes.
                    if (filters.Count == 0)
                    {
                        return (IExplorerTakeVM _) => true;
                    }

                    return vm =>
                    {
                        foreach (var filterGroup in filters.GroupBy(filter => filter.FilterGroupId))
                        {
                            var passesAny = false;

                            foreach (var filter in filterGroup)
                            {
                                if (filter.FilterVM(vm))
                                {
                                    passesAny = true;
                                    break;
                                }
                            }

                            if (!passesAny)
                            {
                                return false;
                            }
                        }

                        return true;
                    };
                })
                .StartWith((IExplorerTakeVM _) => true);

            // CalculateDiff makes a predicate change add or remove only the takes whose result
            // changed, instead of clearing and refilling the list.
            var filteredTakesObservable = _takes.Connect()
                .Filter(filterObservable, ListFilterPolicy.CalculateDiff);

            _filteredTakesList = filteredTakesObservable.AsObservableList();
            
            // Changes are moved onto the UI scheduler before they reach the bound collection that
            // views read.
            _subscriptions.Add(
                _filteredTakesList.Connect()
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .Bind(out _filteredTakes)
                    .Subscribe());

            // On an error the message is logged and the stream ends, so TakesCount keeps its last
            // value.
            _takesCountProperty = _filteredTakesList.CountChanged
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when retrieving the number of takes");
                    return Observable.Empty<int>();
                })
                .ToProperty(this, x => x.TakesCount);
            
            // True only while at least one take passes the current filters, so a session whose
            // takes are all filtered out reports itself as not visible.
            _isVisibleProperty = _filteredTakesList.CountChanged
                .Select(v => v > 0)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining the value of the IsVisible property");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.IsVisible);

            // Only repository add and delete events for takes that belong to this session reach
            // TakeAdded and TakeDeleted.
            _subscriptions.Add(
                Observable.FromEvent<Take>(
                        h => repository.AddedTake += h,
                        h => repository.AddedTake -= h)
                    .Where(TakeBelongsToThisSession)
                    .Subscribe(TakeAdded));
            
            _subscriptions.Add(Observable.FromEvent<Take>(
                    h => repository.DeletedTake += h,
                    h => repository.DeletedTake -= h)
                .Where(TakeBelongsToThisSession)
                .Subscribe(TakeDeleted));
        }

        /// <summary>
        /// The group session id is checked first; the student id is used only when there is no
        /// group id. If both are null, no take matches. For example, with GroupSessionId 5, a take
        /// whose GroupSession id is 5 matches, while a take without a group session does not, even
        /// if its student session id matches.
        /// </summary>
        private bool TakeBelongsToThisSession(Take take)
        {
            bool result = false;

            if (GroupSessionId != null)
            {
                var takeGroupSessionId = take.GroupSession?.id;
                if (takeGroupSessionId == null)
                {
                    return false;
                }

                result = takeGroupSessionId == GroupSessionId;
            }
            else if (StudentSessionId != null)
            {
                var takeStudentSessionId = take.Session?.id;
                if (takeStudentSessionId == null)
                {
                    return false;
                }

                result = takeStudentSessionId == StudentSessionId;
            }

            return result;
        }

        /// <summary>
        /// Builds a view model for the take, then adds it only if no take with the same TakeID is
        /// already in the list.
        /// </summary>
        private void TakeAdded(Take take)
        {
            var explorerTakeVM = _vmFactory.CreateExplorerTakeViewModel(take.id, this);

            // Guard against adding duplicate takes
            bool isNewTake = _takes.Items.All(x => x.TakeID != explorerTakeVM.TakeID);
            if (!isNewTake)
            {
                return;
            }

            _takes.Add(explorerTakeVM);
        }

        private void TakeDeleted(Take take)
        {
            // Matches by take id and removes the first hit; an unknown id leaves the list
            // unchanged.
            var takeToRemove = _takes.Items.FirstOrDefault(t => t.TakeID == take.id);

            if (takeToRemove != null)
            {
                _takes.Remove(takeToRemove);
            }
        }

        public ReadOnlyObservableCollection<IExplorerTakeVM> FilteredTakes => _filteredTakes;

        public int TakesCount => _takesCountProperty.Value;

        public bool IsVisible => _isVisibleProperty.Value;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Every assignment, even one that leaves the value unchanged, makes this session
                // the explorer's selected session.
                this.RaiseAndSetIfChanged(ref _isExpanded, value);
                _swingExplorerVM.SelectedSession = this;
            }
        }

        /// <summary>
        /// Created on first use and cached, so later reads return the same command.
        /// </summary>
        public ICommand HandleLibraryTakeDoubleClick =>
            _handleTakeDoubleClick ?? (_handleTakeDoubleClick = new DelegateCommand(OpenFocusedTake));

        private void OpenFocusedTake()
        {
            if (FocusedTake is not null)
            {
                // Opens the focused take in the primary view port without awaiting it; when no
                // take is focused, nothing happens.
                _swingExplorerVM.OpenTakeAsync(ViewPort.Primary, FocusedTake).ForgetAsync();
            }
        }

        /// <summary>
        /// A new command instance is built on every read of this property.
        /// </summary>
        public ICommand SelectAllTakesInSessionCommand => new DelegateCommand(() =>
        {
            _swingExplorerVM.SelectAllInSession(this, true);
        });

        public ICommand ClearSessionSelectionCommand => new DelegateCommand(() =>
        {
            // ToList takes a snapshot first, because toggling changes SelectedTakes, which
            // GetSelectedTakes enumerates lazily.
            foreach (var take in GetSelectedTakes().ToList())
            {
                _swingExplorerVM.ToggleTakeSelection(take);
            }
        });
        
        public IObservableList<IExplorerTakeVM> Takes => _takes;

        public IExplorerTakeVM? FocusedTake
        {
            get { return _focusedTake; }
            set { this.RaiseAndSetIfChanged(ref _focusedTake, value); }
        }

        /// <summary>
        /// Counts only selected takes that currently pass the filter, so selected takes that are
        /// hidden in this session are left out.
        /// </summary>
        public IEnumerable<IExplorerTakeVM> GetSelectedTakes() =>
            _swingExplorerVM.SelectedTakes.Where(t => FilteredTakes.Contains(t));

        /// <summary>
        /// Recomputed on every read; nothing in this class raises a change notification for it.
        /// </summary>
        public int SelectedCount => GetSelectedTakes().Count();
        public bool HasSelectedTakes => SelectedCount > 0;

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public int? StudentSessionId { get; }
        public int? GroupSessionId { get; }

        public SessionTypeEnum Type { get; }
        public DateTime Date { get; }

        public string SessionModeString
        {
            get
            {
                // Analysis and Test both map to "Analysis"; every other type maps to "Assessment
                // Test".
                switch (Type)
                {
                    case SessionTypeEnum.Analysis:
                    case SessionTypeEnum.Test:
                        return "Analysis";
                    default:
                        return "Assessment Test";
                }
            }
        }

        /// <summary>
        /// Both strings use the current culture's short date and time formats.
        /// </summary>
        public string SessionDateString => Date.ToShortDateString();
        public string SessionTimeString => Date.ToShortTimeString();

        #region ToString

        public override string ToString()
        {
            // Here the student id takes precedence, the reverse of the order in
            // TakeBelongsToThisSession.
            if (StudentSessionId != null)
            {
                return $"Student session #[{StudentSessionId}], date[{Date}]";
            }

            if (GroupSessionId != null)
            {
                return $"Group session #[{GroupSessionId}], date[{Date}]";
            }

            return "N/A";
        }

        #endregion

        /// <summary>
        /// The derived list and the subscriptions are disposed before the source list is cleared.
        /// This means the Clear no longer flows into the filtered list or the bound collection.
        /// </summary>
        public void Dispose()
        {
            _filteredTakesList.Dispose();
            
            _subscriptions.Dispose();

            _isVisibleProperty.Dispose();
            _takesCountProperty.Dispose();

            foreach (var takeVm in Takes.Items)
            {
                takeVm.Dispose();
            }

            _takes.Clear();
            _takes.Dispose();
        }

        #region Editing methods

        public void Add(IEnumerable<IExplorerTakeVM> explorerTakeVMs)
        {
            // Edit applies the whole range as a single change set, so the filter and bindings
            // react once.
            _takes.Edit(lst => { lst.AddRange(explorerTakeVMs); });
        }

        public void Add(IExplorerTakeVM explorerTakeVM)
        {
            _takes.Add(explorerTakeVM);
        }

        public void Remove(IExplorerTakeVM explorerTakeVM)
        {
            _takes.Remove(explorerTakeVM);
        }

        #endregion


        #region IDragSource

        /// <summary>
        /// Only take items become drag data, offered as a copy. For any other source item, dragInfo
        /// is left as it was.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            // Only allow dragging take items (not sessions) to other sessions
            if (dragInfo.SourceItem is ITakeVM)
            {
                dragInfo.Data = dragInfo.SourceItem;
                dragInfo.ShowDragAdorner = true;
                dragInfo.AllowedEffects = DragDropEffects.Copy;
            }
        }

        #endregion
    }
}
