/*
 * Draws the page footer as a 185 by 40 mm form: a rule across the top, the page number near the
 * right edge and the logo at the left. The page number is fixed when the object is built and
 * defaults to 1. Create uses only the document argument and ignores the analysis, session and
 * model arguments.
 */
using System.Collections.Generic;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.DALRETIX.Analysis;

using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;

namespace TelnoRen.Present.Report.XForms {
    class FooterForm : IReportForm {
        private const int BORDER = 1; //mm
        private const int HEIGHT = 40; //mm
        private const int WIDTH = 185; //mm
        private const string COPYRIGHT_STRING = "Copyright 2009 Example Company AS www.example-company.example";
        private int _pageNumber;

        /// <summary>
        /// count is the number printed as the page number.
        /// </summary>
        public FooterForm(int count) {
            _pageNumber = count;
        }

        public FooterForm() {
            _pageNumber = 1;
        }

        public int WidthMillimeter {
            get { return WIDTH; }
        }
        public int HeightMillimeter {
            get { return HEIGHT; }
        }


        public XForm Create(List<SwingAnalysis> analysis, PdfDocument doc, ISession session, IStudent student, IInstructor instructor, AnalysisModel analysisModel, PersistenceModel persistenceModel) {
            // The logo is loaded again on every call, from the application folder when present
            // there.
            XImage SCLogo = XImage.FromFile(Report.ImagePath("sessionLogo.bmp"));

            // The form belongs to doc, and the millimetre constants set its size.
            XForm form = new XForm(doc, XUnit.FromMillimeter(WIDTH), XUnit.FromMillimeter(HEIGHT));
            XGraphics gfx = XGraphics.FromForm(form);
            // The rule sits 1 mm below the form's top and spans the full 185 mm width.
            gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(0), XUnit.FromMillimeter(BORDER), XUnit.FromMillimeter(WIDTH), XUnit.FromMillimeter(BORDER));
            
            // The x position is WIDTH - 3 = 182 mm, but the plain 21 is in points (about 7.4 mm),
            // not millimetres.
            gfx.DrawString(_pageNumber.ToString(), new XFont("Arial", 12), XBrushes.Black, XUnit.FromMillimeter(WIDTH - 3), 21);  
            // The logo's top-left corner is at 1 and 11 points, and it is drawn at its natural
            // size.
            gfx.DrawImage(SCLogo, 1, 11);

            // Disposing the graphics ends drawing on the form before the form is returned.
            gfx.Dispose();
            return form;
        }
    }
}
