using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace TelnoRen.ViewModel.Library
{
    /// <summary>
    /// The student listbox displays the list of students. This list is a single instance and is immutable.
    /// That is, that we don't add or remove students from this list.
    /// </summary>
    public class StudentListBoxVM : ViewModelBase
    {
        private readonly ICollectionView _collectionView;
        private readonly LibraryVM _libraryVM;
        private readonly PersistenceModel _persistenceModel;
        private readonly SortDescription _sortDescription;
        private readonly StateModel _stateModel;
        private string _searchText;
        private StudentVM _selectedStudent;
        private bool _shouldUpdate;

        /// <summary>
        ///     Initializes a new instance of the <see cref="StudentListBoxVM" /> class.
        /// </summary>
        /// <param name="stateModel"></param>
        /// <param name="library"></param>
        /// <param name="persistenceModel"></param>
        public StudentListBoxVM(StateModel stateModel, LibraryVM library, PersistenceModel persistenceModel)
        {
            if (stateModel == null)
            {
                throw new ArgumentNullException("stateModel");
            }
            if (library == null)
            {
                throw new ArgumentNullException("library");
            }
            if (persistenceModel == null)
            {
                throw new ArgumentNullException("persistenceModel");
            }
            _stateModel = stateModel;
            _libraryVM = library;
            _persistenceModel = persistenceModel;

            // Session start and end toggle _shouldUpdate. While a session is ending,
            // active-student changes no longer move the selection.
            _stateModel.Workspace.WorkSessionStarted += Workspace_WorkSessionStarted;
            _stateModel.Workspace.WorkSessionEnding += WorkspaceWorkSessionEnding;

            Students = new ThreadSafeObservableCollection<StudentVM>();
            _stateModel.Workspace.ActiveStudentChanged += WorkspaceActiveStudentChanged;
            _stateModel.Workspace.ActiveInstructorChanged += WorkspaceActiveInstructorChanged;

            // Sorted by FullName ascending in the shared default view.
            _sortDescription = new SortDescription("FullName", ListSortDirection.Ascending);

            // This is the default view, so every binding to Students sees the same filter, sort
            // and current item.
            _collectionView = CollectionViewSource.GetDefaultView(Students);

            FilteredStudents.Filter = FilterName;
            FilteredStudents.CollectionChanged += FilteredStudents_CollectionChanged;

            FilteredStudents.SortDescriptions.Add(_sortDescription);

            // An empty search matches every name, because StartsWith("") is true. Setting it here
            // also runs the first refresh.
            SearchText = string.Empty;
        }

        /// <summary>
        ///     Gets or sets the search text and refreshes the filtered view.
        /// </summary>
        /// <value>The text.</value>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // IsSearching is true only during the synchronous refresh, so workspace listeners
                // can tell filter-driven changes from real ones.
                _stateModel.Workspace.IsSearching = true;
                SetValue(ref _searchText, value);
                _collectionView.Refresh();
                _stateModel.Workspace.IsSearching = false;
            }
        }

        public ThreadSafeObservableCollection<StudentVM> Students { get; set; }

        /// <summary>
        ///     Gets or sets the selected student.
        /// </summary>
        /// <value>The selected student.</value>
        public StudentVM SelectedStudent
        {
            get { return _selectedStudent; }
            set
            {
                // Selection changes are ignored outside an active work session. The field stays
                // unchanged, and the library is not told.
                if (_stateModel.Workspace.WorkSessionActive)
                {
                    SetValue(ref _selectedStudent, value);
                    // The library view model's SelectedItem is set to the student chosen here.
                    _libraryVM.SelectedItem = _selectedStudent;
                }
            }
        }


        /// <summary>
        ///     Gets the filtered students.
        /// </summary>
        /// <value>The filtered students.</value>
        public ICollectionView FilteredStudents
        {
            get { return _collectionView; }
        }

        /// <summary>
        /// After the view changes, the current item follows the selection when it is still visible.
        /// Otherwise it moves to the first visible student, which then becomes the selection.
        /// Nothing changes when the filter hides everyone.
        /// </summary>
        private void FilteredStudents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!FilteredStudents.IsEmpty)
            {
                if (FilteredStudents.Contains(SelectedStudent))
                {
                    if (FilteredStudents.CurrentItem != SelectedStudent)
                        FilteredStudents.MoveCurrentTo(SelectedStudent);
                }
                else
                {
                    FilteredStudents.MoveCurrentToFirst();
                    SelectedStudent = (StudentVM)FilteredStudents.CurrentItem;
                }
            }
        }

        /// <summary>
        ///     Filters the name.
        /// </summary>
        /// <param name="student">The student.</param>
        /// <returns>
        ///     A <see cref="Boolean" /> value indicating whether this entity should remain in the filtered collection.
        /// </returns>
        private bool FilterName(object student)
        {
            //parse every word in student name to find matching pattern to else return flase:
            var studentVm = student as StudentVM;

            // A missing name or search text excludes the entry instead of throwing.
            if (studentVm == null || studentVm.Name == null || SearchText == null)
                return false;

            // Names are split on spaces, and empty words are dropped.
            string[] studentNameWordsLower = studentVm.Name.ToLower().Split(new[] { ' ' },
                                                                                    StringSplitOptions.RemoveEmptyEntries);

            string searchTextLower = SearchText.ToLower();

            // Matches when any word starts with the search text, ignoring case. For example, "Ann
            // Lee" matches "le" and "an" but not "nn".
            return studentNameWordsLower.Any(nameWordLower => nameWordLower.StartsWith(searchTextLower));
        }



        /// <summary>
        ///     Handles the ActiveStudentChanged event of the Workspace control when the active is changed.
        /// </summary>
        /// <param name="student">The student.</param>
        private void WorkspaceActiveStudentChanged(IStudent student)
        {
            foreach (var studentVM in Students)
            {
                if (studentVM.Student == student)
                {
                    // Outside an active session the student is found but not selected.
                    if (!_shouldUpdate)
                        break;

                    SelectedStudent = studentVM;
                    break;
                }
            }
        }

        /// <summary>
        ///     Handles the ActiveInstructorChanged event of the Workspace control
        ///     Actually this is kinda strange and the better place is probarbly in DataPersenceVM. But lets keep it here for now.
        /// </summary>
        /// <param name="instructor">The instructor.</param>
        private void WorkspaceActiveInstructorChanged(IInstructor instructor)
        {
            UpdateStudents();
        }
        private void WorkspaceWorkSessionEnding()
        {
            _shouldUpdate = false;
        }
        /// <summary>
        /// Re-selects the workspace's active student when a session starts. With the session
        /// active, the SelectedStudent setter accepts the value.
        /// </summary>
        private void Workspace_WorkSessionStarted()
        {
            _shouldUpdate = true;
            foreach (var student in Students)
            {
                if (student.Student == _stateModel.Workspace.ActiveStudent)
                {
                    SelectedStudent = student;
                    
                }
            }
        }  
        /// <summary>
        ///     Updates the students.        
        /// </summary>
        private void UpdateStudents()
        {
            // Students already in the list are reselected, and only new ones are added. Students
            // are never removed here, so the list can still contain students of a previous
            // instructor.
            if (_stateModel.Workspace.ActiveInstructor != null)
            {
                var students = _persistenceModel.Database.Repository.GetStudents(_stateModel.Workspace.ActiveInstructor);

                foreach (var pStudent in students)
                {
                    bool isAdd = true;
                    if (Students != null)
                    {
                        foreach (var student in Students)
                        {
                            if (student.Student == pStudent)
                            {
                                SelectedStudent = student;
                                isAdd = false;
                            }
                        }

                        if (isAdd)
                        {
                            var studentVM = new StudentVM(_stateModel, _persistenceModel)
                                                {
                                                    Student = pStudent
                                                };
                            Students.Add(studentVM);
                        }
                    }
                }
                // A refresh re-applies filter and sort to the students added above.
                FilteredStudents.Refresh();
            }
        }
   }
}
