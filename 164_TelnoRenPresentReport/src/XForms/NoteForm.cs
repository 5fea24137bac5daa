/*
 * Draws the Notes box: a 185 × 75 mm XForm with a border inset 1 mm on every side and a "Notes"
 * title at 5 mm, 5 mm, leaving the inside empty. Create ignores its analysis, session, person and
 * model arguments.
 */
using System.Collections.Generic;
using TelnoRen.Model.Interfaces;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Windows;
using TelnoRen.DALRETIX;
using TelnoRen.Model.Analysis;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Workspace.Entities;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.Present.Report.XForms {
    class NoteForm : IReportForm {
        private const int RECTANGLE_BORDER = 1;

        private const int NOTES_BORDER_X = 5;
        private const int NOTES_BORDER_Y = 5;

        private const string NOTES_STRING = "Notes";

        private const int HEIGHT = 75;
        private const int WIDTH = 185;

        /// <summary>
        /// Width and height in millimetres. After placing this form, ReportGenerator adds
        /// HeightMillimeter plus a gap to its running y.
        /// </summary>
        public int WidthMillimeter {
            get { return WIDTH; }
        }

        public int HeightMillimeter {
            get { return HEIGHT; }
        }

        public XForm Create(List<SwingAnalysis> analysis, PdfDocument doc, ISession session, IStudent student, IInstructor instructor, AnalysisModel analysisModel, PersistenceModel persistenceModel) {
            XForm form = new XForm(doc, XUnit.FromMillimeter(WIDTH), XUnit.FromMillimeter(HEIGHT));
            XGraphics formGFX = XGraphics.FromForm(form);

            formGFX.DrawRectangle(XPens.Black, XUnit.FromMillimeter(RECTANGLE_BORDER),
                XUnit.FromMillimeter(RECTANGLE_BORDER),
                XUnit.FromMillimeter(WIDTH) - XUnit.FromMillimeter(2 * RECTANGLE_BORDER),
                XUnit.FromMillimeter(HEIGHT) - XUnit.FromMillimeter(2 * RECTANGLE_BORDER));

            formGFX.DrawString(NOTES_STRING, new XFont("Arial", 10), XBrushes.Black, XUnit.FromMillimeter(NOTES_BORDER_X), XUnit.FromMillimeter(NOTES_BORDER_Y));

            // Releases the form's drawing context before the finished form is handed back for
            // placement on a page.
            formGFX.Dispose();
            return form;
        }
    }
}
