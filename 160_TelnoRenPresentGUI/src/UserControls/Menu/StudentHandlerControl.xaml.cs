/*
 * Menu control that lists students, creates new ones through StudentDialog and deletes the
 * selected ones after a yes/no question. Selecting a row sets the workspace's active student in
 * StateModel. Deletion plays the ShowStudentDialog storyboard before the question and the
 * HideStudentDialog storyboard after it, whatever the answer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.Model.Data;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.Present.Dialogs;
using TelnoRen.Present.GUI.Dialogs;
using TelnoRen.Model.Persistence.DB.Entities;


namespace TelnoRen.Present.GUI.UserControls.Menu
{
    public partial class StudentHandlerControl
    {
        private StudentDialog _newStudent;
        public StudentHandlerControl()
        {
            InitializeComponent();

            this.ListView.SelectionChanged += ListView_SelectionChanged;
            this.SearchTextBox.TextChanged += SearchTextBox_TextChanged;
            this.DeleteStudentButton.Click += DeleteStudentButton_Click;
            this.NewStudentButton.Click += NewStudentButton_Click;
            // Starts with no row selected, so ActiveStudent is not changed until the user picks
            // one.
            ListView.SelectedIndex = -1;
        }

        private void NewStudentButton_Click(object sender, RoutedEventArgs e)
        {
            _newStudent = new StudentDialog(true);
            _newStudent.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _newStudent.ShowInTaskbar = false;
            // Null when the control's logical parent is not a Window.
            _newStudent.Owner = Parent as Window;
            _newStudent.Closed += newStudent_Closed;
            
            var stud = _newStudent.ShowStudentDialog();
            // A null result means no student was returned, and the list is left as it is.
            if (stud != null)
            {
                SearchTextBox.Text = string.Empty;

                ListView.ScrollIntoView(stud);
                ListView.SelectedItem = stud;
            }
        }

        private void newStudent_Closed(object sender, System.EventArgs e)
        {
        }

        private void DeleteStudentButton_Click(object sender, RoutedEventArgs e)
        {

            var openStory = FindResource("ShowStudentDialog") as Storyboard;
            if (openStory != null)
            {
                openStory.Begin(this);
            }
            // Asked even when nothing is selected; a No answer skips straight to the hide
            // storyboard and the search reset.
            var result = MessageDialog.ShowQuestionDialog(Parent as Window, "Delete Golfer", "Are you sure you want to permanently delete this Golfer?", 
                MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                var list = new List<Student>();

                // Ensure that we are using Entity objects, which can be deleted from database
                foreach (var student in ListView.SelectedItems)
                {
                    list.Add((Student)student);
                }

                // The deletes run over the copied list, not over SelectedItems itself, and the
                // scope is flushed after each student rather than once at the end.
                foreach (var student in list)
                {
                    DataModel.Instance.Persistence.Database.Repository.DeleteStudent(student);
                    DataModel.Instance.Persistence.Database.Repository.FlushScope();
                }
                // Select list view item at position zero
                if (ListView.Items != null && ListView.Items.Count > 0)
                {
                    // Reselects the first remaining row, which through ListView_SelectionChanged
                    // makes it the active student.
                    ListView.SelectedItem = ListView.Items[0];
                    ListView.ScrollIntoView(ListView.Items[0]);

                }
            }

            var sb = FindResource("HideStudentDialog") as Storyboard;
            if (sb != null)
            {
                sb.Begin(this);
            }
            SearchTextBox.Text = string.Empty;
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                // Only the first added item is used, and an item that is not a Student yields
                // null, which clears ActiveStudent. Removing the selection without adding one
                // leaves ActiveStudent unchanged.
                var selectedStudent = e.AddedItems[0] as Student;
                StateModel.Instance.Workspace.ActiveStudent = selectedStudent;
            }
        }
    }
}
