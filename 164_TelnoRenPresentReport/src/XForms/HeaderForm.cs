using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.Present.Report.XForms
{
    internal class HeaderForm : IReportForm
    {
        #region Private Constants

        private const int BORDER = 1;
        private const int HEIGHT = 40;
        private const int WIDTH = 185;

        #endregion Private Constants

        #region IReportForm

        /// <summary>
        /// Represents how wide this form will be when rendered to a page.
        /// </summary>
        public int WidthMillimeter
        {
            get { return WIDTH;  }
        }

        /// <summary>
        /// Represents how tall this form will be when rendered to a page.
        /// </summary>
        public int HeightMillimeter
        {
            get { return HEIGHT;  }
        }

        // This create the header for the pdf report.  It takes into account whether the report is for a session or
        // for a student.  It retrieves the sessionsummary.bmp image for a session report or it retrieves the
        // studentsummary.bmp image for a student report and use that as the header image.  Below a horizontal line
        // it writes the student name.
        public XForm Create
        (
                List<SwingAnalysis> analysis, PdfDocument doc,
                ISession session, IStudent student, IInstructor instructor,
                AnalysisModel analysisModel, PersistenceModel persistenceModel
        )
        {
            XImage   image   = null;

            if (session != null)            // Is this a session report...
            {
                // The image loads from the application folder when present there, otherwise from
                // three levels above the working directory.
                image = XImage.FromFile(Report.ImagePath("sessionsummary.bmp"));     
            }
            else                            // Is this a student report...
            {
                image = XImage.FromFile(Report.ImagePath("studentsummary.bmp"));
            }

            XForm form = new XForm(doc, XUnit.FromMillimeter(WIDTH), XUnit.FromMillimeter(HEIGHT));
            XGraphics formGFX = XGraphics.FromForm(form);

            // The image offset is in points, not millimetres.
            formGFX.DrawImage(image, BORDER, BORDER);
            // The rule at 30 mm separates the 0 to 30 mm image band from the name drawn at a
            // baseline of 38 mm, inside the 40 mm height.
            formGFX.DrawLine(XPens.Black, XUnit.FromMillimeter(0), XUnit.FromMillimeter(30), XUnit.FromMillimeter(WIDTH), XUnit.FromMillimeter(30));
            // student is used even for a session report, so it must not be null.
            formGFX.DrawString(student.FullName, new XFont("Arial",14), XBrushes.Black, XUnit.FromMillimeter(0), XUnit.FromMillimeter(38));
            formGFX.Dispose();

            return form;
        }

        #endregion IReportForm
    }
}
