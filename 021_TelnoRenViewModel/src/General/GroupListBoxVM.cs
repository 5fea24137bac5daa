/*
 * Shows the active instructor's student groups as a searchable list sorted by name and passes the
 * chosen group to the library view model. Groups holds one GroupVM per group; FilteredGroups is
 * the default collection view over it, filtered by SearchText and sorted by FullName ascending.
 * UpdateGroups syncs Groups whenever the instructor changes, and changes in the view keep its
 * current item aligned with SelectedGroup. Selections take effect only while a work session is
 * active, and workspace group changes are followed only between session start and session ending.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using TelnoRen.Common;
using TelnoRen.LightWeightViewModel;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.ViewModel.Library;
using System.Linq;
using ICollectionView = System.ComponentModel.ICollectionView;
using CollectionViewSource = System.Windows.Data.CollectionViewSource;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using Binding = System.Windows.Data.Binding;
using TelnoRen.Model.State;

namespace TelnoRen.ViewModel.General
{
    public class GroupListBoxVM : ViewModelBase 
    {
        #region fields
        private readonly ICollectionView _collectionView;
        private readonly LibraryVM _libraryVM;
        private readonly SortDescription _sortDescription;
        private readonly StateModel _stateModel;
        private string _searchText;
        private GroupVM _selectedGroup;
        /// <summary>
        /// True from WorkSessionStarted until WorkSessionEnding; while false,
        /// ActiveStudentGroupChanged does not move the selection.
        /// </summary>
        private bool _shouldUpdate;
        #endregion fields

        #region Constructors
        public GroupListBoxVM(StateModel stateModel, LibraryVM library)
        {
            //Attach the context
            _stateModel = stateModel;
            _libraryVM = library;

            _stateModel.Workspace.WorkSessionStarted += Workspace_WorkSessionStarted;
            _stateModel.Workspace.WorkSessionEnding += WorkspaceWorkSessionEnding;
            
            //Initialize the Adapter Collection
            Groups = new ThreadSafeObservableCollection<GroupVM>();

            _stateModel.Workspace.ActiveStudentGroupChanged += Workspace_ActiveStudentGroupChanged;
            _stateModel.Workspace.ActiveInstructorChanged += WorkspaceActiveInstructorChanged;

            _sortDescription = new SortDescription("FullName", ListSortDirection.Ascending);

            // GetDefaultView returns the view WPF uses when binding to Groups itself, so the
            // filter and sort set here also apply to such bindings.
            _collectionView = CollectionViewSource.GetDefaultView(Groups);
            FilteredGroups.Filter = FilterName;
            FilteredGroups.CollectionChanged += FilteredGroups_CollectionChanged;
            FilteredGroups.SortDescriptions.Add(_sortDescription);
            // Starting at empty matters: FilterName lower-cases SearchText, and an empty term
            // matches every name.
            SearchText = string.Empty;

        }

        /// <summary>
        /// Ignored when the group has no VM in the list or when the flag is off outside a session.
        /// </summary>
        void Workspace_ActiveStudentGroupChanged(IStudentGroup group)
        {
            foreach (var groupVM in Groups)
            {
                if (groupVM.StudentGroup == group)
                {
                    if (!_shouldUpdate)
                        break;
                    SelectedGroup = groupVM;
                    break;
                }
            }
        }

        private void WorkspaceWorkSessionEnding()
        {
            _shouldUpdate = false;
        }
        /// <summary>
        /// The flag is set first so later group changes are followed; the loop has no break, so if
        /// several VMs wrap the active group the last one is selected.
        /// </summary>
        void Workspace_WorkSessionStarted()
        {
            _shouldUpdate = true;
            foreach (var groupVm in Groups)
            {
                if(groupVm.StudentGroup == _stateModel.Workspace.ActiveStudentGroup)
                {
                    SelectedGroup = groupVm;
                }
            }
            
        }
        #endregion

        #region Binding Properties
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // IsSearching brackets Refresh, which reruns FilterName over every group; with no
                // equality check each assignment refreshes.
                _stateModel.Workspace.IsSearching = true; 
                _searchText = value;
                _collectionView.Refresh();
                _stateModel.Workspace.IsSearching = false; 
            }
        }

        public ThreadSafeObservableCollection<GroupVM> Groups { get; set; }

        public GroupVM SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                // Outside an active work session the assignment is dropped: field, library and
                // notification all stay unchanged. With no equality check, reassigning the same
                // group still updates LibraryVM and notifies.
                if (_stateModel.Workspace.WorkSessionActive)
                {
                    _selectedGroup = value;
                    _libraryVM.SelectedGroup = _selectedGroup;
                    RaisePropertyChanged("SelectedGroup");
                }
            }
        }

        public ICollectionView FilteredGroups
        {
            get { return _collectionView; }
        }
        #endregion Binding Properties

        #region Collection Event Handlers

        /// <summary>
        /// If the selected group is still visible it is made current; otherwise the first visible
        /// group by FullName becomes current and selected. When nothing is visible the selection is
        /// left as it was.
        /// </summary>
        private void FilteredGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!FilteredGroups.IsEmpty) 
            {
                if (FilteredGroups.Contains(SelectedGroup))
                {
                    if (FilteredGroups.CurrentItem!=SelectedGroup)
                    {
                        FilteredGroups.MoveCurrentTo(SelectedGroup);
                    }
                }
                else
                {
                    FilteredGroups.MoveCurrentToFirst();
                    SelectedGroup = (GroupVM)FilteredGroups.CurrentItem; 
                }
            }

             

        }

        /// <summary>
        /// Case-insensitive substring test: search "ann" matches "Joanne Smith" because both sides
        /// are lower-cased.
        /// </summary>
        private bool FilterName(object student)
        {
            if (((GroupVM)student).FullName.ToLower().Contains(SearchText.ToLower()))
            {
                return true;
            }
            return false;
        }

        #endregion Collection Event Handlers

        #region Backend Listeners 
        void WorkspaceActiveInstructorChanged(IInstructor instructor)
        {
            UpdateGroups();
        } 
        #endregion Backend Listeners

        #region Initialization Methods

        /// <summary>
        /// Adds view models only for groups not yet listed and removes those of an earlier
        /// instructor. Each group already listed is reselected in turn, so the last match wins.
        /// </summary>
        private void UpdateGroups()
        {

            // With no active instructor the list is left as it is.
            if (_stateModel.Workspace.ActiveInstructor != null)
            {

                IListCollection<IStudentGroup> studentGroups = _stateModel.Workspace.ActiveInstructor.Groups;
                bool groupAdd = true;
                var currentGroups = new List<GroupVM>();
                // The foreach casts each item to the concrete StudentGroup, so an IStudentGroup of
                // another type throws InvalidCastException.
                foreach (StudentGroup studentGroup in studentGroups)
                {
                    groupAdd = true;
                    if (Groups != null)
                    {
                        foreach (var tmpGroup in Groups)
                        {
                            if (tmpGroup.StudentGroup == studentGroup)
                            {
                                SelectedGroup = tmpGroup;
                                currentGroups.Add(tmpGroup);
                                groupAdd = false;
                            }
                        }

                        if (groupAdd)
                        {
                            var groupVM = new GroupVM(_stateModel)
                                              {
                                                  StudentGroup = studentGroup
                                              };
                            Groups.Add(groupVM);
                            currentGroups.Add(groupVM);
                        }
                    }
                }
                if (Groups != null)
                {
                    // ToList takes a snapshot first, so removing items does not alter the sequence
                    // being enumerated.
                    foreach (var staleGroup in Groups.Where(g => !currentGroups.Contains(g)).ToList())
                    {
                        Groups.Remove(staleGroup);
                    }
                }
                // Reapplies filter and sort to the updated list.
                FilteredGroups.Refresh();
            }
        }
        #endregion Initialization Methods

    }
}
