/*
 * Final summary step of the report wizard. It shows label text for the chosen report and Finish
 * produces that report. Setting ReportType copies the type's string value into its label. Setting
 * ReportContent does the same and counts the swings, meaning takes, from the active student's
 * sessions in the StateModel workspace. Finish builds a PDF report for the active student's first
 * session and passes it to ReportMaker, unless the type is CD, which goes to BurnCD.
 */
using System;
using TelnoRen.Common.Interfaces;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.State;
using TelnoRen.Present.Report;

namespace TelnoRen.ViewModel.Wizards.Report
{
    public class ReportWizardStep4VM : WizardStepBaseVM
    {
        private readonly StateModel _stateModel;
        private readonly AnalysisModel _analysisModel;
        private bool _active;
        private string _contentLabelContent;
        private bool _filePathVisible;
        private string _header;
        private string _locationLabelContent;
        private string _mediaContentLabel;
        private string _numberOfSwingsLabelContent;
        private ReportContent _reportContent;
        private string _reportContentLabelContent;
        private string _reportNumberOfCdsContent;
        private string _reportNumberOfSwingsContent;
        private string _reportPathLabelContent;
        private ReportType _reportType;
        private string _reportTypeLabelContent;
        private string _requiredSpaceLabelContent;

        /// <summary>
        /// Both models are required; the label texts get fixed starting values, and the fields are
        /// assigned after them.
        /// </summary>
        public ReportWizardStep4VM(StateModel stateModel, AnalysisModel analysisModel)
        {
            if (stateModel == null)
                throw new ArgumentNullException("stateModel");

            if (analysisModel == null)
                throw new ArgumentNullException("analysisModel");

            Header = "TelnoRen has enough information to make your report";
            MediaLabelContent = "Media";
            LocationLabelContent = "Location";
            ContentLabelContent = "Content";
            NumberOfSwingsLabelContent = "Number of swings";
            RequiredSpaceLabelContent = "Required size/pages";

            ReportTypeLabelContent = "CD / DVD / USB / PDF";
            ReportPathLabelContent = "Filepath";
            ReportContentLabelContent = "Sessions / students / custom";

            // These placeholder texts stay until ReportContent is set, which replaces the swing
            // count.
            ReportNumberOfSwingsContent = "<number>";
            ReportNumberOfCdsContent = "<number>";

            _stateModel = stateModel;
            _analysisModel = analysisModel;
        }

        public ReportType ReportType
        {
            get { return _reportType; }
            set
            {
                // The label refresh runs after every assignment, so the label always shows the
                // current type.
                SetValue(ref _reportType, value);
                ReportTypeChanged();
            }
        }

        public bool FilePathVisible
        {
            get { return _filePathVisible; }
            set { SetValue(ref _filePathVisible, value); }
        }

        public string ReportNumberOfCdsContent
        {
            get { return _reportNumberOfCdsContent; }
            set { SetValue(ref _reportNumberOfCdsContent, value); }
        }

        public string ReportContentLabelContent
        {
            get { return _reportContentLabelContent; }
            set { SetValue(ref _reportContentLabelContent, value); }
        }

        public string ReportNumberOfSwingsContent
        {
            get { return _reportNumberOfSwingsContent; }
            set { SetValue(ref _reportNumberOfSwingsContent, value); }
        }

        public string ReportPathLabelContent
        {
            get { return _reportPathLabelContent; }
            set { SetValue(ref _reportPathLabelContent, value); }
        }

        public string ReportTypeLabelContent
        {
            get { return _reportTypeLabelContent; }
            set { SetValue(ref _reportTypeLabelContent, value); }
        }

        public string RequiredSpaceLabelContent
        {
            get { return _requiredSpaceLabelContent; }
            set { SetValue(ref _requiredSpaceLabelContent, value); }
        }

        public string NumberOfSwingsLabelContent
        {
            get { return _numberOfSwingsLabelContent; }
            set { SetValue(ref _numberOfSwingsLabelContent, value); }
        }

        public string ContentLabelContent
        {
            get { return _contentLabelContent; }
            set { SetValue(ref _contentLabelContent, value); }
        }

        public string LocationLabelContent
        {
            get { return _locationLabelContent; }
            set { SetValue(ref _locationLabelContent, value); }
        }

        public string MediaLabelContent
        {
            get { return _mediaContentLabel; }
            set { SetValue(ref _mediaContentLabel, value); }
        }

        public ReportContent ReportContent
        {
            get { return _reportContent; }
            set
            {
                // Setting the content also recomputes the swing count shown in
                // ReportNumberOfSwingsContent.
                SetValue(ref _reportContent, value);
                ReportContentChanged();
            }
        }

        public bool Active
        {
            get { return _active; }
            set { SetValue(ref _active, value); }
        }

        public string Header
        {
            get { return _header; }
            set { SetValue(ref _header, value); }
        }

        public override void Dispose()
        {
        }

        private void ReportTypeChanged()
        {
            // The label shows the string value that StringEnum gives for the chosen type.
            ReportTypeLabelContent = StringEnum.GetStringValue(_reportType);
        }

        private void ReportContentChanged()
        {
            ReportContentLabelContent = StringEnum.GetStringValue(_reportContent);

            // The count stays 0 when there is no active student or when the content is neither
            // Session nor Student.
            int swingCount = 0;

            if (_stateModel.Workspace.ActiveStudent != null)
            {
                if (_reportContent == ReportContent.Session)
                {
                    // Session counts only the takes of the first session, so the student must have
                    // at least one session or this index throws.
                    swingCount = _stateModel.Workspace.ActiveStudent.Sessions[0].Takes.Count;
                }
                else if (_reportContent == ReportContent.Student)
                {
                    // Student adds up the takes of all sessions; for example, sessions with 3 and
                    // 5 takes give 8.
                    foreach (var session in _stateModel.Workspace.ActiveStudent.Sessions)
                    {
                        swingCount += session.Takes.Count;
                    }
                }
            }

            // Concatenating with an empty string turns the count into text, for example 8 becomes
            // "8".
            ReportNumberOfSwingsContent = "" + swingCount;
        }

        /// <summary>
        /// Requires an active student with at least one session, because both the student and
        /// Sessions[0] are used directly.
        /// </summary>
        public void Finish()
        {
            var student = _stateModel.Workspace.ActiveStudent;
            var session = _stateModel.Workspace.ActiveStudent.Sessions[0];
            var instructor = _stateModel.Workspace.ActiveInstructor;

            if (_reportType == ReportType.CD)
            {
                BurnCD();
            }
            else
            {
                var report = new TelnoRen.Present.Report.Report(student, instructor, session);
                report.AddAllDataBoxes();
                // The path text and the student's full name are joined with no separator, so the
                // path text must end with one for the PDF to land inside that folder.
                report.FileName = ReportPathLabelContent + student.FullName + ".pdf";

                // Create is called before Start, in that order, on the same ReportMaker.
                var reportMaker = new ReportMaker(_analysisModel, report);
                reportMaker.Create();
                reportMaker.Start();
            }
        }

        private void BurnCD()
        {
        }

        /// <summary>
        /// Writes progress to the console; for example, 3 of 10 prints "Burning step: 3 of: 10
        /// total steps".
        /// </summary>
        private void burner_BlockProgress(int nCompletedSteps, int nTotalSteps)
        {
            Console.WriteLine("Burning step: " + nCompletedSteps + " of: " + nTotalSteps + " total steps");
        }
    }
}
