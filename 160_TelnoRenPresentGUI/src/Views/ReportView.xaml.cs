/*
 * Builds and starts a report from the tree selection when button1 is clicked. A selected Student
 * gets a new session from the repository, filled with the takes selected in listBox or, when none
 * are selected, with all of the student's takes. A selected Session is used as it is. In both
 * cases a report with all data boxes and the active instructor is made only if the session holds
 * takes.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model.Data;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.State;
using TelnoRen.Present.Common;
using TelnoRen.Present.Report;

namespace TelnoRen.Present.GUI.Views
{
    public partial class ReportView : UserControl
    {
        public ReportView()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (treeView.SelectedItem is Student)
            {
                var st = (Student)treeView.SelectedItem;
                ISession sess = DataModel.Instance.Persistence.Database.Repository.CreateSessionForStudent(st);
                Instructor ic = StateModel.Instance.Workspace.ActiveInstructor;
                if (listBox.SelectedItems.Count >= 1)
                {
                    // Each selected item must be a Take, or the foreach cast throws
                    // InvalidCastException.
                    foreach (Take t in (listBox.SelectedItems))
                    {
                        sess.Takes.Add(t);
                    }
                }
                else
                {
                    foreach (ITake dr in st.Takes)
                    {
                        // The cast expects every ITake to be a Take; any other implementation
                        // throws here.
                        var t = (Take)dr;
                        sess.Takes.Add(t);
                    }
                }

                // If there are no takes, no report is built.
                if (sess.Takes.Count > 0)
                {
                    var report = new Report.Report(st, ic,sess);
                    report.AddAllDataBoxes();
                    var rptMaker = new ReportMaker(report);
                    rptMaker.Create();
                    rptMaker.Start();
                }
            }

            else
                if (treeView.SelectedItem is Session)
                {
                    // If the selection is neither a Student nor a Session, or nothing is selected,
                    // the click does nothing.
                    var session = treeView.SelectedItem as Session;
                    if (session != null)
                    {
                        var student = session.Student;
                        Instructor ic = StateModel.Instance.Workspace.ActiveInstructor;
                        var sess = session;

                        if (sess.Takes.Count > 0)
                        {
                            var report = new Report.Report(student, ic, sess);
                            report.AddAllDataBoxes();
                            var rptMaker = new ReportMaker(report);
                            rptMaker.Create();
                            rptMaker.Start();
                        }
                    }
                }
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }
    }
}
