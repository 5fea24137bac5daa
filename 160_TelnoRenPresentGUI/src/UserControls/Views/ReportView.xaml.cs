/*
 * Builds and launches a report from the tree view's current selection when the button is clicked.
 * A selected Student gets a new session from the repository, filled with the takes chosen in the
 * list box or, if none are chosen, all of the student's takes. A selected Session is reported as
 * it stands. In both cases the student, the active instructor and the session go into a Report
 * that gets all data boxes, and a ReportMaker is created and then started for it. Nothing happens
 * if the session has no takes or the selection is neither type.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model.Data;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.State;
using TelnoRen.Present.Report;
using TelnoRen.Installation;
using TelnoRen.Utilities;
using Session = TelnoRen.Model.Persistence.DB.Entities.Session;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    public partial class ReportView : UserControl
    {
        public ReportView()
        {
            this.InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeView.SelectedItem is Student)
            {
                var student = (Student)this.treeView.SelectedItem;

                // A new session is requested on every click with a Student selected, before it is
                // known whether any takes will go into it.
                var session = (DataModel.Instance.Persistence.Database.Repository.CreateSessionForStudent(student));
                var instructor = StateModel.Instance.Workspace.ActiveInstructor;

                // An explicit list box choice wins: two selected takes give a two-take session,
                // and zero selected falls back to every take of the student.
                if (this.listBox.SelectedItems.Count >= 1)
                {
                    foreach (var item in this.listBox.SelectedItems)
                    {
                        var take = (Take)item;
                        session.Takes.Add(take);
                    }
                }
                else
                {
                    foreach (var item in student.Takes)
                    {
                        var take = (Take)item;
                        session.Takes.Add(take);
                    }
                }

                // The session is left without a report when it has no takes, for example when the
                // student has none.
                if (session.Takes.Count > 0)
                {
                    var report = new Present.Report.Report(student, instructor, session);
                    report.AddAllDataBoxes();

                    var reportMaker = new ReportMaker(report);
                    reportMaker.Create();
                    reportMaker.Start();
                }
            } else if (this.treeView.SelectedItem is Session)
            {
                var chosenSession = this.treeView.SelectedItem as Session;

                if (chosenSession != null)
                {
                    var student = chosenSession.Student;
                    var instructor = StateModel.Instance.Workspace.ActiveInstructor;
                    var session = chosenSession;

                    if (session.Takes.Count > 0)
                    {
                        var report = new Present.Report.Report(student, instructor, session);
                        report.AddAllDataBoxes();

                        var reportMaker = new ReportMaker(report);
                        reportMaker.Create();
                        reportMaker.Start();
                    }
                }
            }
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }
    }
}
