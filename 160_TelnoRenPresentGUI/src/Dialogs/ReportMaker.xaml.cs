/*
 * Dialog that lets the user pick a report scope with radio buttons and, on OK, builds and starts a
 * report for the active student. RadioButton_Click records the chosen type. OkButton_Click turns
 * that type into a student, an instructor, an optional session and a list of swing analyses, and
 * it shows an error dialog and stays open when the chosen scope has no data. A report is
 * generated, and the dialog closes, only when both a student and an instructor were found; Escape
 * or Cancel closes it without a report.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Data;
using TelnoRen.Model.Export;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Present.Dialogs;
using TelnoRen.Present.Report;
using Session = TelnoRen.Model.Persistence.DB.Entities.Session;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class ReportMaker : Window
    {
        private TelnoRenMainGui ownerWindow;
        
        /// <summary>
        /// None is the starting value, so pressing OK before choosing a button shows an error;
        /// Custom can be selected but produces no report.
        /// </summary>
        enum ReportType { None, ViewPortA, ViewPortB, Session, Student, Custom};
        private ReportType reportType = ReportType.None;

        private ViewPort _viewPort;

        /// <summary>
        /// The owner is kept only if it is a TelnoRenMainGui, otherwise ownerWindow stays null.
        /// </summary>
        public ReportMaker(ViewPort vport, Window owner)
        {
            InitializeComponent();
            Loaded += ReportMaker_Loaded;
            // PreviewKeyDown tunnels from the window down, so Escape closes the dialog even when a
            // focused control would otherwise handle the key.
            PreviewKeyDown += (sender, e) => { if (e.Key == Key.Escape) Close(); };

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            ownerWindow = owner as TelnoRenMainGui;

            _viewPort = vport;
            
        }

        void ReportMaker_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the active student when the window loads; the heading is not updated if the
            // active student changes while the dialog is open.
            HeaderLabel.Content = "Generate report for " + StateModel.Instance.Workspace.ActiveStudent.FullName;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            IStudent student = null;
            ISession session = null;
            Instructor instructor = null;
            var analysis = new List<SwingAnalysis>();
            var state = StateModel.Instance.Workspace;

            var db = DataModel.Instance.Persistence.Database;

            // Each case either fills student, instructor, session and analysis or shows an error
            // and leaves student null, which blocks report creation below.
            switch (reportType)
            {
                case ReportType.None:
                    MessageDialog.ShowErrorDialog("Session Report", "Please select a report type.");
                    
                    break;
                // The ViewPort cases persist a new session holding the open take before reporting,
                // and report it for the active student and instructor.
                case ReportType.ViewPortA:
                    
                    
                    // For example, with a take open in ViewPort A, a new session holding just that
                    // take is added to the active student and flushed, so the report gets a
                    // persisted session and a single analysis.
                    if (state.ActivePlaybackTakeA != null)
                    {
                        session = new Session();
                        db.Repository.AddSessionToStudent(state.ActiveStudent, session);
                        db.Repository.AddTakeToSession(session, state.ActivePlaybackTakeA);
                        student = state.ActiveStudent;
                        instructor = state.ActiveInstructor;
                        // FlushScope follows both repository calls, so the new session and its
                        // take are flushed before the report is built.
                        db.Repository.FlushScope();
                        analysis.Add(AnalysisModel.Instance.GetAnalysis(state.ActivePlaybackTakeA));
                    }
                    else
                    {
                        MessageDialog.ShowErrorDialog("Session Report", "There is no active recording in ViewPort A. Please open a swing before making a report");
                    }

                    break;
                case ReportType.ViewPortB:
                    
                    // Same steps as ViewPort A, using the take open in ViewPort B.
                    if (state.ActivePlaybackTakeB != null)
                    {
                        session = new Session();
                        db.Repository.AddSessionToStudent(state.ActiveStudent, session);
                        db.Repository.AddTakeToSession(session, state.ActivePlaybackTakeB);
                        student = state.ActiveStudent;
                        instructor = state.ActiveInstructor;
                        db.Repository.FlushScope();
                        analysis.Add(AnalysisModel.Instance.GetAnalysis(state.ActivePlaybackTakeB));
                    }
                    else
                    {
                        MessageDialog.ShowErrorDialog("Session Report", "There is no active recording in ViewPort B. Please open a swing before making a report");
                    }

                    break;
                case ReportType.Session:

                    if (state.ActiveSession == null)
                    {
                        MessageDialog.ShowErrorDialog("Session Report", "There is no active session.");
                    }
                    else
                    {
                        student = state.ActiveStudent;
                        session = state.ActiveSession;
                        instructor = state.ActiveInstructor;

                        // The report covers each take already in the active session, one analysis
                        // per take, and no new session is stored.
                        foreach (var take in session.Takes)
                        {
                            analysis.Add(AnalysisModel.Instance.GetAnalysis(take));
                        }
                    }
                    break;
                case ReportType.Student:

                    // A null Takes array and an empty one get separate messages; with one or more
                    // takes, each take gets an analysis and the report has no session.
                    if (state.ActiveStudent.Takes != null)
                    {
                        if (state.ActiveStudent.Takes.Length >= 1)
                        {
                            student = state.ActiveStudent;
                            session = null;

                            foreach (var take in student.Takes)
                            {
                                analysis.Add(AnalysisModel.Instance.GetAnalysis(take));
                            }

                            instructor = state.ActiveInstructor;
                        }
                        else
                        {
                            MessageDialog.ShowErrorDialog("Session Report", "The student must have at least two recordings to make a session report.");
                        }
                    }
                    else
                    {
                        MessageDialog.ShowErrorDialog("Session Report", "The active student has no recordings. The student must have at least two recordings to make a session report.");
                    }
                    break;
                // No data is gathered, so student stays null and OK leaves the dialog open without
                // a report.
                case ReportType.Custom:

                    break;
            }

            // Also skipped when the workspace has no active instructor; the dialog then stays open
            // without a message.
            if (student != null && instructor != null)
            {
                // The report gets all data boxes, the generator receives the collected analyses
                // through Create and is started, and only then does the dialog close.
                var rpt = new Report.Report(student, instructor, session);
                rpt.AddAllDataBoxes();
                var gen = new ReportGenerator(rpt);
                gen.Create(analysis);
                gen.Start();
                Close();
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The name of the clicked button decides the type; a name not listed here leaves the
            // previous choice in place.
            if (((RadioButton)sender).Name == "ViewPortA")
                reportType = ReportType.ViewPortA;

            if (((RadioButton)sender).Name == "ViewPortB")
                reportType = ReportType.ViewPortB;

            if (((RadioButton)sender).Name == "Session")
                reportType = ReportType.Session;

            if (((RadioButton)sender).Name == "Student")
                reportType = ReportType.Student;

            if (((RadioButton)sender).Name == "Custom")
                reportType = ReportType.Custom;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
