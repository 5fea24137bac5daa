/*
 * Turns a Report's chosen data boxes into a PDF. Create maps each DataBoxes value to a form
 * object, draws each form's XForm down the page, and saves the document under the report's file
 * name; Start then opens that file. Vertical position is tracked in millimetres in y. Headers are
 * pinned to the top of the page and footers to 275 mm, and a new page begins once y passes 200 mm.
 * The Report given to the constructor supplies the data box list, the file name, and the session,
 * student and instructor handed to every form.
 */
using System;
using System.Collections.Generic;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using TelnoRen.Model.Interfaces;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Types;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.Present.Report {
    public class ReportGenerator {
        /// <summary>
        /// Gap in millimetres between stacked forms. Half of it (integer division gives 5) is added
        /// below each form, and the full value is the first form's top offset.
        /// </summary>
        private const int SPACE = 10;
        private readonly AnalysisModel _analysisModel;
        /// <summary>
        /// These are static, so they are shared by every ReportGenerator, and each constructor call
        /// replaces the values all instances see.
        /// </summary>
        private static Report _report{ get; set; }
        private static string _path { get; set; }

        /// <summary>
        /// Filled by Create from _formsData in the same order, which is also the order the forms
        /// are drawn in.
        /// </summary>
        private List<XForms.IReportForm> _forms = new List<XForms.IReportForm>();
        private List<ReportData.DataBoxes> _formsData = new List<ReportData.DataBoxes>();
        #region Constructor
        /// <summary>
        /// analysisModel must not be null. r is dereferenced straight away, so a null report fails
        /// with NullReferenceException.
        /// </summary>
        public ReportGenerator(AnalysisModel analysisModel, Report r) {
            if (analysisModel == null) {
                throw new ArgumentNullException("analysisModel");
            }
            _analysisModel = analysisModel;
            _report = r;
            _formsData = _report.DataBoxes;
            _path = r.FileName;
        }
        #endregion

        #region Creation
        #region Create
        /// <summary>
        /// Method that makes a document with all the details about the select take or session and
        /// about the student and instructor
        /// </summary>
        public void Create(List<SwingAnalysis> analysis) {
            PdfDocument document = new PdfDocument();
            
            PdfPage page = document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);

            // x is the fixed left margin in millimetres for every form. y is the top of the next
            // form and grows as forms are placed.
            int x = 11;
            int y = SPACE;
            // Add each form to have its attributes called
            foreach (ReportData.DataBoxes db in _formsData) {

                // SpinKick, PictureBox and TrackMan have no case here, so they add no form and
                // nothing is drawn for them.
                switch (db) {
                    case ReportData.DataBoxes.Notes:
                        _forms.Add(new XForms.NoteForm());
                        break;
                    case ReportData.DataBoxes.Header:
                        _forms.Add(new XForms.HeaderForm());
                        break;
                    case ReportData.DataBoxes.Rhythm:
                        _forms.Add(new XForms.RhythmForm());
                        break;
                    case ReportData.DataBoxes.Tempo:
                        _forms.Add(new XForms.TempoForm());
                        break;
                    case ReportData.DataBoxes.Footer:
                        _forms.Add(new XForms.FooterForm());
                        break;
                    case ReportData.DataBoxes.WeightShift:
                        _forms.Add(new XForms.WeightDistributionForm());
                        break;

                }
            }
            // Example: after a page break y is 45. An 85 mm RhythmForm is placed at 45 and moves y
            // to 135. A 75 mm NoteForm is then placed at 135 and moves y to 215, so the next form
            // starts a new page.
            foreach (XForms.IReportForm form in _forms) {
                // If there is not room on the page for the xform, create a new page
                if (y > 200) {
                    page = document.AddPage();
                    gfx = XGraphics.FromPdfPage(page);
                    // Every added page gets its own footer, built with the current page count,
                    // plus a header, so later pages are framed without extra entries in the data
                    // box list. y then resumes at 45 mm.
                    gfx.DrawImage(new XForms.FooterForm(document.PageCount).Create(analysis, document, _report.Session, _report.Student, _report.Instructor, _analysisModel, null), XUnit.FromMillimeter(x), XUnit.FromMillimeter(275));
                    gfx.DrawImage(new XForms.HeaderForm().Create(analysis, document, _report.Session, _report.Student, _report.Instructor, _analysisModel, null), XUnit.FromMillimeter(x), XUnit.FromMillimeter(0));
                    y = 45;
                }
                // Footers are pinned at 275 mm and do not advance y. Headers are pinned at 0 but
                // do advance y, so the body starts below a header that is listed first.
                if (form.GetType() == typeof(XForms.FooterForm)) {
                    gfx.DrawImage(form.Create(analysis, document, _report.Session, _report.Student, _report.Instructor, _analysisModel, null), XUnit.FromMillimeter(x), XUnit.FromMillimeter(275));
                }
                else if (form.GetType() == typeof(XForms.HeaderForm)) {
                    gfx.DrawImage(form.Create(analysis, document, _report.Session, _report.Student, _report.Instructor, _analysisModel, null), XUnit.FromMillimeter(x), XUnit.FromMillimeter(0));
                    y += form.HeightMillimeter + SPACE / 2;
                }
                else { 
                    gfx.DrawImage(form.Create(analysis, document, _report.Session, _report.Student, _report.Instructor, _analysisModel, null), XUnit.FromMillimeter(x), XUnit.FromMillimeter(y));
                    y += form.HeightMillimeter + SPACE / 2;
                }
            }
            gfx.Dispose();

            // Start opens this saved file, so it expects Create to have run first.
            document.Save(_report.FileName);
        }
        #endregion
        #endregion

        #region Start
        /// <summary>
        /// Hands the saved PDF's path to the operating system, which opens it with its default
        /// handler for the file type.
        /// </summary>
        public void Start() {
            System.Diagnostics.Process.Start(_report.FileName);
        }
        #endregion
    }
    #region Report Test
    class ReportTest {
        protected static AnalysisModel AnalysisModel { get; set; }

        public static void Main(string[] args) {
            TestGenerate();

            // Builds the model chain in dependency order: persistence first, then state from it,
            // hardware data from the state's workspace, and finally the AnalysisModel kept in the
            // static property.
            var pm = new TelnoRen.Model.Persistence.DB.PersistenceModel();
            TelnoRen.Model.State.StateModel state = new TelnoRen.Model.State.StateModel(pm, new TelnoRen.Video.VideoPlaybackService(), new TelnoRen.Licensing.LicenseService(false));//initialize
            var hdm = new TelnoRen.Model.Hardware.HardwareDataModel(state.Workspace, pm, null);
            AnalysisModel = new AnalysisModel(new TelnoRen.Model.ProgramSettings.Hardware.AnalysisSettings(), new TelnoRen.Model.ProgramSettings.Hardware.HardwareSettings(), hdm, state.Workspace, pm, new TelnoRen.Model.ProgramSettings.Hardware.DebugSettings());
        }

        /// <summary>
        /// Uses sample contact details and an empty Session. The report carries the Rhythm,
        /// SpinKick and Tempo boxes in the order they are added.
        /// </summary>
        private static void TestGenerate() {
            var _student = new TelnoRen.Model.Persistence.DB.Entities.Student("John", "Sample", "1986", "100", "55501234", "post@sample.example", false);
            var _instructor = new TelnoRen.Model.Persistence.DB.Entities.Instructor()
            {
                FirstName = "Anna",
                LastName = "Tester",
                Email = "post@tester.example",
                HomePage = "www.golfcenter.example",
                PhoneNumber = "+47 000 00 000"
            };
            var _session = new TelnoRen.Model.Persistence.DB.Entities.Session();
            
            var report = new Report(_student, _instructor, _session);
            report.AddDataBox(TelnoRen.Present.Report.ReportData.DataBoxes.Rhythm);
            report.AddDataBox(TelnoRen.Present.Report.ReportData.DataBoxes.SpinKick);
            report.AddDataBox(TelnoRen.Present.Report.ReportData.DataBoxes.Tempo);

            var maker = new ReportMaker(AnalysisModel, report);
            maker.Create();
            maker.Start();
        }
    }
    #endregion
}
