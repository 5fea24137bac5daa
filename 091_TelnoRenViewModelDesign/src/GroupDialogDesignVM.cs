/*
 * Design-time group editing dialog view model with empty student lists. The constructor creates
 * two empty collections and gets the default WPF collection view of each. It adds the same
 * ascending FullName sort to both views and sets the search text to empty. The drag and drop
 * handlers do nothing. The commands and selection lists are never assigned.
 */
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;

namespace TelnoRen.ViewModel.Design
{
    public class GroupDialogDesignVM : ViewModelDialogBase, IGroupDialogVM
    {
        public GroupDialogDesignVM()
        {
            Students = new ObservableCollection<Student>();
            StudentsInGroup = new ObservableCollection<Student>();

            // A single sort description is shared by both views, so both lists are ordered by full
            // name A to Z.
            var sortDescription = new SortDescription(nameof(Student.FullName), ListSortDirection.Ascending);

            // GetDefaultView returns the default view for this collection instance. Any other
            // binding to the same collection shares this view and its sorting.
            SortedStudents = CollectionViewSource.GetDefaultView(Students);
            SortedStudents.SortDescriptions.Add(sortDescription);

            SortedStudentsInGroup = CollectionViewSource.GetDefaultView(StudentsInGroup);
            SortedStudentsInGroup.SortDescriptions.Add(sortDescription);

            // Search text starts empty rather than null, so text handling in the view has a string
            // to work with.
            SearchText = string.Empty;
        }

        protected object StudentsInGroup { get; set; }
        protected ObservableCollection<Student> Students { get; set; }

        #region IDragSource Implementation

        /// <summary>
        /// Does nothing, so starting a drag in the designer has no effect.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
        }

        #endregion

        #region IDropTarget Implementation

        /// <summary>
        /// Neither handler changes dropInfo, so no drop is offered or carried out.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
        }

        public void Drop(IDropInfo dropInfo)
        {
        }

        #endregion

        #region IGroupDialogVM Implementation

        /// <summary>
        /// The private setters are never called, so these commands stay null.
        /// </summary>
        public ICommand SaveCommand{ get; private set; }
        public ICommand CancelCommand { get; private set; }

        public ICollectionView SortedStudentsInGroup { get; }
        /// <summary>
        /// Both selection collections stay null because nothing in this class assigns them.
        /// </summary>
        public ObservableCollection<Student> SelectedStudentsInGroup { get; private set; }

        public ICollectionView SortedStudents { get; }
        public ObservableCollection<Student> SelectedStudents { get; private set; }

        public ICommand AddStudentToGroupCommand { get; private set; }
        public ICommand RemoveStudentFromGroupCommand { get; private set; }
        public string SearchText { get; set; }

        public string GroupName { get; set; }
        public string Header { get; set; }
        #endregion


    }
}
