/*
 * Draws the 185 by 62 mm weight distribution section: a framed box and a title, then a bar chart
 * of left and right foot weight at the top of the back swing, at impact and at the final position.
 * The averages come from SessionReport.Create, run over the session's takes or, with no session,
 * over all of the student's takes copied into a temporary Session. If any analysis or its
 * SwingFacts is null, the chart is skipped and an error dialog is shown. The framed, titled form
 * is returned in both cases.
 */
using System.Collections.Generic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.DB;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Reports;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Present;
using TelnoRen.DALRETIX;

namespace TelnoRen.Present.Report.XForms {
    class WeightDistributionForm : IReportForm {
        /// All values modifiable when MM expected is given in "MILLIMETERS" notation.
        private const int RECTANGLE_BORDER = 1;  //mm
        private const string WD_STRING = "Weight Distribution";
        private const int NOTES_BORDER_X = 5; //mm
        private const int NOTES_BORDER_Y = 5; //mm
        private const int HEIGHT = 62; //mm
        private const int WIDTH = 185; //mm


        public int WidthMillimeter {
            get { return WIDTH; }
        }
        public int HeightMillimeter {
            get { return HEIGHT; }
        }

        public XForm Create(List<SwingAnalysis> analysis, PdfDocument doc, ISession session, IStudent student, IInstructor instructor, AnalysisModel analysisModel, PersistenceModel persistenceModel) {
            // Counts the analyses that are null or have no SwingFacts; only whether the count is
            // zero matters.
            int AnalysisNrNullReferences = 0;
            
            XForm form = new XForm(doc, XUnit.FromMillimeter(WIDTH), XUnit.FromMillimeter(HEIGHT));
            XGraphics gfx = XGraphics.FromForm(form);
            gfx.DrawRectangle(XPens.Black, XUnit.FromMillimeter(RECTANGLE_BORDER),
                XUnit.FromMillimeter(RECTANGLE_BORDER),
                XUnit.FromMillimeter(WIDTH) - XUnit.FromMillimeter(RECTANGLE_BORDER + RECTANGLE_BORDER),
                XUnit.FromMillimeter(HEIGHT) - XUnit.FromMillimeter(RECTANGLE_BORDER + RECTANGLE_BORDER));
            gfx.DrawString(WD_STRING,
                            new XFont("Arial", 10),
                            XBrushes.Black,
                            XUnit.FromMillimeter(NOTES_BORDER_X),
                            XUnit.FromMillimeter(NOTES_BORDER_Y));

            // An empty analysis list leaves the count at zero, so the chart is still drawn.
            foreach (TelnoRen.DALRETIX.Analysis.SwingAnalysis currAnalysis in analysis) {
                if (currAnalysis == null || currAnalysis.SwingFacts == null) {
                    AnalysisNrNullReferences++;
                }
            }
            if (AnalysisNrNullReferences == 0) {
                SessionReport sessionReport = null;
                // A session with no takes leaves sessionReport null, and every bar value then
                // falls to 0.
                if(session != null ) {
                    if(session.Takes.Count > 0) {
                        sessionReport = SessionReport.Create(analysisModel, session);
                    }
                }
                else {
                    // student is dereferenced here, so it must not be null when session is null.
                    Session tempSession = new Session();
                    foreach (ITake currTake in student.Takes) {
                        tempSession.Takes.Add(currTake);
                    }
                    if (tempSession.Takes.Count > 0) {
                        sessionReport = SessionReport.Create(analysisModel, tempSession);

                    }
                }
                // Chart coordinates are in points, not millimetres. xspace moves the whole chart
                // 144 points right, so the three baselines at y = 152 run from 144 to 207, 230 to
                // 293 and 315 to 378.
                int xspace = 144;
                gfx.DrawLine(XPens.Black, 0 + xspace, 152, 63 + xspace, 152);
                gfx.DrawLine(XPens.Black, 86 + xspace, 152, 149 + xspace, 152);
                gfx.DrawLine(XPens.Black, 171 + xspace, 152, 234 + xspace, 152);

                XFont xTitle = new XFont("Arial", 12, XFontStyle.Bold);
                XFont xswingTitle = new XFont("Arial", 10, XFontStyle.Regular);
                XFont xmeasure = new XFont("Arial", 8, XFontStyle.Regular);
                gfx.DrawString("Back Swing", xswingTitle, XBrushes.Black, 5 + xspace, 164);
                gfx.DrawString("Impact", xswingTitle, XBrushes.Black, 100 + xspace, 164);
                gfx.DrawString("Final", xswingTitle, XBrushes.Black, 190 + xspace, 164);
                // In each pair the first value is LeftFoot and the second RightFoot, in the order
                // back swing, impact, final. A value is 0 when there is no report or that fact is
                // null; AverageFacts itself is not null-checked.
                double fav, rav, fim, rim, ff, rf;
                fav = sessionReport != null && sessionReport.AverageFacts.WeightTopOfBackSwing != null ? sessionReport.AverageFacts.WeightTopOfBackSwing.LeftFoot : 0;
                rav = sessionReport != null && sessionReport.AverageFacts.WeightTopOfBackSwing != null ? sessionReport.AverageFacts.WeightTopOfBackSwing.RightFoot : 0;
                fim = sessionReport != null && sessionReport.AverageFacts.WeightImpact != null ? sessionReport.AverageFacts.WeightImpact.LeftFoot : 0;
                rim = sessionReport != null && sessionReport.AverageFacts.WeightImpact != null ? sessionReport.AverageFacts.WeightImpact.RightFoot : 0;
                ff = sessionReport != null && sessionReport.AverageFacts.WeightFinal != null ? sessionReport.AverageFacts.WeightFinal.LeftFoot : 0;
                rf = sessionReport != null && sessionReport.AverageFacts.WeightFinal != null ? sessionReport.AverageFacts.WeightFinal.RightFoot : 0;

                // Each bar is 20 points wide, with its bottom at y = 150 and its height equal to
                // the value, so one unit is one point. A value of 60 draws from y = 90 down to
                // 150. The two bars of each phase sit 31 points apart over that phase's baseline.
                gfx.DrawRectangle(XPens.Black, XBrushes.Orange, 6 + xspace, 150 - fav, 20, fav);
                gfx.DrawRectangle(XPens.Black, XBrushes.Orange, 37 + xspace, 150 - rav, 20, rav);
                gfx.DrawRectangle(XPens.Black, XBrushes.Orange, 91 + xspace, 150 - fim, 20, fim);
                gfx.DrawRectangle(XPens.Black, XBrushes.Orange, 122 + xspace, 150 - rim, 20, rim);
                gfx.DrawRectangle(XPens.Black, XBrushes.Orange, 176 + xspace, 150 - ff, 20, ff);
                gfx.DrawRectangle(XPens.Black, XBrushes.Orange, 207 + xspace, 150 - rf, 20, rf);

                // Each label sits 3 points right of its bar's left edge, just above the bar's
                // bottom. It uses the double's default text plus "%", so 47.5 prints as "47.5%".
                gfx.DrawString(fav + "%", xmeasure, XBrushes.Black, 9 + xspace, 148);
                gfx.DrawString(rav + "%", xmeasure, XBrushes.Black, 40 + xspace, 148);
                gfx.DrawString(fim + "%", xmeasure, XBrushes.Black, 94 + xspace, 148);
                gfx.DrawString(rim + "%", xmeasure, XBrushes.Black, 125 + xspace, 148);
                gfx.DrawString(ff + "%", xmeasure, XBrushes.Black, 179 + xspace, 148);
                gfx.DrawString(rf + "%", xmeasure, XBrushes.Black, 210 + xspace, 148);
                
            }
            else {
                // The dialog is shown while the report is being built, and the form is still
                // returned with only its frame and title.
                MessageDialog.ShowErrorDialog("Swing Analysis", "The weight distribution analysis failed.");
            }
            gfx.Dispose();
            return form;
        }
    }
}
